/*
 * Tests the turbine model of a control's shaft: stages holding probes and blades, and bearings
 * holding accelerometers. Describe fills every collection from arrays of ids. Items are then
 * reached by position through an int indexer or by id through a long indexer, and each setter
 * writes into the native engine model. NativeField and Model give other test classes the control's
 * native pointers. The Collection attribute keeps these tests from running alongside the control
 * tests. Each test creates its own control and disposes it afterwards.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using ch.AlraBex.Xms.Client.Moniturbine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 003's turbine description and selection, through the shaft of a control as
    /// the example creates it. The control needs a display: the tests run under xvfb-run.
    /// </summary>
    [Collection("Moniturbine")]
    public unsafe class MoniturbineModelTests : IDisposable
    {
        private readonly MoniturbineControl m_control = new MoniturbineControl();

        public void Dispose()
        {
            m_control.Dispose();
        }

        /// <summary>
        /// A native pointer field of the control, read by a small IL method (Mono's reflection does
        /// not read pointer fields).
        /// </summary>
        internal static IntPtr NativeField(MoniturbineControl control, string name)
        {
            // An unknown name makes GetField return null, and the IL built from it cannot read
            // anything.
            FieldInfo field = typeof(MoniturbineControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            // The method is owned by MoniturbineControl with visibility checks skipped, so its
            // ldfld may read a private field. Its single parameter is the control, and it returns
            // IntPtr.
            DynamicMethod read = new DynamicMethod("read", typeof(IntPtr), new[] { typeof(MoniturbineControl) }, typeof(MoniturbineControl), true);
            ILGenerator il = read.GetILGenerator();
            // ldarg.0 pushes the control, ldfld replaces it with the field's pointer value, and
            // ret returns that as the IntPtr result.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
            // A new dynamic method is built on every call; the delegate runs it once on the given
            // control.
            return ((Func<MoniturbineControl, IntPtr>)read.CreateDelegate(typeof(Func<MoniturbineControl, IntPtr>)))(control);
        }

        /// <summary>The engine model the control created, for building items by index.</summary>
        internal static EngineModelManager* Model(MoniturbineControl control)
        {
            // The field's raw value is reinterpreted as a pointer to the native model struct.
            return (EngineModelManager*)NativeField(control, "engineModelManager");
        }

        /// <summary>Two stages with probes and blades, two bearings, the second with accelerometers.</summary>
        internal static MoniturbineShaft Describe(MoniturbineControl control)
        {
            MoniturbineShaft shaft = control.Shaft;
            // Initialize sets the count and assigns the ids in order, so position 1 of the stages
            // has id 20, for example.
            shaft.Stages.Initialize(new long[] { 10, 20 });
            shaft.Stages[0].Probes.Initialize(new long[] { 100, 101 });
            shaft.Stages[0].Blades.Initialize(new long[] { 1000, 1001, 1002 });
            shaft.Stages[1].Probes.Initialize(new long[] { 200 });
            shaft.Stages[1].Blades.Initialize(new long[] { 2000, 2001 });
            shaft.Bearings.Initialize(new long[] { 50, 60 });
            // Bearing 0 gets no accelerometers, which later tests rely on when they expect a count
            // of 0.
            shaft.Bearings[1].Accelerometers.Initialize(new long[] { 61, 62 });
            return shaft;
        }

        [Fact]
        public void DescribedTurbineIsFoundAndReadBack()
        {
            MoniturbineShaft shaft = Describe(m_control);
            shaft.Id = 7;
            shaft.Diameter = 1.5f;
            shaft.Length = 12f;
            shaft.XOffset = 0.25f;
            shaft.YOffset = -0.5f;
            // The long literal selects the lookup by id. Id 20 is at position 1, so this is the
            // same object as Stages[1]. Writing 20 without L would index position 20 instead.
            MoniturbineStage stage = shaft.Stages[20L];
            stage.StageType = MoniturbineStage.MoniturbineStageType.Compressor;
            stage.Location = -3f;
            stage.HubDiameter = 0.8f;
            stage.HubThickness = 0.1f;
            stage.Clearance = 0.02f;
            stage.Blades.Length = 0.3f;
            stage.Blades.Width = 0.05f;
            stage.Blades.Thickness = 0.01f;
            stage.Blades.DraftAngle = 12f;
            // Id 2001 is the blade at position 1 of this stage.
            stage.Blades[2001L].Clearance = 0.04f;
            MoniturbineProbe probe = shaft.Stages[0].Probes[101L];
            probe.Angle = 90f;
            probe.AxialLocation = 0.4f;
            probe.Clearance = 0.03f;
            probe.Enable = true;
            shaft.Bearings[60L].Location = 6f;
            shaft.Bearings[1].Accelerometers[62L].Angle = 180f;

            Assert.Equal(new[] { 7f, 1.5f, 12f, 0.25f, -0.5f }, new[] { shaft.Id, shaft.Diameter, shaft.Length, shaft.XOffset, shaft.YOffset });
            Assert.Equal(new[] { 2, 2, 3, 1, 2, 2, 0, 2 }, new[] { shaft.Stages.Count, shaft.Stages[0].Probes.Count, shaft.Stages[0].Blades.Count,
                shaft.Stages[1].Probes.Count, shaft.Stages[1].Blades.Count, shaft.Bearings.Count, shaft.Bearings[0].Accelerometers.Count, shaft.Bearings[1].Accelerometers.Count });
            Assert.Same(shaft.Stages[1], stage);
            // An id that is not present gives null, not an exception.
            Assert.Null(shaft.Stages[30L]);
            Assert.Equal(new long[] { 10, 20, 100, 101, 1002, 200, 2001, 50, 60, 62 }, new[] { shaft.Stages[0].Id, shaft.Stages[1].Id,
                shaft.Stages[0].Probes[0].Id, shaft.Stages[0].Probes[1].Id, shaft.Stages[0].Blades[2].Id, shaft.Stages[1].Probes[0].Id,
                shaft.Stages[1].Blades[1].Id, shaft.Bearings[0].Id, shaft.Bearings[1].Id, shaft.Bearings[1].Accelerometers[1].Id });
            Assert.Equal(MoniturbineStage.MoniturbineStageType.Compressor, shaft.Stages[1].StageType);
            // The last value shows that blade geometry is held per stage: setting it on stage 1
            // leaves stage 0's blade length at 0.
            Assert.Equal(new[] { -3f, 0.8f, 0.1f, 0.02f, 0.3f, 0.05f, 0.01f, 12f, 0.04f, 0f }, new[] { stage.Location, stage.HubDiameter, stage.HubThickness,
                stage.Clearance, stage.Blades.Length, stage.Blades.Width, stage.Blades.Thickness, stage.Blades.DraftAngle, stage.Blades[1].Clearance,
                shaft.Stages[0].Blades.Length });
            Assert.Equal(new[] { 90f, 0.4f, 0.03f, 0f }, new[] { probe.Angle, probe.AxialLocation, probe.Clearance, shaft.Stages[0].Probes[0].Angle });
            Assert.True(probe.Enable);
            // Probes start disabled, and enabling one leaves its neighbour unchanged.
            Assert.False(shaft.Stages[0].Probes[0].Enable);
            Assert.Equal(new[] { 0f, 6f, 180f }, new[] { shaft.Bearings[0].Location, shaft.Bearings[1].Location, shaft.Bearings[1].Accelerometers[1].Angle });
        }

        [Fact]
        public void CollectionsResizeTheModel()
        {
            MoniturbineShaft shaft = Describe(m_control);
            // Only the last item is removed: another one, or one of another collection, changes nothing.
            Assert.Equal(new[] { false, false, false, false, false }, new[] { shaft.Stages.Remove(shaft.Stages[0]),
                shaft.Stages[0].Probes.Remove(shaft.Stages[1].Probes[0]), shaft.Stages[0].Blades.Remove(shaft.Stages[0].Blades[0]),
                shaft.Bearings.Remove(shaft.Bearings[0]), shaft.Bearings[1].Accelerometers.Remove(shaft.Bearings[1].Accelerometers[0]) });
            // The failed removals left every count at its Describe value.
            Assert.Equal(new[] { 2, 2, 3, 2, 2 }, new[] { shaft.Stages.Count, shaft.Stages[0].Probes.Count, shaft.Stages[0].Blades.Count,
                shaft.Bearings.Count, shaft.Bearings[1].Accelerometers.Count });
            // Probe position 1 is the last of stage 0, so this removal succeeds and returns true.
            Assert.True(shaft.Stages[0].Probes.Remove(shaft.Stages[0].Probes[1]));
            shaft.Stages[1].Blades.Clear();
            // Bearing 1 is the last bearing, so it is removed, leaving one bearing.
            Assert.True(shaft.Bearings.Remove(shaft.Bearings[1]));

            Assert.Equal(new[] { 1, 0, 1 }, new[] { shaft.Stages[0].Probes.Count, shaft.Stages[1].Blades.Count, shaft.Bearings.Count });
            Assert.Equal(100, shaft.Stages[0].Probes[100L].Id);
            // After the removal, the removed probe's id no longer resolves.
            Assert.Null(shaft.Stages[0].Probes[101L]);
            shaft.Stages.Clear();
            Assert.Equal(0, shaft.Stages.Count);
            Assert.Empty(shaft.Stages);
        }

        [Fact]
        public void AddedItemsTakeANewSlotWithTheirId()
        {
            MoniturbineShaft shaft = Describe(m_control);
            MoniturbineStage stage = shaft.Stages[0];
            // Adding an existing item appends a new slot that copies its id, not a reference to
            // the same slot. Stage 0 gets a twin at position 2 with id 10.
            shaft.Stages.Add(stage);
            stage.Probes.Add(stage.Probes[0]);
            stage.Blades.Add(stage.Blades[0]);
            shaft.Bearings.Add(shaft.Bearings[1]);
            shaft.Bearings[1].Accelerometers.Add(shaft.Bearings[1].Accelerometers[0]);
            // The writes go to the new slots at the appended positions, for example stage position
            // 2 or blade position 3.
            shaft.Stages[2].Location = 5f;
            stage.Probes[2].Angle = 5f;
            stage.Blades[3].Clearance = 5f;
            shaft.Bearings[2].Location = 5f;
            shaft.Bearings[1].Accelerometers[2].Angle = 5f;

            Assert.Equal(new long[] { 10, 100, 1000, 60, 61 }, new[] { shaft.Stages[2].Id, stage.Probes[2].Id, stage.Blades[3].Id,
                shaft.Bearings[2].Id, shaft.Bearings[1].Accelerometers[2].Id });
            // The original slots still read 0, which shows each added item is a separate slot that
            // shares only the id.
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 0f }, new[] { stage.Location, stage.Probes[0].Angle, stage.Blades[0].Clearance,
                shaft.Bearings[1].Location, shaft.Bearings[1].Accelerometers[0].Angle });
        }

        [Fact]
        public void BadIndexOrNegativeValueRaisesInvalidTurbineParameterException()
        {
            MoniturbineShaft shaft = Describe(m_control);
            EngineModelManager* model = Model(m_control);
            MoniturbineStage stage = shaft.Stages[0];
            // Set before the failing writes, so the final check can show the value survived them.
            stage.HubDiameter = 2f;

            // Each constructor gets a position that does not exist: stage 2 of two, probe 1 of
            // stage 1 (which has one probe), blade -1, bearing 2 of two, and an accelerometer on
            // bearing 0, which has none.
            Assert.Throws<InvalidTurbineParameterException>(() => new MoniturbineStage(model, 2, 30));
            Assert.Throws<InvalidTurbineParameterException>(() => new MoniturbineProbe(model, 1, 1, 201));
            Assert.Throws<InvalidTurbineParameterException>(() => new MoniturbineBlade(model, 0, -1, 999));
            Assert.Throws<InvalidTurbineParameterException>(() => new MoniturbineBearing(model, 2, 70));
            Assert.Throws<InvalidTurbineParameterException>(() => new MoniturbineAccelerometer(model, 0, 0, 51));
            // Negative geometry or angle values are rejected with the same exception type as bad
            // indices.
            Assert.Throws<InvalidTurbineParameterException>(() => stage.HubDiameter = -1f);
            Assert.Throws<InvalidTurbineParameterException>(() => stage.HubThickness = -0.1f);
            Assert.Throws<InvalidTurbineParameterException>(() => stage.Probes[0].Angle = -1f);
            Assert.Throws<InvalidTurbineParameterException>(() => stage.Probes[0].AxialLocation = -1f);
            Assert.Throws<InvalidTurbineParameterException>(() => stage.Probes[0].Clearance = -1f);
            Assert.Throws<InvalidTurbineParameterException>(() => shaft.Bearings[1].Accelerometers[0].Angle = -1f);
            // Nothing was written: the slots keep their values.
            Assert.Equal(2f, stage.HubDiameter);
            Assert.Equal(1000, stage.Blades[0].Id);
            Assert.Equal(0, shaft.Bearings[0].Accelerometers.Count);
        }

        [Fact]
        public void SelectionIsKeptPerStageProbeAndBlade()
        {
            MoniturbineShaft shaft = Describe(m_control);
            // Stages, probes and blades keep their selection. The shaft, bearings and
            // accelerometers read false even after being set true.
            shaft.Stages[1].Selected = true;
            shaft.Stages[0].Probes[1].Selected = true;
            shaft.Stages[0].Blades[2].Selected = true;
            shaft.Selected = true;
            shaft.Bearings[0].Selected = true;
            shaft.Bearings[1].Accelerometers[0].Selected = true;

            Assert.Equal(new[] { false, true, false, true, false, true, false, false },
                new[] { shaft.Stages[0].Selected, shaft.Stages[1].Selected, shaft.Stages[0].Probes[0].Selected, shaft.Stages[0].Probes[1].Selected,
                    shaft.Stages[1].Probes[0].Selected, shaft.Stages[0].Blades[2].Selected, shaft.Stages[1].Blades[0].Selected, shaft.Selected });
            Assert.False(shaft.Bearings[0].Selected);
            Assert.False(shaft.Bearings[1].Accelerometers[0].Selected);
            // ClearSelection resets every stage, probe and blade selection made above.
            m_control.ClearSelection();
            Assert.False(shaft.Stages[1].Selected || shaft.Stages[0].Probes[1].Selected || shaft.Stages[0].Blades[2].Selected);
        }
    }
}
