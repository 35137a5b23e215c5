/*
 * Hosts a native 3-D engine view inside a WinForms user control, holding unsafe pointers to a
 * native render view and an engine model manager. Most public properties either read and write
 * fields of the engine model manager struct directly or forward the value to Akl calls, and some
 * of them also redraw at once through rcDrawGL. Two timers drive periodic work: the mouse timer
 * calls mouseRest(false) every 100 ms, and the flash timer stays off until FlashInterval is set,
 * then advances the flash state and redraws on each tick. Painting goes through rcDrawGL, with a
 * GDI+ text fallback when it reports failure. Dispose frees the native resources before the base
 * class is disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
	public partial class MoniturbineControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Ticks every 100 ms once running; each tick reaches onTimerTick, which calls
		/// mouseRest(false).
		/// </summary>
		private System.Windows.Forms.Timer mouseTimer;
		private System.Windows.Forms.Timer idleTimer;
		/// <summary>
		/// Starts disabled with a 10000 ms interval; the FlashInterval setter replaces the interval
		/// and enables it, and each tick reaches onFlashTimerTick.
		/// </summary>
		private System.Windows.Forms.Timer flashTimer;
		/// <summary>
		/// Passed to each timer's constructor, so the three timers are registered with this
		/// container.
		/// </summary>
		private IContainer components;
		private EventHandler idleHandler;

		/// <summary>
		/// Creates the timers, wires the control's mouse events to their handlers and sets size and
		/// scaling between SuspendLayout and ResumeLayout(false), so these settings are applied
		/// without a layout pass for each one.
		/// </summary>
		public void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mouseTimer = new System.Windows.Forms.Timer(this.components);
			this.idleTimer = new System.Windows.Forms.Timer(this.components);
			this.flashTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// mouseTimer
			// 
			this.mouseTimer.Interval = 100;
			this.mouseTimer.Tick += new System.EventHandler(this.onTimerTick);
			// 
			// idleTimer
			// 
			this.idleTimer.Interval = 16;
			// 
			// flashTimer
			// 
			this.flashTimer.Interval = 10000;
			this.flashTimer.Tick += new System.EventHandler(this.onFlashTimerTick);
			this.flashTimer.Enabled = false;
			// 
			// MoniturbineControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "MoniturbineControl";
			this.Size = new System.Drawing.Size(112, 122);
			this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.MoniturbineControl_MouseWheel);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MoniturbineControl_MouseMove);
			this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MoniturbineControl_MouseDoubleClick);
			this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MoniturbineControl_MouseClick);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MoniturbineControl_MouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MoniturbineControl_MouseUp);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// CurrentColorMode maps a native color_mode of 0 to AlarmWarningMode and any other value
		/// to ColorScaleMode, so that getter never returns DiscreteColorScaleMode.
		/// </summary>
		public enum ColorMode
		{
			AlarmWarningMode,
			ColorScaleMode,
			DiscreteColorScaleMode
		}

		public delegate void MoniturbineItemMouseEventHandler(object sender,
															  MoniturbineItemMouseEventArgs args);

		#region Native resources
		/// <summary>
		/// OnResize and OnPaint test this for null and do nothing while it is null; the other
		/// members pass it straight to Akl.
		/// </summary>
		unsafe private akl_render_view* renderView;

		/// <summary>
		/// My document.
		/// </summary>
		unsafe private akl_document* document;

		/// <summary>
		/// The mouse mode.
		/// </summary>
		private MouseModeType mouseMode;

		/// <summary>
		/// Whether to use perspective view or not.
		/// </summary>
		private bool usePerspective;

		/// <summary>
		/// Whether to show the digital readout or not.
		/// </summary>
		private bool showDigitalReadOut;

		/// <summary>
		/// Whether to support mouse middle button.
		/// </summary>
		private bool useMiddleButton;

		/// <summary>
		/// Whether to support mouse right button.
		/// </summary>
		private bool useRightButton;

		/// <summary>
		/// The label move tool handle.
		/// </summary>
		unsafe private akl_label_move_tool* labelMoveTool;

		/// <summary>
		/// Whether we are in moving a label.
		/// </summary>
		private bool useLabelMove;
		#endregion

		#region attributes related to mouse actoin space
		private Point mousePos = new Point();
		private MouseEventArgs lastMouseEvent;

		private MouseEventArgs mouseDownPosition = null;
		private Point mouseRestPos;
		#endregion

		#region Engine Model
		/// <summary>
		/// Read and written through directly by most properties, without a null check, so it must
		/// point at a live struct before any of those members runs.
		/// </summary>
		unsafe private EngineModelManager* engineModelManager;
		#endregion

		#region mouse wheel zoom speed
		private float mouseWheelZoomSpeed = .04f;
		#endregion

		#region various animation parameters

		private long popupTime;
		private long perfermanceCounterFrequency;
		private long stopWatchTime;
		private float popUpGraphTime = 100.0f;
		private bool useShadowMaps;
		private int highQualityModels;
		#endregion

		/// <summary>
		/// Exposed read-only through the Shaft property.
		/// </summary>
		private MoniturbineShaft shaft;

		public enum EntityType
		{
			StageType = 1,
			BladeType = 2,
			ProbeType = 3
		}

		/// <summary>
		/// SelectMode is set to 0 explicitly, while RotateViewMode starts at 1 and the rest count
		/// up from it, so LabelMoveMode is 6.
		/// </summary>
		public enum MouseModeType
		{
			RotateViewMode = 1,
			PanViewMode,
			ZoomViewMode,
			ZoomWindowMode,
			SpinEngineMode,
			LabelMoveMode,
			SelectMode = 0
		}
		public enum StandardView
		{
			FrontView,
			BackView,
			TopView,
			BottomView,
			RightView,
			LeftView
		}

		public enum StageType
		{
			Compressor,
			Turbine,
			Pole
		}

		/// <summary>
		/// The values 0 and 1 match the int kept in layout_orientation, which EngineOrientation
		/// casts in both directions.
		/// </summary>
		public enum Orientation
		{
			Horizontal = 0,
			Vertical = 1
		}

		#region a bunch of properties
		/// <summary>
		/// Retrieves/Sets the mouse mode.
		/// </summary>
		public MouseModeType MouseMode
		{
			get { return this.mouseMode; }
			// Assigns the field before calling updateMouseTool, so the call runs with the new mode
			// already stored.
			set
			{
				this.mouseMode = value;
				this.updateMouseTool();
			}
		}

		public float PopUpGraphTime
		{
			get { return popUpGraphTime; }
			set { popUpGraphTime = value; }
		}

		public float MouseWheelZoomSpeed
		{
			get { return mouseWheelZoomSpeed; }
			set { mouseWheelZoomSpeed = value; }
		}

		/// <summary>
		/// Whether to use perspective view or not.
		/// </summary>
		unsafe public bool UsePerspective
		{
			get { return usePerspective; }
		}

		unsafe public bool CaseSmoothing
		{
			get
			{
				return engineModelManager->smoothing;
			}
			// Writes the struct field, then also hands the value to engine_set_smoothing and
			// redraws immediately.
			set
			{
				engineModelManager->smoothing = value;
				Akl.engine_set_smoothing(this.engineModelManager, value);
				Akl.rcDrawGL(this.renderView);
			}
		}

		unsafe public float CaseThickness
		{
			get
			{
				return engineModelManager->case_line_width;
			}
			// Line sizes are recomputed after the field changes, but nothing here redraws, unlike
			// CaseSmoothing.
			set
			{
				engineModelManager->case_line_width = value;
				Akl.engine_update_line_sizes(this.engineModelManager);
			}
		}

		unsafe public float CaseWidthRatio
		{
			get
			{
				return engineModelManager->width_ratio;
			}
			set
			{
				engineModelManager->width_ratio = value;
				Akl.engine_update_line_sizes(engineModelManager);
			}
		}

		unsafe public bool ShowCase
		{
			get
			{
				return Akl.engine_get_show_case(this.engineModelManager);
			}
			set
			{
				Akl.engine_set_show_case(this.engineModelManager, value);
			}
		}

		unsafe public bool ShadowMaps
		{
			get
			{
				return useShadowMaps;
			}
			// The getter returns this cached copy rather than querying the render view, so only
			// changes made through this setter are reflected.
			set
			{
				this.useShadowMaps = value;
				Akl.akl_use_object_shadows(this.renderView, value);
				Akl.rcDrawGL(this.renderView);
			}
		}

		unsafe public float AnimationTime
		{
			get
			{
				return this.engineModelManager->anim_time;
			}
			set
			{
				this.engineModelManager->anim_time = value;
			}
		}

		unsafe public float AnimationTimeFadePercent
		{
			get
			{
				return this.engineModelManager->anim_pull_time;
			}
			set
			{
				this.engineModelManager->anim_pull_time = value;
			}
		}

		unsafe public float BladeModeBladeScale
		{
			get
			{
				return this.engineModelManager->blade_mode_scale;
			}
			set
			{
				this.engineModelManager->blade_mode_scale = value;
			}
		}

		unsafe public float BladeModeCaseScale
		{
			get
			{
				return this.engineModelManager->blade_mode_case_scale;
			}
			set
			{
				this.engineModelManager->blade_mode_case_scale = value;
			}
		}

		unsafe public float ShaftAnimationXYScale
		{
			get
			{
				return Akl.engine_get_forced_orbit_scale(this.engineModelManager);
			}
			set
			{
				Akl.engine_set_forced_orbit_scale(this.engineModelManager, value);
			}
		}

		unsafe public float ShaftAnimationTorsionScale
		{
			get
			{
				return Akl.engine_get_shaft_torsion_scale(this.engineModelManager);
			}
			set
			{
				Akl.engine_set_shaft_torsion_scale(this.engineModelManager, value);
			}
		}

		public int ViewQuality
		{
			get
			{
				return highQualityModels;
			}
			// Shadow maps are on only for values above 1, so 2 enables them while 0 or 1 disables
			// them; every set goes through ShadowMaps, which redraws.
			set
			{
				this.highQualityModels = value;
				this.ShadowMaps = (value > 1);
			}
		}

		unsafe public int AnimationType
		{
			get
			{
				return this.engineModelManager->anim_type;
			}
			// While the engine is in blade mode the new value is dropped and anim_type keeps its
			// old value.
			set
			{
				if (!Akl.engine_is_blade_mode(this.engineModelManager))
				{
					this.engineModelManager->anim_type = value;
				}
			}
		}

		unsafe public bool UseAnimation
		{
			get
			{
				return Akl.engine_get_time_animation_mode(this.engineModelManager);
			}
			set
			{
				Akl.engine_set_time_animation_mode(this.engineModelManager, value);
			}
		}

		/// <summary>
		/// Write-only; the value is passed to SetLightOn.
		/// </summary>
		public bool LightEnabled
		{
			set
			{
				this.SetLightOn(value);
			}
		}

		public bool AmbientLightEnabled
		{
			set
			{
				this.SetAmbientOn(value);
			}
		}

		public bool HeadlightEnabled
		{
			set
			{
				this.SetHeadlightOn(value);
			}
		}

		unsafe public float FloorPosition
		{
			get
			{
				return this.engineModelManager->floor_position;
			}
			set
			{
				this.engineModelManager->floor_position = value;
				Akl.engine_update_floor_position(this.engineModelManager);
			}
		}

		unsafe public float FloorOpacity
		{
			get
			{
				return this.engineModelManager->floor_opacity;
			}
		}

		unsafe public float FloorSize
		{
			get
			{
				return this.engineModelManager->floor_size;
			}
			set
			{
				this.engineModelManager->floor_size = value;
			}
		}

		unsafe public bool FloorClip
		{
			get
			{
				return this.engineModelManager->floor_clip;
			}
			set
			{
				this.engineModelManager->floor_clip = value;
			}
		}

		unsafe public bool ShowFloor
		{
			get
			{
				return this.engineModelManager->floor_shown;
			}
			// The setter goes through engine_show_floor, while the getter reads floor_shown
			// directly.
			set
			{
				Akl.engine_show_floor(this.engineModelManager, value);
			}
		}

		unsafe public float ProbeScale
		{
			get
			{
				return this.engineModelManager->probe_scale;
			}
			set
			{
				this.engineModelManager->probe_scale = value;
			}
		}

		/// <summary>
		/// The same speed is applied to both X and Y rotation; spin about Z is set separately by
		/// SetEngineSpinSpeed.
		/// </summary>
		public void SetViewRotationSpeed(float speed)
		{
			Akl.rcSetXRotationSpeed(speed);
			Akl.rcSetYRotationSpeed(speed);
		}

		public void SetEngineSpinSpeed(float speed)
		{
			Akl.rcSetZRotationSpeed(speed);
		}
		unsafe public bool ShowModel
		{
			get
			{
				return Akl.engine_get_show_model(this.engineModelManager);
			}
			set
			{
				Akl.engine_set_show_model(this.engineModelManager, value);
			}
		}

		unsafe public bool ShowScales2D
		{
			get
			{
				return this.engineModelManager->scales_2d_shown;
			}
			set
			{
				Akl.engine_show_2d_scales(this.engineModelManager, value);
			}
		}

		unsafe public bool Scales2DInFront
		{
			get
			{
				return this.engineModelManager->scales_2d_infront;
			}
			set
			{
				this.engineModelManager->scales_2d_infront = value;
				Akl.engine_move_2d_scales(this.engineModelManager);
			}
		}

		unsafe public float Scales2DOffset
		{
			get
			{
				return this.engineModelManager->scales_2d_position;
			}
			set
			{
				this.engineModelManager->scales_2d_position = value;
				Akl.engine_move_2d_scales(this.engineModelManager);
			}
		}

		public float Scales2DMainWidth
		{
			get
			{
				return Akl.rcGetMainDataWidth();
			}
			set
			{
				Akl.rcSetMainDataWidth(value);
			}
		}

		public float Scales2DTickWidth
		{
			get
			{
				return Akl.rcGetTickDataWidth();
			}
			set
			{
				Akl.rcSetTickDataWidth(value);
			}
		}

		public float Scales2DProbeWidth
		{
			get
			{
				return Akl.rcGetProbeDataWidth();
			}
			set
			{
				Akl.rcSetProbeDataWidth(value);
			}
		}

		public float Scales2DCaseWidth
		{
			get
			{
				return Akl.rcGetCaseDataWidth();
			}
			set
			{
				Akl.rcSetCaseDataWidth(value);
			}
		}

		public float Scales2DBladeWidth
		{
			get
			{
				return Akl.rcGetBladeDataWidth();
			}
			set
			{
				Akl.rcSetBladeDataWidth(value);
			}
		}

		unsafe public bool IsInBladeMode()
		{
			return Akl.engine_is_blade_mode(this.engineModelManager);
		}

		unsafe public bool IsInMultistageMode()
		{
			return Akl.engine_get_view_mode(this.engineModelManager) == ViewModeType.MultistageMode;
		}

		unsafe public void UpdateAnimation()
		{
			Akl.engine_update_animation(this.engineModelManager);
		}

		unsafe public float GetAnimationPos()
		{
			return Akl.engine_get_animation_pos(this.engineModelManager);
		}

		unsafe public void SetAnimationPos(float pos)
		{
			Akl.engine_set_animation_pos(this.engineModelManager, pos);
		}

		unsafe public void ClearSelection()
		{
			Akl.engine_reset_graph_positions(this.engineModelManager);
			Akl.engine_clear_selection_bar(this.engineModelManager);
		}

		unsafe public Orientation EngineOrientation
		{
			get
			{
				return (Orientation)this.engineModelManager->layout_orientation;
			}
			set
			{
				this.engineModelManager->layout_orientation = (int)value;
			}
		}

		public MoniturbineShaft Shaft
		{
			get
			{
				return this.shaft;
			}
		}
		unsafe public bool EnableImpeller
		{
			get
			{
				return this.engineModelManager->enable_impeller;
			}
			set
			{
				this.engineModelManager->enable_impeller = value;
			}
		}

		unsafe public float ImpellerLocation
		{
			get
			{
				return this.engineModelManager->impeller_location;
			}
			set
			{
				this.engineModelManager->impeller_location = value;
			}
		}

		unsafe public void SetUnitConversionRate(double rate)
		{
			Akl.engine_set_unit_conversion_rate(this.engineModelManager, rate);
		}

		/// <summary>
		/// Both arguments are passed unchanged to engine_set_unit_range1.
		/// </summary>
		unsafe public void SetUnitPrecision(uint min_digits, uint decimal_places)
		{
			Akl.engine_set_unit_range1(this.engineModelManager, min_digits, decimal_places);
		}

		unsafe public void UpdateLabels()
		{
			Akl.rcUpdateBaseLabelsOnValues(this.engineModelManager);
		}

		#endregion

		#region Property setters

		unsafe public ColorMode CurrentColorMode
		{
			get
			{
				if (this.engineModelManager->color_mode == 0)
				{
					return ColorMode.AlarmWarningMode;
				}
				else
				{
					return ColorMode.ColorScaleMode;
				}
			}
		}

		unsafe public float WarningLevel
		{
			get
			{
				return this.engineModelManager->warning_level;
			}
			set
			{
				this.engineModelManager->warning_level = value;
			}
		}

		unsafe public Color WarningColor
		{
			// The native array stores R, G, B, A at indices 0 to 3, while Color.FromArgb takes
			// alpha first, so index 3 is passed first; for example {255, 0, 0, 255} gives opaque
			// red. FromArgb throws ArgumentException if any component lies outside 0 to 255.
			get
			{
				return Color.FromArgb((int)(this.engineModelManager->warning_color[3]),
											  (int)(this.engineModelManager->warning_color[0]),
											  (int)(this.engineModelManager->warning_color[1]),
											  (int)(this.engineModelManager->warning_color[2]));
			}
			// Color components are bytes, so each stored value lies within 0 to 255.
			set
			{
				this.engineModelManager->warning_color[0] = value.R;
				this.engineModelManager->warning_color[1] = value.G;
				this.engineModelManager->warning_color[2] = value.B;
				this.engineModelManager->warning_color[3] = value.A;
			}
		}

		unsafe public float AlarmLevel
		{
			get
			{
				return this.engineModelManager->alarm_level;
			}
			set
			{
				this.engineModelManager->alarm_level = value;
			}
		}

		unsafe public Color AlarmColor
		{
			// Uses the same R, G, B, A layout as warning_color, with alpha read from index 3.
			get
			{
				return Color.FromArgb((int)(this.engineModelManager->alarm_color[3]),
											  (int)(this.engineModelManager->alarm_color[0]),
											  (int)(this.engineModelManager->alarm_color[1]),
											  (int)(this.engineModelManager->alarm_color[2]));
			}
			set
			{
				this.engineModelManager->alarm_color[0] = value.R;
				this.engineModelManager->alarm_color[1] = value.G;
				this.engineModelManager->alarm_color[2] = value.B;
				this.engineModelManager->alarm_color[3] = value.A;
			}
		}

		unsafe public int FlashInterval
		{
			get
			{
				return Akl.engine_get_alarm_flash_period(this.engineModelManager);
			}
			// One value sets both the native flash period and the timer interval in milliseconds,
			// and it also enables the timer; a WinForms Timer rejects an interval below 1 with
			// ArgumentOutOfRangeException.
			set
			{
				Akl.engine_set_alarm_flash_period(this.engineModelManager, value);
				this.flashTimer.Interval = value;
				this.flashTimer.Enabled = true;
			}
		}
		#endregion

		#region Render-related methods
		unsafe public void RedrawTurbine()
		{
			Akl.rcDrawGL(this.renderView);
		}

		unsafe public void UpdateClearance()
		{
			Akl.engine_update_clearance_measurement(this.engineModelManager);
			Akl.rcDrawGL(this.renderView);
		}

		unsafe public void BeginBatchUpdate()
		{
			Akl.engine_begin_batch_update(this.engineModelManager);
		}

		/// <summary>
		/// When the batch count is above zero, one level is ended, and once the count falls to zero
		/// or below the values are pushed with engine_update_mvalues(-1). For example, Begin,
		/// Begin, End, End triggers the push only on the second End. When the count is already
		/// zero, increment is called with 0 instead.
		/// </summary>
		unsafe public void EndBatchUpdate()
		{
			if (Akl.engine_get_batch_update_count(this.engineModelManager) > 0)
			{
				Akl.engine_end_batch_update(this.engineModelManager);
				if (Akl.engine_get_batch_update_count(this.engineModelManager) <= 0)
				{
					Akl.engine_update_mvalues(this.engineModelManager, -1);
				}
			}
			else
			{
				Akl.engine_increment_batch_update_count(this.engineModelManager, 0);
			}
		}

		/// <summary>
		/// Readouts are reset only outside blade mode; in blade mode the call does nothing.
		/// </summary>
		unsafe public void ResetReadouts()
		{
			if (!Akl.engine_is_blade_mode(this.engineModelManager))
			{
				Akl.rcResetAllMValues(this.engineModelManager);
			}
		}

		/// <summary>
		/// The id is passed as the index to engine_remove_bake_graph_at_index, and the view is then
		/// redrawn so the removal shows at once.
		/// </summary>
		unsafe public void RemoveLabel(long id)
		{
			Akl.engine_remove_bake_graph_at_index(this.engineModelManager, id);
			Akl.rcDrawGL(this.renderView);
		}

		#endregion

		#region events
		unsafe public event MoniturbineItemMouseEventHandler ItemMouseClick;
		unsafe public event MoniturbineItemMouseEventHandler ItemMouseDoubleClick;
		unsafe public event MoniturbineItemMouseEventHandler ItemMouseHover;
		unsafe public event EventHandler SelectionChanging;
		unsafe public event EventHandler SelectionChanged;
		unsafe public event EventHandler ShowShaftAnimationEvent;
		unsafe public event EventHandler ShowRotorAnimationEvent;
		#endregion

		#region overriden event handlers
		/// <summary>
		/// Ignored until the render view exists; if the width or height is zero, the native view
		/// keeps its previous size.
		/// </summary>
		unsafe protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (this.renderView != null)
			{
				if (this.Width != 0 && this.Height != 0)
				{
					Akl.rcSetViewSize(this.renderView, (uint)Width, (uint)Height);
					Akl.rcDrawGL(this.renderView);
				}
			}
		}

		/// <summary>
		/// rcDrawGL returns whether it drew. On false, the client area is filled white and a
		/// message is drawn at (100, 100).
		/// </summary>
		unsafe protected override void OnPaint(PaintEventArgs e)
		{
			// Normal WinForms/GDI+ paint method
			string s = null;
			Font font = null;
			Brush brush = null;

			base.OnPaint(e);

			if (this.renderView == null)
			{
				return;
			}

			bool draw = Akl.rcDrawGL(this.renderView);

			if (!draw)
			{
				Rectangle rc = this.ClientRectangle;
				e.Graphics.FillRectangle(System.Drawing.Brushes.White, rc);
				s = "Unable to render.\n" +
					  "Please check that your graphics hardware is supported.\n" +
					  "If you are connecting remotely, the remote connection might not be supported.";
				font = System.Drawing.SystemFonts.DefaultFont;
				brush = new System.Drawing.SolidBrush(Color.Black);
				e.Graphics.DrawString(s, font, brush, 100, 100);
				// The brush is created for this paint only, so it is disposed once the text is
				// drawn.
				brush.Dispose();
			}
		}


		/// <summary>
		/// With no base call nothing erases the background before OnPaint, so each GL frame is
		/// drawn over the previous contents.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Want to just leave it black, so don't call any base functions
		}


		protected void onTimerTick(object sender, EventArgs e)
		{
			this.mouseRest(false);
		}

		/// <summary>
		/// Each tick advances the native flash state, then redraws so the change shows.
		/// </summary>
		unsafe protected void onFlashTimerTick(object sender, EventArgs e)
		{
			Akl.engine_flash_update(this.engineModelManager);
			RedrawTurbine();
		}
#endregion

		/// <summary>
		/// When disposing, native resources are freed first, and base.Dispose runs in finally so it
		/// still runs if freeing throws. The finalizer path only calls base.Dispose(false).
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.freeNativeResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}

	#region MoniturbineItemMouseEventArgs and MoniturbineLabelMouseEventArgs

	public partial class MoniturbineItemMouseEventArgs : MouseEventArgs
	{
		private MoniturbineItem m_item;

		private HitGuiType m_hit_gui;

		/// <summary>
		/// HitGuiNone is value 0, so HitGui reports it while m_hit_gui has not been assigned.
		/// </summary>
		public enum HitGuiType
		{
			HitGuiNone,
			HitGui3DObject,
			HitGuiLocatorIcon,
			HitGuiBladeLegend,
			HitGuiCaseLegend
		}

		public MoniturbineItem Item
		{
			get
			{
				return m_item;
			}
		}

		public HitGuiType HitGui
		{
			get
			{
				return m_hit_gui;
			}
		}
	}

	#endregion
}
