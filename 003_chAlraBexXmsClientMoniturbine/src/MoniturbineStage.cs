/*
 * Presents one stage of the native engine model, located by the model pointer and a stage index,
 * and owns its per-stage child objects. The constructor checks the index, builds one probe
 * collection, one blade collection and one case on the same index, then writes the given id into
 * the native slot. Properties read and write native arrays directly, with range checks only on hub
 * diameter and thickness; Tag and Flash are the only state held here.
 */
using System;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    public unsafe class MoniturbineStage : MoniturbineItem
    {
        /// <summary>
        /// Cast directly to and from the native Int32 in StageType, so native 1 reads as Turbine; a
        /// native value outside 0 to 2 still casts, giving an unnamed enum value.
        /// </summary>
        public enum MoniturbineStageType
        {
            Compressor = 0,
            Turbine = 1,
            Pole = 2
        };
        
        // Constructor
        public unsafe MoniturbineStage(EngineModelManager* engineModelManager, int stageIndex, long id)
        {
            m_engineModelManager = engineModelManager;
            m_stageIndex = stageIndex;
            if (stageIndex < 0 || stageIndex >= NativeFacade.stageArray_get_size(engineModelManager))
            {
                throw new InvalidTurbineParameterException("Incorrect stage number.");
            }

            m_probes = new MoniturbineProbeCollection(engineModelManager, stageIndex);
            m_blades = new MoniturbineBladeCollection(engineModelManager, stageIndex);
            m_caseShape = new MoniturbineCase(engineModelManager, stageIndex);
            // Written last, so if the index check or a child constructor throws, the native id is
            // left as it was.
            NativeFacade.stageArray_get_id(m_engineModelManager, m_stageIndex) = id;
        }
        
        #region MoniturbineItem methods
        virtual public long Id
        {
            get
            {
                long id = NativeFacade.stageArray_get_id(m_engineModelManager, m_stageIndex);
                return id;
            }
        }

        virtual public MoniturbineItemType ItemType
        {
            get
            {
                MoniturbineItemType type = MoniturbineItemType.Stage;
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
                bool selected = Akl.engine_get_selected(m_engineModelManager, MoniturbineControl.EntityType.StageType, m_stageIndex, 0);
                return selected;
            }
            set
            {
                Akl.engine_set_selected(m_engineModelManager, MoniturbineControl.EntityType.StageType, m_stageIndex, 0, value);
            }
        }
        #endregion
        
        #region Properties
    	public float Clearance
    	{
            get
            { 
                // Read from clearanceArray_get_item, while the setter writes through
                // stageArray_set_clearance.
                float clearance = NativeFacade.clearanceArray_get_item(m_engineModelManager, m_stageIndex);
                
                return clearance; 
            }
            set
            {
                // Flash is raised before the native write and without comparing against the old
                // value, so setting the same clearance again still raises it; no code in this
                // class sets it back to false.
                m_flash = true;
                NativeFacade.stageArray_set_clearance(m_engineModelManager, m_stageIndex, value);
            }
    	}

    	// Flash can be set to true if at least one measure value (either clearance or labels) has been changed
    	public bool Flash
    	{
            get
            {
                bool flash = m_flash;
                return flash;
            }
    	}
    	virtual public float HubDiameter
        {
            get 
			{ 
                float hubDiameter = NativeFacade.hubDiameterArray_get_item(m_engineModelManager, m_stageIndex);
                
                return hubDiameter; 
			}
            set
            {
                // Zero passes, and a negative value throws before the native value is touched.
                if (value < 0)
                {
                    throw new InvalidTurbineParameterException("Incorrect hub diameter.");
                }

                NativeFacade.hubDiameterArray_get_item(m_engineModelManager, m_stageIndex) = value;
            }
        }
    
    	virtual public float HubThickness
        {
            get 
			{
                float hubThickness = NativeFacade.hubThicknessArray_get_item(m_engineModelManager, m_stageIndex);
                
                return hubThickness; 
			}
            set
            {
                if (value < 0)
                {
                    throw new InvalidTurbineParameterException("Incorrect hub thickness.");
                }
                // Same rule as HubDiameter: zero passes, negatives throw first.
                NativeFacade.hubThicknessArray_get_item(m_engineModelManager, m_stageIndex) = value;
            }
        }
    
       	virtual public float Location
    	{
    		get
    		{
                float location = NativeFacade.stageLocationArray_get_item(m_engineModelManager, m_stageIndex);
    			return location;
    		}
    		set
    		{
                // Location has no range check, so negative positions are stored as given.
                NativeFacade.stageLocationArray_get_item(m_engineModelManager, m_stageIndex) = value;
    		}
    	}
    
    	virtual public MoniturbineStageType StageType
    	{
    		get
    		{
                MoniturbineStageType type = (MoniturbineStageType)NativeFacade.stageTypeArray_get_item(m_engineModelManager, m_stageIndex);
    			return type;
    		}
    		set
    		{
                NativeFacade.stageTypeArray_get_item(m_engineModelManager, m_stageIndex) = (Int32)value;
            }
    	}
        #endregion
        
        #region Containers
        public MoniturbineReadout Readout
        {
            get
            {
                // A new readout is built on each read from the id in the native slot, so two reads
                // give two distinct objects.
                MoniturbineReadout stageReadout = new MoniturbineReadout(m_engineModelManager, this.Id);
                return stageReadout;
            }
        }

        // Child containers, only one instance of each
        virtual public MoniturbineProbeCollection Probes
        {
            get
            {
                // Returns the collection built in the constructor, so callers that change it
                // change the native probe array for this stage's index.
                MoniturbineProbeCollection probes = m_probes;
                return probes;
            }
        }
    
        virtual public MoniturbineBladeCollection Blades
        {
            get
            {
                MoniturbineBladeCollection blades = m_blades;
                return blades;
            }
        }
    
        virtual public MoniturbineCase CaseShape
        {
            get
            {
                MoniturbineCase caseShape = m_caseShape;
                return caseShape;
            }
        }
        #endregion

        /// <summary>
        /// m_tag and m_flash are the only values kept in managed memory; everything else is read
        /// from the native model on each access.
        /// </summary>
        unsafe private EngineModelManager* m_engineModelManager;
        private MoniturbineProbeCollection m_probes;
        private MoniturbineBladeCollection m_blades;    
        private MoniturbineCase m_caseShape;
	
        private int m_stageIndex;
        private object m_tag;
        private bool m_flash = false;
    }
}
