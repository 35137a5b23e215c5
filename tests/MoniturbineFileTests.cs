/*
 * Round-trip tests for the XML persistence of MoniturbineConfiguration and
 * MoniturbineControlState. Each test gets its own random directory under the temp path, created in
 * the constructor and deleted recursively in Dispose. Objects are filled with distinct values,
 * saved, loaded into a new instance and compared. Scene object states with known transforms and
 * colours come from SceneObject. The last test writes malformed files and expects a specific
 * exception type for each.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using ch.AlraBex.Xms.Client.Moniturbine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 003's configuration and control state files.
    /// </summary>
    public class MoniturbineFileTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MoniturbineFileTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            Directory.Delete(m_directory, true);
        }

        /// <summary>
        /// Builds a state whose transform is seed + i * 0.5 for i from 0 to 15, and whose colour is
        /// seed, 20, 30, 255. For example, seed 12 gives transform[11] = 17.5 and colour {12, 20,
        /// 30, 255}, which the state test checks. The fixed blocks pin both arrays so the pointers
        /// stay valid for the two setter calls.
        /// </summary>
        private static MoniturbineControlState.SceneObjectState SceneObject(float seed, bool visible)
        {
            MoniturbineControlState.SceneObjectState state = new MoniturbineControlState.SceneObjectState();
            float[] transform = new float[16];
            // (byte)seed keeps only the low byte; the seeds used, 2 to 12, fit unchanged.
            byte[] color = { (byte)seed, 20, 30, 255 };
            for (int i = 0; i < 16; i++)
            {
                transform[i] = seed + i * 0.5f;
            }
            unsafe
            {
                fixed (float* t = transform)
                fixed (byte* c = color)
                {
                    state.SetTransform(t);
                    state.SetColor(c);
                }
            }
            state.SetVisible(visible);
            return state;
        }

        [Fact]
        public void ConfigurationIsLoadedBackEqual()
        {
            MoniturbineConfiguration saved = new MoniturbineConfiguration();
            float value = 0.5f;
            // GetFields without flags returns public fields only. The += runs before SetValue, so
            // the float fields get 1.75, 3.0, 4.25 and so on. Every value differs, so a field
            // saved or loaded under another's name would show.
            foreach (FieldInfo field in typeof(MoniturbineConfiguration).GetFields())
            {
                if (field.FieldType == typeof(float))
                {
                    field.SetValue(saved, value += 1.25f);
                }
            }
            // Set separately because the loop above only touches float fields.
            saved.ViewMode = (int)ViewModeType.MultistageMode;
            // Each stage sets a different flag, so the two entries can be told apart after
            // loading.
            saved.SelectedStages = new[] { new StageConfigInfo { InBladeMode = 1 }, new StageConfigInfo { show_label = 1 } };
            string path = Path.Combine(m_directory, "configuration.xml");
            saved.Save(path);

            MoniturbineConfiguration loaded = new MoniturbineConfiguration();
            loaded.Load(path);
            // Load releases the file, so it is saved over at once.
            saved.Save(path);
            // The StageConfigInfo array is skipped here; its flags are checked one by one below.
            foreach (FieldInfo field in typeof(MoniturbineConfiguration).GetFields())
            {
                if (field.FieldType != typeof(StageConfigInfo[]))
                {
                    Assert.Equal(field.GetValue(saved), field.GetValue(loaded));
                }
            }
            Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { loaded.SelectedStages[0].InBladeMode, loaded.SelectedStages[0].show_label,
                loaded.SelectedStages[1].InBladeMode, loaded.SelectedStages[1].show_label });
        }

        [Fact]
        public void ControlStateIsLoadedBackEqual()
        {
            MoniturbineControlState saved = new MoniturbineControlState();
            saved.mouseMode = (int)MoniturbineControl.MouseModeType.PanViewMode;
            saved.caseWidthRatio = 1.75f;
            saved.cameraPerspective = true;
            saved.m_warningColorG = 200;
            saved.m_backgroundColorB = 0.25f;
            saved.spinCenterZ = -4.5f;
            saved.shaftState.SetVisible(true);
            // Arrays of different lengths, and nested arrays of different inner lengths, check
            // that every count is written and read back.
            saved.hubStates = new[] { SceneObject(2f, true), SceneObject(3f, false) };
            saved.caseStates = new[] { SceneObject(4f, true) };
            // An empty array checks that a zero-length list survives the round trip.
            saved.stator2dStates = new MoniturbineControlState.SceneObjectState[0];
            saved.rotor2dStates = new[] { SceneObject(5f, false) };
            saved.bladeStates = new[] { new[] { SceneObject(6f, true), SceneObject(7f, true), SceneObject(8f, false) }, new[] { SceneObject(9f, true) } };
            saved.probeStates = new[] { new[] { SceneObject(10f, false) }, new[] { SceneObject(11f, true), SceneObject(12f, true) } };
            string path = Path.Combine(m_directory, "state.xml");
            saved.Save(path);

            MoniturbineControlState loaded = new MoniturbineControlState();
            loaded.Load(path);
            string again = Path.Combine(m_directory, "again.xml");
            // Saving the loaded state and comparing the text shows that every saved value was read
            // back into the same field.
            loaded.Save(again);

            Assert.Equal(File.ReadAllText(path), File.ReadAllText(again));
            Assert.Equal(new[] { 3, 1 }, new[] { loaded.bladeStates[0].Length, loaded.bladeStates[1].Length });
            Assert.Equal(new[] { 1, 2 }, new[] { loaded.probeStates[0].Length, loaded.probeStates[1].Length });
            float[] transform = new float[16];
            byte[] color = new byte[4];
            unsafe
            {
                fixed (float* t = transform)
                fixed (byte* c = color)
                {
                    loaded.probeStates[1][1].GetTransform(t);
                    loaded.probeStates[1][1].GetColor(c);
                }
            }
            // Seed 12 at index 11 gives 12 + 5.5 = 17.5.
            Assert.Equal(12f + 11 * 0.5f, transform[11]);
            Assert.Equal(new byte[] { 12, 20, 30, 255 }, color);
            Assert.True(loaded.probeStates[1][1].GetVisible() && loaded.shaftState.GetVisible());
            Assert.False(loaded.bladeStates[0][2].GetVisible());
            Assert.Equal(1.75f, loaded.caseWidthRatio);
            Assert.Equal(200, loaded.m_warningColorG);
        }

        [Fact]
        public void MalformedControlStateFileFails()
        {
            string path = Path.Combine(m_directory, "bad.xml");
            File.WriteAllText(path, "<MoniturbineControlState><floorPosition>high</floorPosition></MoniturbineControlState>");
            // A non-numeric value in a float element fails with FormatException.
            Assert.Throws<FormatException>(() => new MoniturbineControlState().Load(path));
            // Two hubs announced, one written.
            File.WriteAllText(path, "<MoniturbineControlState><HubStates><NumHubs>2</NumHubs><HubState><SceneObjectState /></HubState></HubStates></MoniturbineControlState>");
            // The count says two hubs but only one HubState element exists, and reading the
            // missing one fails with NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new MoniturbineControlState().Load(path));
            File.WriteAllText(path, "<MoniturbineControlState><mouseMode>1</mouseMode>");
            // The root element is never closed, so the XML reader throws XmlException.
            Assert.Throws<XmlException>(() => new MoniturbineControlState().Load(path));
        }
    }
}
