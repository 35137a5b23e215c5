using System;
using System.Drawing;
using System.Windows.Forms;
using ch.AlraBex.Xms.Client.Moniturbine;

namespace MoniturbineView
{
    /// <summary>
    /// Shows the turbine view control in a form, with a small turbine: a shaft, two stages with
    /// probes and blades, and a bearing with an accelerometer. Prints the turbine as the control
    /// reads it back.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "Moniturbine", ClientSize = new Size(640, 480) };
            MoniturbineControl control = new MoniturbineControl { Dock = DockStyle.Fill };
            form.Controls.Add(control);

            MoniturbineShaft shaft = control.Shaft;
            shaft.Id = 1;
            shaft.Diameter = 0.4f;
            shaft.Length = 6f;
            // One stage is created per ID, here 10 and 20. The loop then fills each stage by
            // index.
            shaft.Stages.Initialize(new long[] { 10, 20 });
            for (int i = 0; i < shaft.Stages.Count; i++)
            {
                MoniturbineStage stage = shaft.Stages[i];
                stage.StageType = MoniturbineStage.MoniturbineStageType.Turbine;
                // This puts stage 0 at 2 and stage 1 at 4 on the 6-long shaft, with the bearing at
                // 5.
                stage.Location = 2f + 2f * i;
                stage.HubDiameter = 1f;
                // IDs derive from the stage ID. Stage 10 gets probes 11 and 12 and blades 1000 to
                // 1002; stage 20 gets 21, 22 and 2000 to 2002.
                stage.Probes.Initialize(new long[] { stage.Id + 1, stage.Id + 2 });
                stage.Probes[0].Angle = 0f;
                stage.Probes[1].Angle = 90f;
                stage.Blades.Initialize(new long[] { stage.Id * 100, stage.Id * 100 + 1, stage.Id * 100 + 2 });
                stage.Blades.Length = 0.5f;
            }
            shaft.Bearings.Initialize(new long[] { 30 });
            shaft.Bearings[0].Location = 5f;
            shaft.Bearings[0].Accelerometers.Initialize(new long[] { 31 });

            // Both clearance changes are made inside one batch. Each BeginBatchUpdate needs its
            // EndBatchUpdate.
            control.BeginBatchUpdate();
            shaft.Stages[0].Clearance = 0.8f;
            shaft.Stages[1].Probes[1].Clearance = 0.3f;
            control.EndBatchUpdate();
            control.CaseWidthRatio = 1.2f;
            control.ShowFloor = true;
            // Warning 0.5 lies above alarm 0.2. The probe clearance of 0.3 falls between them, and
            // stage 0's 0.8 is above both.
            control.WarningLevel = 0.5f;
            control.WarningColor = Color.Orange;
            control.AlarmLevel = 0.2f;
            control.AlarmColor = Color.Red;
            control.FlashInterval = 500;
            control.ItemMouseClick += (sender, e) => Console.WriteLine("clicked {0} at {1}, {2}", e.HitGui, e.X, e.Y);

            // This prints before Application.Run, so it shows the values as the control reads them
            // back at startup.
            Console.WriteLine("shaft {0}: diameter {1}, length {2}", shaft.Id, shaft.Diameter, shaft.Length);
            foreach (MoniturbineStage stage in shaft.Stages)
            {
                Console.WriteLine("stage {0}: {1} at {2}, clearance {3}, {4} probes, {5} blades of length {6}",
                    stage.Id, stage.StageType, stage.Location, stage.Clearance, stage.Probes.Count, stage.Blades.Count, stage.Blades.Length);
                foreach (MoniturbineProbe probe in stage.Probes)
                {
                    Console.WriteLine("  probe {0} at {1} degrees, clearance {2}", probe.Id, probe.Angle, probe.Clearance);
                }
            }
            foreach (MoniturbineBearing bearing in shaft.Bearings)
            {
                Console.WriteLine("bearing {0} at {1}, {2} accelerometer(s)", bearing.Id, bearing.Location, bearing.Accelerometers.Count);
            }
            Console.WriteLine("warning colour {0}, alarm colour {1}", control.WarningColor, control.AlarmColor);

            // This blocks until the form is closed.
            Application.Run(form);
        }
    }
}
