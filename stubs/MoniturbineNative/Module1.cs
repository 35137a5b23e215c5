// Stand-in for the native half of ch.AlraBex.Xms.Client.Moniturbine: this assembly's own Module1
// accessors into the engine model's tables (EngineModelManager.cs) and its record copies.
// Compiled into the control's assembly.
using std;

internal static unsafe class Module1
{
    //
    // Table accessors
    //
    public static float* OffsetAt(NativeOffsetPair* block, int index) => block->v + index;

    public static int* CountAt(NativeCountTable* table, uint index) => (int*)table->v.At(index, sizeof(int));

    public static float* ValueAt(NativeLocationTable* table, uint index) => (float*)table->v.At(index, sizeof(float));

    public static long* IdAt(NativeBearingIdTable* table, uint index) => (long*)table->v.At(index, sizeof(long));

    public static NativeBearingIdTable* IdRowAt(NativeIdTable* table, uint index) => (NativeBearingIdTable*)table->v.At(index, sizeof(NativeBearingIdTable));

    public static NativeLocationTable* AngleRowAt(NativeAngleTable* table, uint index) => (NativeLocationTable*)table->v.At(index, sizeof(NativeLocationTable));

    public static EngineStage* StageAt(NativeStageTable* table, uint index) => (EngineStage*)table->v.At(index, sizeof(EngineStage));

    /// <summary>
    /// The number of sections of a stage's case: the case ring is built from one section per
    /// probe that measures it.
    /// </summary>
    public static uint CaseSectionCount(EngineStage* stage) => (uint)stage->probes.count;

    public static EngineStage* GetStage(EngineModelManager* model, uint stageIndex) => StageAt(&model->stages, stageIndex);

    public static EngineBlade* BladeAt(EngineStage* stage, uint bladeIndex) => (EngineBlade*)stage->blades.At(bladeIndex, sizeof(EngineBlade));

    public static float GetBladeClearance(EngineBlade* blade) => blade->clearance;

    public static void SetBladeClearance(EngineModelManager* model, int stageIndex, int bladeIndex, float clearance)
    {
        BladeAt(GetStage(model, (uint)stageIndex), (uint)bladeIndex)->measured_clearance = clearance;
        if (model->batch_update_count <= 0)
        {
            Akl.engine_update_mvalues(model, stageIndex);
        }
    }

    public static bool GetCaseVisible(EngineStage* stage) => stage->case_visible;

    public static void SetCaseVisible(EngineStage* stage, bool visible) => stage->case_visible = visible;

    //
    // Resizing
    //

    /// <summary>Sizes the bearing tables to the bearing count at 956, keeping their values.</summary>
    public static void ResizeBearingTables(EngineModelManager* model)
    {
        int count = model->bearing_count;
        model->bearing_locations.v.Resize(count, sizeof(float));
        model->bearing_ids.v.Resize(count, sizeof(long));
        model->accelerometer_counts.v.Resize(count, sizeof(int));
        model->accelerometer_angles.v.ResizeRows(count);
        model->accelerometer_ids.v.ResizeRows(count);
    }

    /// <summary>Rebuilds the bearing tables at the bearing count, every value reset.</summary>
    public static void ResetBearingTables(EngineModelManager* model)
    {
        int count = model->bearing_count;
        model->bearing_count = 0;
        ResizeBearingTables(model);
        model->bearing_count = count;
        ResizeBearingTables(model);
    }

    /// <summary>Sets a stage's blade count and sizes its blade ids and records to it.</summary>
    public static void SetBladeCount(EngineModelManager* model, int stageIndex, int count)
    {
        IdRowAt(&model->blade_ids, (uint)stageIndex)->v.Resize(count, sizeof(long));
        GetStage(model, (uint)stageIndex)->blades.Resize(count, sizeof(EngineBlade));
        *CountAt(&model->blade_counts, (uint)stageIndex) = count;
    }

    /// <summary>Sets a bearing's accelerometer count and sizes its angles and ids to it.</summary>
    public static void SetAccelerometerCount(EngineModelManager* model, int bearingIndex, int count)
    {
        AngleRowAt(&model->accelerometer_angles, (uint)bearingIndex)->v.Resize(count, sizeof(float));
        IdRowAt(&model->accelerometer_ids, (uint)bearingIndex)->v.Resize(count, sizeof(long));
        *CountAt(&model->accelerometer_counts, (uint)bearingIndex) = count;
    }

    //
    // Record copies
    //
    public static void Assign(NativeRecordAlpha* destination, NativeRecordAlpha* source) => *destination = *source;
    public static void Assign(NativeRecordBravo* destination, NativeRecordBravo* source) => *destination = *source;
    public static void Assign(NativeRecordCharlie* destination, NativeRecordCharlie* source) => *destination = *source;
    public static void Assign(NativeRecordDelta* destination, NativeRecordDelta* source) => *destination = *source;
    public static void Assign(NativeRecordEcho* destination, NativeRecordEcho* source) => *destination = *source;
    public static void Assign(NativeRecordFoxtrot* destination, NativeRecordFoxtrot* source) => *destination = *source;
    public static void Assign(NativeRecordGolf* destination, NativeRecordGolf* source) => *destination = *source;
    public static void Assign(NativeRecordHotel* destination, NativeRecordHotel* source) => *destination = *source;
    public static void Assign(NativeRecordIndia* destination, NativeRecordIndia* source) => *destination = *source;
    public static void Assign(NativeRecordJuliet* destination, NativeRecordJuliet* source) => *destination = *source;
    public static void Assign(NativeRecordKilo* destination, NativeRecordKilo* source) => *destination = *source;
    public static void Assign(NativeRecordLima* destination, NativeRecordLima* source) => *destination = *source;
    public static void Assign(NativeRecordMike* destination, NativeRecordMike* source) => *destination = *source;
    public static void Assign(NativeRecordNovember* destination, NativeRecordNovember* source) => *destination = *source;
    public static void Assign(NativeRecordOscar* destination, NativeRecordOscar* source) => *destination = *source;
    public static void Assign(NativeRecordPapa* destination, NativeRecordPapa* source) => *destination = *source;
    public static void Assign(NativeRecordQuebec* destination, NativeRecordQuebec* source) => *destination = *source;
    public static void Assign(NativeRecordRomeo* destination, NativeRecordRomeo* source) => *destination = *source;
    public static void Assign(NativeRecordSierra* destination, NativeRecordSierra* source) => *destination = *source;
    public static void Destroy(NativeRecordSierra* record) => *record = default(NativeRecordSierra);
    public static void Assign(NativeRecordTango* destination, NativeRecordTango* source) => *destination = *source;
    public static void Assign(NativeRecordUniform* destination, NativeRecordUniform* source) => *destination = *source;
}
