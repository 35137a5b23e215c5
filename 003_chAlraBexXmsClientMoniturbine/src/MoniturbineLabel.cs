/*
 * Declares a readout that differs from MoniturbineReadout only by reporting the Label item type;
 * the model pointer and id pass straight to the base constructor.
 */
namespace ch.AlraBex.Xms.Client.Moniturbine
{
    public class MoniturbineLabel : MoniturbineReadout
	{
         public unsafe MoniturbineLabel(EngineModelManager* engineModelManager, long id) : base(engineModelManager, id)
        {
        }
        
        override public MoniturbineItemType ItemType
        {
            get
            {
                MoniturbineItemType type = MoniturbineItemType.Label;
                return type;
            }
        }
	}
}
