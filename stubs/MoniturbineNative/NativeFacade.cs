// Stand-in for the native half of ch.AlraBex.Xms.Client.Moniturbine: NativeFacade, the engine
// model's stage and probe arrays as the wrappers call them. The values live in the stage table at
// offset 336 of EngineModelManager (EngineModelManager.cs). Compiled into the control's assembly.

internal static unsafe class NativeFacade
{
    private static EngineStage* Stage(EngineModelManager* model, int stageIndex) => Module1.GetStage(model, (uint)stageIndex);

    private static EngineProbe* Probe(EngineModelManager* model, int stageIndex, int probeIndex) => (EngineProbe*)Stage(model, stageIndex)->probes.At((uint)probeIndex, sizeof(EngineProbe));

    //
    // Stages
    //
    public static int stageArray_get_size(EngineModelManager* model) => model->stages.v.count;

    /// <summary>Sets the stage count; the stages it drops are freed.</summary>
    public static void stageArray_resize(EngineModelManager* model, int size)
    {
        for (int i = size; i < model->stages.v.count; i++)
        {
            Stage(model, i)->probes.Free();
            Stage(model, i)->blades.Free();
        }
        model->stages.v.Resize(size, sizeof(EngineStage));
    }

    /// <summary>Sizes the per-stage blade tables to the stage count.</summary>
    public static void stageArray_resize_array(EngineModelManager* model)
    {
        int count = model->stages.v.count;
        model->blade_ids.v.ResizeRows(count);
        model->blade_counts.v.Resize(count, sizeof(int));
        model->blade_length.v.Resize(count, sizeof(float));
        model->blade_thickness.v.Resize(count, sizeof(float));
        model->blade_width.v.Resize(count, sizeof(float));
        model->blade_draft_angle.v.Resize(count, sizeof(float));
    }

    public static ref long stageArray_get_id(EngineModelManager* model, int stageIndex) => ref Stage(model, stageIndex)->id;

    public static ref int stageTypeArray_get_item(EngineModelManager* model, int stageIndex) => ref Stage(model, stageIndex)->type;

    public static ref float stageLocationArray_get_item(EngineModelManager* model, int stageIndex) => ref Stage(model, stageIndex)->location;

    public static ref float hubDiameterArray_get_item(EngineModelManager* model, int stageIndex) => ref Stage(model, stageIndex)->hub_diameter;

    public static ref float hubThicknessArray_get_item(EngineModelManager* model, int stageIndex) => ref Stage(model, stageIndex)->hub_thickness;

    public static float clearanceArray_get_item(EngineModelManager* model, int stageIndex) => Stage(model, stageIndex)->clearance;

    /// <summary>Keeps the measured clearance; it is shown at once unless a batch update is open.</summary>
    public static void stageArray_set_clearance(EngineModelManager* model, int stageIndex, float clearance)
    {
        Stage(model, stageIndex)->measured_clearance = clearance;
        if (model->batch_update_count <= 0)
        {
            Akl.engine_update_mvalues(model, stageIndex);
        }
    }

    //
    // Probes
    //
    public static int probeArray_get_size(EngineModelManager* model, int stageIndex) => Stage(model, stageIndex)->probes.count;

    public static void probeArray_resize(EngineModelManager* model, int stageIndex, int size) => Stage(model, stageIndex)->probes.Resize(size, sizeof(EngineProbe));

    public static ref long probeArray_get_id(EngineModelManager* model, int stageIndex, int probeIndex) => ref Probe(model, stageIndex, probeIndex)->id;

    public static ref float angleArray_get_item(EngineModelManager* model, int stageIndex, int probeIndex) => ref Probe(model, stageIndex, probeIndex)->angle;

    public static ref float axialLocationArray_get_item(EngineModelManager* model, int stageIndex, int probeIndex) => ref Probe(model, stageIndex, probeIndex)->axial_location;

    public static ref int isUpToDateEnableArray_get_item(EngineModelManager* model, int stageIndex, int probeIndex) => ref Probe(model, stageIndex, probeIndex)->enable;

    public static float clearanceArray_get_item_probe(EngineModelManager* model, int stageIndex, int probeIndex) => Probe(model, stageIndex, probeIndex)->clearance;

    /// <summary>Keeps the measured clearance; it is shown at once unless a batch update is open.</summary>
    public static void probeArray_set_clearance(EngineModelManager* model, int stageIndex, int probeIndex, float clearance)
    {
        Probe(model, stageIndex, probeIndex)->measured_clearance = clearance;
        if (model->batch_update_count <= 0)
        {
            Akl.engine_update_mvalues(model, stageIndex);
        }
    }
}
