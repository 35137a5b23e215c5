using System;
using System.Collections.Generic;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    /// <summary>
    /// Managed view of one stage's probes. Count comes from the native probe array while lookups go
    /// through the managed list, so every mutator keeps the two the same size.
    /// </summary>
    public unsafe class MoniturbineProbeCollection: ICollection<MoniturbineProbe>
    {
        #region Enumerator
        public IEnumerator<MoniturbineProbe> GetEnumerator()
        {
            return this.List.GetEnumerator();
        }
        #endregion

        #region ICollection<MoniturbineProbe> members

    	public virtual int Count
		{
            get
            {
                int count = NativeFacade.probeArray_get_size(m_engineModelManager, m_stageIndex);
                return count;
            }
		}

		public virtual bool IsReadOnly    	
		{
            get
            {
                bool readOnly = false;  // The collection is not read only
                return readOnly;
            }
		}
        /// <summary>
        /// Grows the native array by one before appending, keeping the native size equal to the
        /// list count. A probe can only be built on a slot that already exists, so the list gets a
        /// probe on the new slot with the given probe's id.
        /// </summary>
        virtual public void Add(MoniturbineProbe probe)
        {
            int probeCount = this.Count;
            probeCount = probeCount+1;
            NativeFacade.probeArray_resize(m_engineModelManager, m_stageIndex, probeCount);
            this.List.Add(new MoniturbineProbe(m_engineModelManager, m_stageIndex, probeCount - 1, probe.Id));
        }

		virtual public void Clear()
		{
            NativeFacade.probeArray_resize(m_engineModelManager, m_stageIndex, 0);
            this.List.Clear();
        }

        virtual public bool Contains(MoniturbineProbe probe)
        {
            bool contain = this.List.Contains(probe);
            return contain;
        }

		virtual public void  CopyTo(MoniturbineProbe[] probeArray, int arrayIndex)
        {
            this.List.CopyTo(probeArray, arrayIndex);
        }

        /// <summary>
        /// Only the last probe is removed: the native array shrinks at its end and every probe
        /// keeps its slot. Any other probe leaves both sides as they were and false is returned.
        /// </summary>
		virtual public bool  Remove(MoniturbineProbe probe)
        {
            int probeCount = this.Count;
            if (probeCount == 0 || this.List[probeCount - 1] != probe)
            {
                return false;
            }
            probeCount = probeCount-1;
            NativeFacade.probeArray_resize(m_engineModelManager, m_stageIndex, probeCount);
            bool isRemoved = this.List.Remove(probe);
            return isRemoved;
        }

        /// <summary>
        /// Linear search by probe id. Returns null when no probe matches, and the first match when
        /// ids repeat.
        /// </summary>
        public MoniturbineProbe this[long id]
        {
            get
            {
                MoniturbineProbe foundProbe = null;
                for (int i = 0; i < this.Count; i++)
                {
                    if (this.List[i].Id == id)
                    {
                        foundProbe = this.List[i];
                        break;
                    }
                }

                return foundProbe;
            }
        }

        /// <summary>
        /// Positional access. An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public MoniturbineProbe this[int i]
        {
            get
            {
                MoniturbineProbe foundProbe = this.List[i];
                return foundProbe;
            }
        }

        /// <summary>
        /// The native array is resized first because each MoniturbineProbe constructor checks its
        /// index against the native size and writes its id into that slot. An empty ids array
        /// leaves the stage with no probes, and a null one throws before anything changes.
        /// </summary>
        public void Initialize(long[] ids)
        {
            NativeFacade.probeArray_resize(m_engineModelManager, m_stageIndex, ids.GetLength(0));
            this.List.Clear();
            for (int i = 0; i < ids.GetLength(0); i++)
            {
                MoniturbineProbe probe = new MoniturbineProbe(m_engineModelManager, m_stageIndex, i, ids[i]);
                this.List.Add(probe);
            }
        }
        #endregion
        
        public unsafe MoniturbineProbeCollection(EngineModelManager* engineModelManager, int stageIndex)
        {
            m_engineModelManager = engineModelManager;
            m_stageIndex = stageIndex;
            m_list = new List<MoniturbineProbe>();

            // The stage index is fixed for the collection's lifetime and is checked against the
            // native stage count at construction.
            if (stageIndex < 0 || stageIndex >= NativeFacade.stageArray_get_size(engineModelManager))
            {
                throw new InvalidTurbineParameterException("Incorrect stage number.");
            }
        }
    
        // Getter for the embedded list
        protected IList<MoniturbineProbe> List
        {
            get
            {
                // Returns a IList<MoniturbineProbe> to forbid indirect manipulations (such as creating an enumerator
                // of the class type). Only methods defined in IList<MoniturbineProbe> are accessible
                // Advantage: remove in the future some methods from the ICollection<> concepts or avoid confusion
                // and use of wrong methods
                IList<MoniturbineProbe> list = m_list;
                return list;
            }
        }

        unsafe private EngineModelManager* m_engineModelManager;
        int m_stageIndex;
    	private List<MoniturbineProbe> m_list = null;
    	#region IEnumerable Members

    	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    	{
    		 System.Collections.IEnumerator enumerator = this.List.GetEnumerator();
             return enumerator;
    	}

    	#endregion
    }
}
