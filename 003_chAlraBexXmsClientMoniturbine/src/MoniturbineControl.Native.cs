using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
	public partial class MoniturbineControl
	{
		#region construction and native resources
		/// <summary>
		/// The timers and the size come first, so the resize InitializeComponent causes arrives
		/// before the native view exists. Then the document, the render view on this window, the
		/// engine model and the shaft over it are created, and the view is given the size.
		/// </summary>
		unsafe public MoniturbineControl()
		{
			this.InitializeComponent();
			this.perfermanceCounterFrequency = Stopwatch.Frequency;
			this.document = Akl.akl_create_document();
			this.renderView = Akl.rcCreateView(this.Handle, this.document);
			this.labelMoveTool = Akl.akl_create_label_move_tool(this.renderView);
			this.engineModelManager = Akl.engine_create(this.document);
			this.shaft = new MoniturbineShaft(this.engineModelManager);
			Akl.rcSetViewSize(this.renderView, (uint)this.Width, (uint)this.Height);
			this.updateMouseTool();
		}

		/// <summary>
		/// The timers are stopped first, since their ticks call into the engine model. Each
		/// resource is freed once, so a second Dispose does nothing.
		/// </summary>
		unsafe private void freeNativeResources()
		{
			if (this.components != null)
			{
				this.components.Dispose();
				this.components = null;
			}
			if (this.shaft != null)
			{
				this.shaft.Dispose();
				this.shaft = null;
			}
			if (this.engineModelManager != null)
			{
				Akl.engine_destroy(this.engineModelManager);
				this.engineModelManager = null;
			}
			if (this.labelMoveTool != null)
			{
				Akl.akl_free_label_move_tool(this.labelMoveTool);
				this.labelMoveTool = null;
			}
			if (this.renderView != null)
			{
				Akl.rcFreeView(this.renderView);
				this.renderView = null;
			}
			if (this.document != null)
			{
				Akl.akl_free_document(this.document);
				this.document = null;
			}
		}
		#endregion

		#region lights
		unsafe private void SetLightOn(bool on)
		{
			Akl.rcSetLightOn(this.renderView, on);
			Akl.rcDrawGL(this.renderView);
		}

		unsafe private void SetAmbientOn(bool on)
		{
			Akl.rcSetAmbientOn(this.renderView, on);
			Akl.rcDrawGL(this.renderView);
		}

		unsafe private void SetHeadlightOn(bool on)
		{
			Akl.rcSetHeadlightOn(this.renderView, on);
			Akl.rcDrawGL(this.renderView);
		}
		#endregion

		#region mouse
		/// <summary>
		/// The view's tool follows the mouse mode; in LabelMoveMode the label move tool takes the
		/// mouse instead.
		/// </summary>
		unsafe private void updateMouseTool()
		{
			this.useLabelMove = (this.mouseMode == MouseModeType.LabelMoveMode);
			Akl.rcSetMouseMode(this.renderView, (int)this.mouseMode);
			Akl.akl_set_tool(this.renderView, this.useLabelMove ? this.labelMoveTool : null);
		}

		/// <summary>
		/// Asks the renderer what is under the mouse. Only a 3D object names an item: a stage, or a
		/// blade or probe of a stage.
		/// </summary>
		unsafe private MoniturbineItemMouseEventArgs hitTest(MouseEventArgs e)
		{
			EntityType type = 0;
			int stageIndex = 0;
			int index = 0;
			MoniturbineItemMouseEventArgs.HitGuiType hitGui = (MoniturbineItemMouseEventArgs.HitGuiType)Akl.rcPick(this.renderView, e.X, e.Y, &type, &stageIndex, &index);
			MoniturbineItem item = null;
			if (hitGui == MoniturbineItemMouseEventArgs.HitGuiType.HitGui3DObject)
			{
				MoniturbineStage stage = this.shaft.Stages[stageIndex];
				if (type == EntityType.StageType)
				{
					item = stage;
				}
				else if (type == EntityType.BladeType)
				{
					item = stage.Blades[index];
				}
				else if (type == EntityType.ProbeType)
				{
					item = stage.Probes[index];
				}
			}
			return new MoniturbineItemMouseEventArgs(e, item, hitGui);
		}

		/// <summary>
		/// Called with true when the mouse moves: the rest starts again where it is. Called with
		/// false on each mouseTimer tick: once the mouse has rested PopUpGraphTime milliseconds,
		/// ItemMouseHover is raised for what is under it and the timer stops, so once per rest.
		/// </summary>
		private void mouseRest(bool moved)
		{
			long now = Stopwatch.GetTimestamp();
			if (moved)
			{
				this.mouseRestPos = this.mousePos;
				this.stopWatchTime = now;
				this.mouseTimer.Enabled = true;
				return;
			}
			if (!this.mouseTimer.Enabled)
			{
				return;
			}
			this.popupTime = (now - this.stopWatchTime) * 1000 / this.perfermanceCounterFrequency;
			if (this.popupTime >= this.popUpGraphTime)
			{
				this.mouseTimer.Enabled = false;
				MoniturbineItemMouseEventArgs args = this.hitTest(new MouseEventArgs(MouseButtons.None, 0, this.mouseRestPos.X, this.mouseRestPos.Y, 0));
				if (this.ItemMouseHover != null)
				{
					this.ItemMouseHover(this, args);
				}
			}
		}

		unsafe private void MoniturbineControl_MouseWheel(object sender, MouseEventArgs e)
		{
			// One notch (120) zooms by MouseWheelZoomSpeed.
			Akl.rcZoom(this.renderView, e.Delta / 120.0f * this.mouseWheelZoomSpeed);
			Akl.rcDrawGL(this.renderView);
		}

		unsafe private void MoniturbineControl_MouseDown(object sender, MouseEventArgs e)
		{
			this.mouseDownPosition = e;
			this.lastMouseEvent = e;
			this.mouseTimer.Enabled = false;
			if (this.mouseMode != MouseModeType.SelectMode)
			{
				Akl.rcMouseDown(this.renderView, e.X, e.Y);
			}
		}

		unsafe private void MoniturbineControl_MouseMove(object sender, MouseEventArgs e)
		{
			this.mousePos = e.Location;
			this.lastMouseEvent = e;
			if (this.mouseDownPosition == null)
			{
				this.mouseRest(true);
			}
			else if (this.mouseMode != MouseModeType.SelectMode)
			{
				Akl.rcMouseMove(this.renderView, e.X, e.Y);
				Akl.rcDrawGL(this.renderView);
			}
		}

		unsafe private void MoniturbineControl_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.mouseDownPosition != null && this.mouseMode != MouseModeType.SelectMode)
			{
				Akl.rcMouseUp(this.renderView, e.X, e.Y);
				Akl.rcDrawGL(this.renderView);
			}
			this.mouseDownPosition = null;
			this.lastMouseEvent = e;
		}

		/// <summary>
		/// In SelectMode a left click makes the item under the mouse the selection, or clears it
		/// when there is none, between SelectionChanging and SelectionChanged. ItemMouseClick
		/// follows in every mode.
		/// </summary>
		unsafe private void MoniturbineControl_MouseClick(object sender, MouseEventArgs e)
		{
			MoniturbineItemMouseEventArgs args = this.hitTest(e);
			if (this.mouseMode == MouseModeType.SelectMode && e.Button == MouseButtons.Left)
			{
				if (this.SelectionChanging != null)
				{
					this.SelectionChanging(this, EventArgs.Empty);
				}
				Akl.engine_clear_selection_bar(this.engineModelManager);
				if (args.Item != null)
				{
					args.Item.Selected = true;
				}
				Akl.rcDrawGL(this.renderView);
				if (this.SelectionChanged != null)
				{
					this.SelectionChanged(this, EventArgs.Empty);
				}
			}
			if (this.ItemMouseClick != null)
			{
				this.ItemMouseClick(this, args);
			}
		}

		private void MoniturbineControl_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			MoniturbineItemMouseEventArgs args = this.hitTest(e);
			if (this.ItemMouseDoubleClick != null)
			{
				this.ItemMouseDoubleClick(this, args);
			}
		}
		#endregion
	}

	public partial class MoniturbineItemMouseEventArgs
	{
		public MoniturbineItemMouseEventArgs(MouseEventArgs e, MoniturbineItem item, HitGuiType hitGui)
			: base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
		{
			m_item = item;
			m_hit_gui = hitGui;
		}
	}
}
