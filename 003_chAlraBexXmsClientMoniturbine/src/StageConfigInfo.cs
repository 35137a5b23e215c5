/*
 * Holds two int flags for a stage, both zero after construction.
 */
namespace ch.AlraBex.Xms.Client.Moniturbine
{
	public class StageConfigInfo
	{
		public int InBladeMode;
		public int show_label;

		public StageConfigInfo()
		{
			this.InBladeMode = 0;
			this.show_label = 0;
		}
	}
}
