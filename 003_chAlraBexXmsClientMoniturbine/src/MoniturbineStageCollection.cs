using System;
using System.Collections.Generic;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    /// <summary>
    /// Managed list of stages mirroring the native stage array. Count reads the native size, so the
    /// list and the native array must grow and shrink together.
    /// </summary>
    public unsafe class MoniturbineStageCollection : ICollection<MoniturbineStage>
    {
        #region Enumerator
        public IEnumerator<MoniturbineStage> GetEnumerator()
        {
            return this.List.GetEnumerator();
        }
        #endregion

        #region ICollection<MoniturbineStage> members
    
		virtual public bool  Contains(MoniturbineStage stage)
        {
            bool contains = this.List.Contains(stage);
            return contains;
        }
    
		virtual public void  Add(MoniturbineStage stage)
        {
            // Grows the native stage count by one, then calls stageArray_resize_array. That call
            // follows every size change in this class.
            // A stage can only be built on a slot that already exists, so the list gets a stage
            // on the new slot with the given stage's id.
            NativeFacade.stageArray_resize(m_engineModelManager, NativeFacade.stageArray_get_size(m_engineModelManager) + 1);
            NativeFacade.stageArray_resize_array(m_engineModelManager);
            this.List.Add(new MoniturbineStage(m_engineModelManager, NativeFacade.stageArray_get_size(m_engineModelManager) - 1, stage.Id));
        }

		virtual public void Clear()
		{
            // Same pair of calls with a size of zero, then the list is emptied.
            NativeFacade.stageArray_resize(m_engineModelManager, 0);
            NativeFacade.stageArray_resize_array(m_engineModelManager);
            this.List.Clear();
        }

    	public virtual int Count
		{
            get
            {
                int count = NativeFacade.stageArray_get_size(m_engineModelManager);
                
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

		virtual public bool Remove(MoniturbineStage stage)
        {
            // Only the last stage is removed, since the native count shrinks at its end and every
            // stage keeps its slot; any other stage leaves both sides as they were. The native
            // count shrinks by one before the list, keeping the same pairing as Add.
            if (this.Count == 0 || this.List[this.Count - 1] != stage)
            {
                return false;
            }
            NativeFacade.stageArray_resize(m_engineModelManager, NativeFacade.stageArray_get_size(m_engineModelManager) - 1);
            NativeFacade.stageArray_resize_array(m_engineModelManager);
            bool isRemoved = this.List.Remove(stage);
            return isRemoved;
        }

		virtual public void CopyTo(MoniturbineStage[] stageArray, int arrayIndex)
        {
            this.List.CopyTo(stageArray, arrayIndex);
        }
        
        /// <summary>
        /// Linear search by stage id. Returns null when no stage matches, and the first match when
        /// ids repeat.
        /// </summary>
        public MoniturbineStage this[long id]
        {
            get
            {
                MoniturbineStage foundStage = null;
                for (int i = 0; i < this.List.Count; i++)
                {
                    if (this.List[i].Id == id)
                    {
                        foundStage = this.List[i];
                        break;
                    }
                }

                return foundStage;
            }
        }

        /// <summary>
        /// Positional access. An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public MoniturbineStage this[int i]
        {
            get
            {
                MoniturbineStage foundStage = this.List[i];
                return foundStage;
            }
        }
        /// <summary>
        /// Resizing must come first because each MoniturbineStage constructor validates its index
        /// against the native stage count and writes its id into that slot. Its probe collection
        /// checks the same index. A null ids throws before anything changes.
        /// </summary>
        public void Initialize(long[] ids)
        {
            NativeFacade.stageArray_resize(m_engineModelManager, ids.GetLength(0));
            NativeFacade.stageArray_resize_array(m_engineModelManager);
            this.List.Clear();
            for (int i = 0; i < ids.GetLength(0); i++)
            {
                MoniturbineStage stage = new MoniturbineStage(m_engineModelManager, i, ids[i]);
                this.List.Add(stage);
            }
        }
        #endregion

        unsafe public MoniturbineStageCollection(EngineModelManager* engineModelManager)
        {
            m_engineModelManager = engineModelManager;
            m_list = new List<MoniturbineStage>();
        }
    
        // Getter for the embedded list
        protected IList<MoniturbineStage> List
        {
            get
            {
                // Returns a IList<MoniturbineStage> to forbid indirect manipulations (such as creating an enumerator
                // of the class type). Only methods defined in IList<MoniturbineStage> are accessible
                // Advantage: remove in the future some methods from the ICollection<> concepts or avoid confusion
                // and use of wrong methods
                IList<MoniturbineStage> list = m_list;
                return list;
            }
        }
        unsafe private EngineModelManager* m_engineModelManager;
        private List<MoniturbineStage> m_list = null;
        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            System.Collections.IEnumerator enumerator = this.List.GetEnumerator();
            return enumerator;

        }

        #endregion
    }
}
