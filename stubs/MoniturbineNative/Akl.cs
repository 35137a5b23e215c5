// Stand-in for the native half of ch.AlraBex.Xms.Client.Moniturbine: the 3D renderer Akl (its
// render view, document and label move tool) and the engine calls on the engine model
// (EngineModelManager.cs). Compiled into the control's assembly. The renderer is plain: it draws
// nothing, so rcDrawGL reports that nothing was drawn, and it keeps only the settings it is given.
// The engine calls keep for real what they are given in the engine model.
using System;
using System.Runtime.InteropServices;
using ch.AlraBex.Xms.Client.Moniturbine;

internal struct akl_document
{
}

internal unsafe struct akl_render_view
{
    public IntPtr window;
    public akl_document* document;
    public uint width;
    public uint height;
    public bool object_shadows;
    public bool light_on;
    public bool ambient_on;
    public bool headlight_on;
    public int mouse_mode;
    public akl_label_move_tool* tool;
    public float zoom;
}

internal unsafe struct akl_label_move_tool
{
    public akl_render_view* view;
}

internal static unsafe class Akl
{
    private static float s_mainDataWidth;
    private static float s_tickDataWidth;
    private static float s_probeDataWidth;
    private static float s_caseDataWidth;
    private static float s_bladeDataWidth;
    private static float s_xRotationSpeed;
    private static float s_yRotationSpeed;
    private static float s_zRotationSpeed;

    private static T* Allocate<T>() where T : unmanaged
    {
        T* result = (T*)Marshal.AllocHGlobal(sizeof(T));
        *result = default(T);
        return result;
    }

    //
    // Renderer
    //
    public static akl_document* akl_create_document() => Allocate<akl_document>();

    public static void akl_free_document(akl_document* document) => Marshal.FreeHGlobal((IntPtr)document);

    public static akl_render_view* rcCreateView(IntPtr window, akl_document* document)
    {
        akl_render_view* view = Allocate<akl_render_view>();
        view->window = window;
        view->document = document;
        return view;
    }

    public static void rcFreeView(akl_render_view* view) => Marshal.FreeHGlobal((IntPtr)view);

    public static akl_label_move_tool* akl_create_label_move_tool(akl_render_view* view)
    {
        akl_label_move_tool* tool = Allocate<akl_label_move_tool>();
        tool->view = view;
        return tool;
    }

    public static void akl_free_label_move_tool(akl_label_move_tool* tool) => Marshal.FreeHGlobal((IntPtr)tool);

    public static bool rcDrawGL(akl_render_view* view) => false;

    /// <summary>The mouse mode the view's own tool follows, and the tool that takes the mouse instead (or null).</summary>
    public static void rcSetMouseMode(akl_render_view* view, int mode) => view->mouse_mode = mode;
    public static void akl_set_tool(akl_render_view* view, akl_label_move_tool* tool) => view->tool = tool;

    /// <summary>Mouse drags go to the view's tool, which moves the camera or a label: nothing to move here.</summary>
    public static void rcMouseDown(akl_render_view* view, int x, int y) { }
    public static void rcMouseMove(akl_render_view* view, int x, int y) { }
    public static void rcMouseUp(akl_render_view* view, int x, int y) { }

    public static void rcZoom(akl_render_view* view, float amount) => view->zoom += amount;

    /// <summary>
    /// What is under a point of the view, as a MoniturbineItemMouseEventArgs.HitGuiType; for a 3D
    /// object also its type, stage and index. Nothing is drawn, so nothing is ever hit.
    /// </summary>
    public static int rcPick(akl_render_view* view, int x, int y, MoniturbineControl.EntityType* type, int* stageIndex, int* index) => 0;

    public static void rcSetLightOn(akl_render_view* view, bool on) => view->light_on = on;
    public static void rcSetAmbientOn(akl_render_view* view, bool on) => view->ambient_on = on;
    public static void rcSetHeadlightOn(akl_render_view* view, bool on) => view->headlight_on = on;

    public static void rcSetViewSize(akl_render_view* view, uint width, uint height)
    {
        view->width = width;
        view->height = height;
    }

    public static void akl_use_object_shadows(akl_render_view* view, bool use) => view->object_shadows = use;

    public static float rcGetMainDataWidth() => s_mainDataWidth;
    public static void rcSetMainDataWidth(float width) => s_mainDataWidth = width;
    public static float rcGetTickDataWidth() => s_tickDataWidth;
    public static void rcSetTickDataWidth(float width) => s_tickDataWidth = width;
    public static float rcGetProbeDataWidth() => s_probeDataWidth;
    public static void rcSetProbeDataWidth(float width) => s_probeDataWidth = width;
    public static float rcGetCaseDataWidth() => s_caseDataWidth;
    public static void rcSetCaseDataWidth(float width) => s_caseDataWidth = width;
    public static float rcGetBladeDataWidth() => s_bladeDataWidth;
    public static void rcSetBladeDataWidth(float width) => s_bladeDataWidth = width;
    public static void rcSetXRotationSpeed(float speed) => s_xRotationSpeed = speed;
    public static void rcSetYRotationSpeed(float speed) => s_yRotationSpeed = speed;
    public static void rcSetZRotationSpeed(float speed) => s_zRotationSpeed = speed;

    /// <summary>The readouts and labels are drawn objects: the plain renderer has none.</summary>
    public static void rcResetAllMValues(EngineModelManager* model) { }
    public static void rcUpdateBaseLabelsOnValues(EngineModelManager* model) { }
    public static void engine_remove_bake_graph_at_index(EngineModelManager* model, long index) { }
    public static void engine_reset_graph_positions(EngineModelManager* model) { }

    /// <summary>Geometry the renderer would rebuild from the model's values: none here.</summary>
    public static void engine_update_line_sizes(EngineModelManager* model) { }
    public static void engine_update_floor_position(EngineModelManager* model) { }
    public static void engine_move_2d_scales(EngineModelManager* model) { }
    public static void engine_update_animation(EngineModelManager* model) { }
    public static void engine_update_clearance_measurement(EngineModelManager* model) { }

    //
    // Engine model
    //
    public static EngineModelManager* engine_create(akl_document* document) => Allocate<EngineModelManager>();

    public static void engine_destroy(EngineModelManager* model)
    {
        NativeFacade.stageArray_resize(model, 0);
        NativeFacade.stageArray_resize_array(model);
        model->bearing_count = 0;
        Module1.ResizeBearingTables(model);
        Marshal.FreeHGlobal((IntPtr)model);
    }

    public static void engine_set_smoothing(EngineModelManager* model, bool smoothing) => model->smoothing = smoothing;
    public static bool engine_get_show_case(EngineModelManager* model) => model->show_case;
    public static void engine_set_show_case(EngineModelManager* model, bool show) => model->show_case = show;
    public static bool engine_get_show_model(EngineModelManager* model) => model->show_model;
    public static void engine_set_show_model(EngineModelManager* model, bool show) => model->show_model = show;
    public static void engine_show_floor(EngineModelManager* model, bool show) => model->floor_shown = show;
    public static void engine_show_2d_scales(EngineModelManager* model, bool show) => model->scales_2d_shown = show;
    public static float engine_get_forced_orbit_scale(EngineModelManager* model) => model->forced_orbit_scale;
    public static void engine_set_forced_orbit_scale(EngineModelManager* model, float scale) => model->forced_orbit_scale = scale;
    public static float engine_get_shaft_torsion_scale(EngineModelManager* model) => model->shaft_torsion_scale;
    public static void engine_set_shaft_torsion_scale(EngineModelManager* model, float scale) => model->shaft_torsion_scale = scale;
    public static bool engine_get_time_animation_mode(EngineModelManager* model) => model->time_animation_mode;
    public static void engine_set_time_animation_mode(EngineModelManager* model, bool mode) => model->time_animation_mode = mode;
    public static float engine_get_animation_pos(EngineModelManager* model) => model->animation_pos;
    public static void engine_set_animation_pos(EngineModelManager* model, float pos) => model->animation_pos = pos;
    public static bool engine_is_blade_mode(EngineModelManager* model) => model->blade_mode;
    public static ViewModeType engine_get_view_mode(EngineModelManager* model) => model->view_mode;
    public static void engine_set_unit_conversion_rate(EngineModelManager* model, double rate) => model->unit_conversion_rate = rate;

    public static void engine_set_unit_range1(EngineModelManager* model, uint min_digits, uint decimal_places)
    {
        model->unit_min_digits = min_digits;
        model->unit_decimal_places = decimal_places;
    }

    public static int engine_get_alarm_flash_period(EngineModelManager* model) => model->alarm_flash_period;
    public static void engine_set_alarm_flash_period(EngineModelManager* model, int period) => model->alarm_flash_period = period;
    public static void engine_flash_update(EngineModelManager* model) => model->flash_on = !model->flash_on;

    public static void engine_begin_batch_update(EngineModelManager* model) => model->batch_update_count++;
    public static void engine_end_batch_update(EngineModelManager* model) => model->batch_update_count--;
    public static int engine_get_batch_update_count(EngineModelManager* model) => model->batch_update_count;
    public static void engine_increment_batch_update_count(EngineModelManager* model, int increment) => model->batch_update_count += increment;

    /// <summary>
    /// Shows the measured clearances of one stage, its probes and blades, or of every stage when
    /// stageIndex is -1.
    /// </summary>
    public static void engine_update_mvalues(EngineModelManager* model, int stageIndex)
    {
        for (int i = 0; i < model->stages.v.count; i++)
        {
            if (stageIndex == -1 || stageIndex == i)
            {
                EngineStage* stage = Module1.GetStage(model, (uint)i);
                stage->clearance = stage->measured_clearance;
                for (int p = 0; p < stage->probes.count; p++)
                {
                    ((EngineProbe*)stage->probes.data)[p].clearance = ((EngineProbe*)stage->probes.data)[p].measured_clearance;
                }
                for (int b = 0; b < stage->blades.count; b++)
                {
                    ((EngineBlade*)stage->blades.data)[b].clearance = ((EngineBlade*)stage->blades.data)[b].measured_clearance;
                }
            }
        }
    }

    //
    // Selection of stages, blades and probes (MoniturbineControl.EntityType)
    //
    private static bool* Selected(EngineModelManager* model, MoniturbineControl.EntityType type, int stageIndex, int index)
    {
        EngineStage* stage = Module1.GetStage(model, (uint)stageIndex);
        switch (type)
        {
            case MoniturbineControl.EntityType.StageType:
                return &stage->selected;
            case MoniturbineControl.EntityType.BladeType:
                return &Module1.BladeAt(stage, (uint)index)->selected;
            default:
                return &((EngineProbe*)stage->probes.At((uint)index, sizeof(EngineProbe)))->selected;
        }
    }

    public static bool engine_get_selected(EngineModelManager* model, MoniturbineControl.EntityType type, int stageIndex, int index) => *Selected(model, type, stageIndex, index);

    public static void engine_set_selected(EngineModelManager* model, MoniturbineControl.EntityType type, int stageIndex, int index, bool selected) => *Selected(model, type, stageIndex, index) = selected;

    public static void engine_clear_selection_bar(EngineModelManager* model)
    {
        for (int i = 0; i < model->stages.v.count; i++)
        {
            EngineStage* stage = Module1.GetStage(model, (uint)i);
            stage->selected = false;
            for (int p = 0; p < stage->probes.count; p++)
            {
                ((EngineProbe*)stage->probes.data)[p].selected = false;
            }
            for (int b = 0; b < stage->blades.count; b++)
            {
                ((EngineBlade*)stage->blades.data)[b].selected = false;
            }
        }
    }
}
