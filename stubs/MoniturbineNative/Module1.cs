// Stand-in for the native half of ch.AlraBex.Xms.Client.Moniturbine: this assembly's own Module1
// accessors into the engine model's tables (EngineModelManager.cs) and its record copies.
// Compiled into the control's assembly.
using std;

internal static unsafe class Module1
{
    //
    // Table accessors
    //
    public static float* egb(rw* block, int index) => block->v + index;

    public static int* bls(NativeCountTable* table, uint index) => (int*)table->v.At(index, sizeof(int));

    public static float* bid(NativeLocationTable* table, uint index) => (float*)table->v.At(index, sizeof(float));

    public static long* bki(NativeBearingIdTable* table, uint index) => (long*)table->v.At(index, sizeof(long));

    public static NativeBearingIdTable* bkm(NativeIdTable* table, uint index) => (NativeBearingIdTable*)table->v.At(index, sizeof(NativeBearingIdTable));

    public static NativeLocationTable* bjs(NativeAngleTable* table, uint index) => (NativeLocationTable*)table->v.At(index, sizeof(NativeLocationTable));

    public static EngineStage* bkt(NativeStageTable* table, uint index) => (EngineStage*)table->v.At(index, sizeof(EngineStage));

    /// <summary>
    /// The number of sections of a stage's case: the case ring is built from one section per
    /// probe that measures it.
    /// </summary>
    public static uint bpd(EngineStage* stage) => (uint)stage->probes.count;

    public static EngineStage* bfm(EngineModelManager* model, uint stageIndex) => bkt(&model->stages, stageIndex);

    public static EngineBlade* drc(EngineStage* stage, uint bladeIndex) => (EngineBlade*)stage->blades.At(bladeIndex, sizeof(EngineBlade));

    public static float azw(EngineBlade* blade) => blade->clearance;

    public static void bcz(EngineModelManager* model, int stageIndex, int bladeIndex, float clearance)
    {
        drc(bfm(model, (uint)stageIndex), (uint)bladeIndex)->measured_clearance = clearance;
        if (model->batch_update_count <= 0)
        {
            Akl.engine_update_mvalues(model, stageIndex);
        }
    }

    public static bool drd(EngineStage* stage) => stage->case_visible;

    public static void dqj(EngineStage* stage, bool visible) => stage->case_visible = visible;

    //
    // Resizing
    //

    /// <summary>Sizes the bearing tables to the bearing count at 956, keeping their values.</summary>
    public static void bbm(EngineModelManager* model)
    {
        int count = model->bearing_count;
        model->bearing_locations.v.Resize(count, sizeof(float));
        model->bearing_ids.v.Resize(count, sizeof(long));
        model->accelerometer_counts.v.Resize(count, sizeof(int));
        model->accelerometer_angles.v.ResizeRows(count);
        model->accelerometer_ids.v.ResizeRows(count);
    }

    /// <summary>Rebuilds the bearing tables at the bearing count, every value reset.</summary>
    public static void bbn(EngineModelManager* model)
    {
        int count = model->bearing_count;
        model->bearing_count = 0;
        bbm(model);
        model->bearing_count = count;
        bbm(model);
    }

    /// <summary>Sets a stage's blade count and sizes its blade ids and records to it.</summary>
    public static void bbp(EngineModelManager* model, int stageIndex, int count)
    {
        bkm(&model->blade_ids, (uint)stageIndex)->v.Resize(count, sizeof(long));
        bfm(model, (uint)stageIndex)->blades.Resize(count, sizeof(EngineBlade));
        *bls(&model->blade_counts, (uint)stageIndex) = count;
    }

    /// <summary>Sets a bearing's accelerometer count and sizes its angles and ids to it.</summary>
    public static void bbq(EngineModelManager* model, int bearingIndex, int count)
    {
        bjs(&model->accelerometer_angles, (uint)bearingIndex)->v.Resize(count, sizeof(float));
        bkm(&model->accelerometer_ids, (uint)bearingIndex)->v.Resize(count, sizeof(long));
        *bls(&model->accelerometer_counts, (uint)bearingIndex) = count;
    }

    //
    // Record copies
    //
    public static void bps(NativeRecordAlpha* destination, NativeRecordAlpha* source) => *destination = *source;
    public static void bqm(NativeRecordBravo* destination, NativeRecordBravo* source) => *destination = *source;
    public static void bqv(NativeRecordCharlie* destination, NativeRecordCharlie* source) => *destination = *source;
    public static void brl(NativeRecordDelta* destination, NativeRecordDelta* source) => *destination = *source;
    public static void brr(NativeRecordEcho* destination, NativeRecordEcho* source) => *destination = *source;
    public static void bsf(NativeRecordFoxtrot* destination, NativeRecordFoxtrot* source) => *destination = *source;
    public static void bsx(NativeRecordGolf* destination, NativeRecordGolf* source) => *destination = *source;
    public static void btf(NativeRecordHotel* destination, NativeRecordHotel* source) => *destination = *source;
    public static void btk(NativeRecordIndia* destination, NativeRecordIndia* source) => *destination = *source;
    public static void bts(NativeRecordJuliet* destination, NativeRecordJuliet* source) => *destination = *source;
    public static void bty(NativeRecordKilo* destination, NativeRecordKilo* source) => *destination = *source;
    public static void bui(NativeRecordLima* destination, NativeRecordLima* source) => *destination = *source;
    public static void buo(NativeRecordMike* destination, NativeRecordMike* source) => *destination = *source;
    public static void buw(NativeRecordNovember* destination, NativeRecordNovember* source) => *destination = *source;
    public static void bvi(NativeRecordOscar* destination, NativeRecordOscar* source) => *destination = *source;
    public static void bsd(NativeRecordPapa* destination, NativeRecordPapa* source) => *destination = *source;
    public static void bsm(NativeRecordQuebec* destination, NativeRecordQuebec* source) => *destination = *source;
    public static void cet(NativeRecordRomeo* destination, NativeRecordRomeo* source) => *destination = *source;
    public static void dog(NativeRecordSierra* destination, NativeRecordSierra* source) => *destination = *source;
    public static void doh(NativeRecordSierra* record) => *record = default(NativeRecordSierra);
    public static void dtr(NativeRecordTango* destination, NativeRecordTango* source) => *destination = *source;
    public static void dud(NativeRecordUniform* destination, NativeRecordUniform* source) => *destination = *source;
}
