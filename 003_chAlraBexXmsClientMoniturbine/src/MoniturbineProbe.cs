/*
 * Presents one probe of one stage as an object whose values live in the native engine model,
 * located by the model pointer, a stage index and a probe index. The constructor checks both
 * indices against the native array sizes and writes the given id into the probe's native slot;
 * after that every property except Tag reads or writes that slot through NativeFacade or Akl
 * calls. Nothing is cached, so two probe objects on the same indices see each other's changes.
 */
using System;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    public unsafe class MoniturbineProbe : MoniturbineItem
	{
    	// Constructor
        public unsafe MoniturbineProbe(EngineModelManager* engineModelManager, Int32 stageIndex, Int32 probeIndex, long id)
        {
            m_engineModelManager = engineModelManager;
            m_stageIndex = stageIndex;
            m_probeIndex = probeIndex;
            if (stageIndex < 0 || stageIndex >= NativeFacade.stageArray_get_size(engineModelManager))
            {
                throw new InvalidTurbineParameterException("Incorrect stage number.");
            }

            if (probeIndex < 0 || probeIndex >= NativeFacade.probeArray_get_size(engineModelManager, stageIndex))
            {
                throw new InvalidTurbineParameterException("Incorrect probe number.");
            }

            // The call returns the native id slot by reference, so this assignment stores id in
            // the model; it comes after both checks so it only touches a slot that exists.
            NativeFacade.probeArray_get_id(m_engineModelManager, m_stageIndex, m_probeIndex) = id;
        }

        #region MoniturbineItem methods
        public virtual long Id
		{
            get
            {

                long id = NativeFacade.probeArray_get_id(m_engineModelManager, m_stageIndex, m_probeIndex);
                return id;
            }
		}
        
		virtual public MoniturbineItemType ItemType
		{
            get
            {
                MoniturbineItemType type = MoniturbineItemType.Probe;
                return type;
            }
		}
        virtual public object Tag
        {
            get
            {
                object tag = m_tag;
                return tag;
            }
            set
            {
                m_tag = value;
            }
        }

        // Selection is kept by the engine model.
        virtual public bool Selected
        {
            get
            {
                // Uses the probe entity type with both indices, so selection is kept per probe
                // within a stage.
                bool selected = Akl.engine_get_selected(m_engineModelManager, MoniturbineControl.EntityType.ProbeType, m_stageIndex, m_probeIndex);
                return selected;
            }
            set
            {
                Akl.engine_set_selected(m_engineModelManager, MoniturbineControl.EntityType.ProbeType, m_stageIndex, m_probeIndex, value);
            }
        }
        #endregion

        #region Properties
    	virtual public float Angle
		{
            get
            {
                float angle = NativeFacade.angleArray_get_item(m_engineModelManager, m_stageIndex, m_probeIndex);
                return angle;
            }
            set
            {
                // Zero is allowed, and a negative value throws before anything is written, leaving
                // the stored angle unchanged.
                if (value < 0)
                {
                    throw new InvalidTurbineParameterException("Incorrect probe angle.");
                }

                NativeFacade.angleArray_get_item(m_engineModelManager, m_stageIndex, m_probeIndex) = value;
            }
		}
    	
		virtual public float AxialLocation
		{
            get
            {
                float axialLocation = NativeFacade.axialLocationArray_get_item(m_engineModelManager, m_stageIndex, m_probeIndex);
                return axialLocation;
            }
            set
            {
                if (value < 0)
                {
                    throw new InvalidTurbineParameterException("Incorrect probe axial location.");
                }

                NativeFacade.axialLocationArray_get_item(m_engineModelManager, m_stageIndex, m_probeIndex) = value;
            }
		}
    
		virtual public float Clearance
		{
            get
            {
                float clearance = NativeFacade.clearanceArray_get_item_probe(m_engineModelManager, m_stageIndex, m_probeIndex);
                return clearance;
            }
            set
            {
                if (value < 0)
                {
                    throw new InvalidTurbineParameterException("Incorrect probe clearance.");
                }
                // Reads come from clearanceArray_get_item_probe, but writes go through
                // probeArray_set_clearance instead of a by-reference slot.
                NativeFacade.probeArray_set_clearance(m_engineModelManager, m_stageIndex, m_probeIndex, value);
            }
		}

		virtual public bool Enable
		{
            get
            {
                // Stored as an integer: any nonzero value reads as true, and setting writes
                // exactly 1 or 0.
                bool isEnable = NativeFacade.isUpToDateEnableArray_get_item(m_engineModelManager, m_stageIndex, m_probeIndex) != 0;
                return isEnable;
            }
            set
            {
                NativeFacade.isUpToDateEnableArray_get_item(m_engineModelManager, m_stageIndex, m_probeIndex) = value ? 1 : 0;
            }
		}
        #endregion

        #region Containers
        public MoniturbineReadout Readout
        {
            get
            {
                // A new readout is built on each read, keyed by the id currently in the native
                // slot, so two reads give two distinct objects.
                MoniturbineReadout probeReadout = new MoniturbineReadout(m_engineModelManager, this.Id);
                return probeReadout;
            }
        }
        #endregion
        
        /// <summary>
        /// The pointer and the two indices are all that locate the probe; m_tag is the only value
        /// kept in managed memory.
        /// </summary>
        unsafe private EngineModelManager* m_engineModelManager;
        private Int32 m_stageIndex;
        private Int32 m_probeIndex;
        private object m_tag;
	}
}
