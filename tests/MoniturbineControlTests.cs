/*
 * Tests a MoniturbineControl hosted in a 320 by 240 form. The constructor builds a fresh form and
 * control for each test and fills the shaft through MoniturbineModelTests.Describe. It also
 * records every selection and item mouse event into one list in firing order, keeping the last
 * item event's arguments. Native state is read through pointer fields fetched by NativeField.
 * Protected handlers such as OnMouseClick and onTimerTick are invoked by reflection through Raise
 * instead of real input. The shared xUnit collection keeps these tests from running in parallel
 * with the model tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ch.AlraBex.Xms.Client.Moniturbine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 003's control in a form, its settings and mouse, created as the example
    /// creates it. Runs under xvfb-run.
    /// </summary>
    [Collection("Moniturbine")]
    public unsafe class MoniturbineControlTests : IDisposable
    {
        /// <summary>
        /// Once the control is added to this form, disposing the form in Dispose also disposes the
        /// control, because WinForms disposes child controls with their parent.
        /// </summary>
        private readonly Form m_form = new Form();
        private readonly MoniturbineControl m_control = new MoniturbineControl();
        /// <summary>
        /// Tests compare the whole list, so a missing, extra or reordered event fails the
        /// assertion.
        /// </summary>
        private readonly List<string> m_events = new List<string>();
        /// <summary>
        /// Overwritten by each click, double-click and hover, so it holds only the most recent
        /// event's arguments.
        /// </summary>
        private MoniturbineItemMouseEventArgs m_args;

        public MoniturbineControlTests()
        {
            // Docking to fill the 320 by 240 client area is what makes the render view report
            // exactly that size in the first test.
            m_control.Dock = DockStyle.Fill;
            m_form.ClientSize = new Size(320, 240);
            m_form.Controls.Add(m_control);
            // After this the shaft has two stages, so Stages[0] and Stages[1] exist in every test.
            MoniturbineModelTests.Describe(m_control);
            m_control.SelectionChanging += (sender, e) => m_events.Add("changing");
            m_control.SelectionChanged += (sender, e) => m_events.Add("changed");
            m_control.ItemMouseClick += (sender, e) => { m_events.Add("click"); m_args = e; };
            m_control.ItemMouseDoubleClick += (sender, e) => { m_events.Add("double"); m_args = e; };
            m_control.ItemMouseHover += (sender, e) => { m_events.Add("hover"); m_args = e; };
        }

        public void Dispose()
        {
            m_form.Dispose();
        }

        /// <summary>
        /// The renderView field reads zero after Dispose, so View may only be dereferenced while
        /// the control is alive.
        /// </summary>
        private akl_render_view* View => (akl_render_view*)MoniturbineModelTests.NativeField(m_control, "renderView");

        /// <summary>
        /// Looks the method up by name among non-public instance methods. A misspelt name makes
        /// GetMethod return null, and Invoke then throws. The arguments must match the handler's
        /// parameter list, which is why onTimerTick receives a sender and EventArgs.
        /// </summary>
        private void Raise(string handler, params object[] args)
        {
            typeof(MoniturbineControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_control, args);
        }

        [Fact]
        public void ControlSizesItsViewAndFreesItsNativeResourcesOnDispose()
        {
            // The docked control passes its client size to the native view: 320 wide, 240 high.
            Assert.Equal(new uint[] { 320, 240 }, new[] { View->width, View->height });
            // Starts the flash timer so that Dispose runs with a live timer.
            m_control.FlashInterval = 100;
            m_control.Dispose();
            Assert.Null(m_control.Shaft);
            foreach (string field in new[] { "engineModelManager", "renderView", "document", "labelMoveTool" })
            {
                Assert.Equal(IntPtr.Zero, MoniturbineModelTests.NativeField(m_control, field));
            }
            // A second Dispose must not throw.
            m_control.Dispose();
        }

        [Fact]
        public void SettingsReachTheEngineModel()
        {
            // The pointer is taken once so that the later reads see the same native model the
            // setters wrote to.
            EngineModelManager* model = MoniturbineModelTests.Model(m_control);
            m_control.CaseWidthRatio = 1.5f;
            m_control.FloorPosition = -2f;
            m_control.ShowFloor = true;
            m_control.WarningColor = Color.FromArgb(200, 10, 20, 30);
            m_control.AlarmColor = Color.FromArgb(255, 250, 0, 5);
            m_control.AnimationType = 2;

            Assert.Equal(new[] { 1.5f, -2f, 1.5f, -2f }, new[] { model->width_ratio, model->floor_position, m_control.CaseWidthRatio, m_control.FloorPosition });
            Assert.True(m_control.ShowFloor);
            // Compared through ToArgb because Color equality also compares how the colour was
            // made, not just its channels.
            Assert.Equal(Color.FromArgb(200, 10, 20, 30).ToArgb(), m_control.WarningColor.ToArgb());
            Assert.Equal(Color.FromArgb(255, 250, 0, 5).ToArgb(), m_control.AlarmColor.ToArgb());
            // With blade_mode set directly in the native model, the control ignores the next
            // AnimationType change and keeps 2.
            model->blade_mode = true;
            m_control.AnimationType = 3;
            Assert.Equal(2, m_control.AnimationType);
        }

        [Fact]
        public void BatchUpdatesNestAndRefreshAtTheOuterEnd()
        {
            MoniturbineStage stage = m_control.Shaft.Stages[0];
            m_control.BeginBatchUpdate();
            m_control.BeginBatchUpdate();
            stage.Clearance = 0.5f;
            stage.Probes[0].Clearance = 0.25f;
            m_control.EndBatchUpdate();
            // The nesting count is still one after the inner End, so both values stay at their
            // initial 0.
            Assert.Equal(new[] { 0f, 0f }, new[] { stage.Clearance, stage.Probes[0].Clearance });
            m_control.EndBatchUpdate();
            // Only the outer End, which brings the count back to zero, applies the held values.
            Assert.Equal(new[] { 0.5f, 0.25f }, new[] { stage.Clearance, stage.Probes[0].Clearance });

            // An End with no Begin leaves the count at zero, so one Begin holds values back again.
            m_control.EndBatchUpdate();
            m_control.BeginBatchUpdate();
            stage.Clearance = 0.75f;
            // The stage still reads the value applied by the previous outer End.
            Assert.Equal(0.5f, stage.Clearance);
            m_control.EndBatchUpdate();
            Assert.Equal(0.75f, stage.Clearance);
        }

        [Fact]
        public void FlashIntervalStartsTheFlashTimer()
        {
            // This is the Windows Forms timer, fetched from the private flashTimer field.
            Timer flashTimer = (Timer)typeof(MoniturbineControl).GetField("flashTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_control);
            Assert.False(flashTimer.Enabled);
            // The timer is disabled until an interval is set; setting one enables it and copies
            // the value into Timer.Interval.
            m_control.FlashInterval = 250;
            Assert.True(flashTimer.Enabled);
            Assert.Equal(new[] { 250, 250 }, new[] { flashTimer.Interval, m_control.FlashInterval });
        }

        [Fact]
        public void MouseModeSetsTheViewsTool()
        {
            m_control.MouseMode = MoniturbineControl.MouseModeType.LabelMoveMode;
            // In LabelMoveMode the view's tool is the control's labelMoveTool object. In
            // RotateViewMode the tool is cleared and the mode's integer value goes into
            // mouse_mode.
            Assert.Equal(MoniturbineModelTests.NativeField(m_control, "labelMoveTool"), (IntPtr)View->tool);
            m_control.MouseMode = MoniturbineControl.MouseModeType.RotateViewMode;
            Assert.Equal(IntPtr.Zero, (IntPtr)View->tool);
            Assert.Equal((int)MoniturbineControl.MouseModeType.RotateViewMode, View->mouse_mode);
            m_control.MouseWheelZoomSpeed = 0.5f;
            // A delta of 240 is two standard wheel notches of 120.
            Raise("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 240));
            Assert.Equal(1f, View->zoom);
        }

        [Fact]
        public void ClickInSelectModeChangesTheSelectionThenRaisesItemMouseClick()
        {
            m_control.Shaft.Stages[1].Selected = true;
            // Nothing lies under (10, 20), so the click clears the earlier selection: changing and
            // changed fire before the click event, and the click reports no hit and no item.
            Raise("OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 10, 20, 0));
            Assert.Equal(new[] { "changing", "changed", "click" }, m_events);
            Assert.Equal(MoniturbineItemMouseEventArgs.HitGuiType.HitGuiNone, m_args.HitGui);
            Assert.Null(m_args.Item);
            Assert.Equal(new[] { 10, 20 }, new[] { m_args.X, m_args.Y });
            Assert.False(m_control.Shaft.Stages[1].Selected);

            m_events.Clear();
            // In PanViewMode, click and double-click still raise the item events, but the
            // selection is left alone, so no changing or changed event fires.
            m_control.MouseMode = MoniturbineControl.MouseModeType.PanViewMode;
            Raise("OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 10, 20, 0));
            Raise("OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 10, 20, 0));
            Assert.Equal(new[] { "click", "double" }, m_events);
        }

        [Fact]
        public void RestingMouseRaisesItemMouseHoverOnce()
        {
            // With a pop-up time of zero, the first timer tick after the move already counts as
            // the mouse having rested.
            m_control.PopUpGraphTime = 0f;
            Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 6, 0));
            Raise("onTimerTick", m_control, EventArgs.Empty);
            // A second tick with no new mouse move must not raise hover again.
            Raise("onTimerTick", m_control, EventArgs.Empty);
            Assert.Equal(new[] { "hover" }, m_events);
            Assert.Equal(new[] { 5, 6 }, new[] { m_args.X, m_args.Y });
            Assert.Equal(MoniturbineItemMouseEventArgs.HitGuiType.HitGuiNone, m_args.HitGui);
        }
    }
}
