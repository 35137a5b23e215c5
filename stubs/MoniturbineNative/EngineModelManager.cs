// Stand-in for the native half of ch.AlraBex.Xms.Client.Moniturbine (a mixed-mode assembly): the
// engine model EngineModelManager and the tables it holds. It is compiled into the control's
// assembly. The model keeps for real what the wrappers write, at the raw offsets they use (shaft id
// 260, diameter/length 664/668, offsets 672, stage table 336, blade ids 236, blade counts 728,
// blade geometry 752/776/800/824, bearing count 956, locations 960, ids 1008, accelerometer counts
// 1032, angles 1056, ids 1104); the other fields sit where the offsets leave room.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The engine model. Created zeroed in unmanaged memory by Akl.engine_create and freed by
/// Akl.engine_destroy.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 1128)]
public unsafe struct EngineModelManager
{
    [FieldOffset(0)] internal bool smoothing;
    [FieldOffset(1)] internal bool floor_clip;
    [FieldOffset(2)] internal bool floor_shown;
    [FieldOffset(3)] internal bool scales_2d_shown;
    [FieldOffset(4)] internal bool scales_2d_infront;
    [FieldOffset(5)] internal bool enable_impeller;
    [FieldOffset(6)] internal bool show_case;
    [FieldOffset(7)] internal bool show_model;
    [FieldOffset(8)] internal bool time_animation_mode;
    [FieldOffset(9)] internal bool blade_mode;
    [FieldOffset(10)] internal bool flash_on;
    [FieldOffset(12)] internal float case_line_width;
    [FieldOffset(16)] internal float width_ratio;
    [FieldOffset(20)] internal float anim_time;
    [FieldOffset(24)] internal float anim_pull_time;
    [FieldOffset(28)] internal int anim_type;
    [FieldOffset(32)] internal float blade_mode_scale;
    [FieldOffset(36)] internal float blade_mode_case_scale;
    [FieldOffset(40)] internal float floor_position;
    [FieldOffset(44)] internal float floor_opacity;
    [FieldOffset(48)] internal float floor_size;
    [FieldOffset(52)] internal float probe_scale;
    [FieldOffset(56)] internal float scales_2d_position;
    [FieldOffset(60)] internal int layout_orientation;
    [FieldOffset(64)] internal float impeller_location;
    [FieldOffset(68)] internal int color_mode;
    [FieldOffset(72)] internal float warning_level;
    [FieldOffset(76)] internal fixed float warning_color[4];
    [FieldOffset(92)] internal float alarm_level;
    [FieldOffset(96)] internal fixed float alarm_color[4];
    [FieldOffset(112)] internal float forced_orbit_scale;
    [FieldOffset(116)] internal float shaft_torsion_scale;
    [FieldOffset(120)] internal float animation_pos;
    [FieldOffset(124)] internal int alarm_flash_period;
    [FieldOffset(128)] internal int batch_update_count;
    [FieldOffset(132)] internal ch.AlraBex.Xms.Client.Moniturbine.ViewModeType view_mode;
    [FieldOffset(136)] internal double unit_conversion_rate;
    [FieldOffset(144)] internal uint unit_min_digits;
    [FieldOffset(148)] internal uint unit_decimal_places;

    [FieldOffset(236)] internal NativeIdTable blade_ids;
    [FieldOffset(260)] internal int shaft_id;
    [FieldOffset(336)] internal NativeStageTable stages;
    [FieldOffset(664)] internal float shaft_diameter;
    [FieldOffset(668)] internal float shaft_length;
    [FieldOffset(672)] internal NativeOffsetPair shaft_offsets;
    [FieldOffset(728)] internal NativeCountTable blade_counts;
    [FieldOffset(752)] internal NativeLocationTable blade_length;
    [FieldOffset(776)] internal NativeLocationTable blade_thickness;
    [FieldOffset(800)] internal NativeLocationTable blade_width;
    [FieldOffset(824)] internal NativeLocationTable blade_draft_angle;
    [FieldOffset(956)] internal int bearing_count;
    [FieldOffset(960)] internal NativeLocationTable bearing_locations;
    [FieldOffset(1008)] internal NativeBearingIdTable bearing_ids;
    [FieldOffset(1032)] internal NativeCountTable accelerometer_counts;
    [FieldOffset(1056)] internal NativeAngleTable accelerometer_angles;
    [FieldOffset(1104)] internal NativeIdTable accelerometer_ids;
}

/// <summary>
/// A growable array in unmanaged memory, the stand-in's vector (16 of the 24 bytes the native
/// ones take). New elements are zeroed, a count of zero frees it; an index past the count throws.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct NativeVector
{
    public byte* data;
    public int count;

    public byte* At(uint index, int size)
    {
        if (index >= (uint)this.count)
        {
            throw new IndexOutOfRangeException();
        }
        return this.data + index * size;
    }

    public void Resize(int newCount, int size)
    {
        if (newCount < 0)
        {
            throw new ArgumentOutOfRangeException("newCount");
        }
        byte* newData = newCount == 0 ? null : (byte*)Marshal.AllocHGlobal(newCount * size);
        int kept = Math.Min(this.count, newCount) * size;
        Buffer.MemoryCopy(this.data, newData, kept, kept);
        for (int i = kept; i < newCount * size; i++)
        {
            newData[i] = 0;
        }
        this.Free();
        this.data = newData;
        this.count = newCount;
    }

    /// <summary>
    /// Resizes a vector whose elements are vectors, freeing the rows it drops.
    /// </summary>
    public void ResizeRows(int newCount)
    {
        for (int i = newCount; i < this.count; i++)
        {
            ((NativeVector*)this.data)[i].Free();
        }
        this.Resize(newCount, sizeof(NativeVector));
    }

    public void Free()
    {
        if (this.data != null)
        {
            Marshal.FreeHGlobal((IntPtr)this.data);
        }
        this.data = null;
        this.count = 0;
    }
}

/// <summary>One Int32 per stage (blade counts) or per bearing (accelerometer counts).</summary>
internal struct NativeCountTable { public NativeVector v; }

/// <summary>One float per stage (blade geometry) or per bearing (locations, angles).</summary>
internal struct NativeLocationTable { public NativeVector v; }

/// <summary>One Int64 id per bearing, or per blade or accelerometer in a row of NativeIdTable.</summary>
internal struct NativeBearingIdTable { public NativeVector v; }

/// <summary>One NativeBearingIdTable row of ids per stage or per bearing.</summary>
internal struct NativeIdTable { public NativeVector v; }

/// <summary>One NativeLocationTable row of angles per bearing.</summary>
internal struct NativeAngleTable { public NativeVector v; }

/// <summary>One EngineStage record per stage; its size is the stage count.</summary>
internal struct NativeStageTable { public NativeVector v; }

/// <summary>The shaft's X and Y offsets.</summary>
internal unsafe struct NativeOffsetPair { public fixed float v[2]; }

/// <summary>
/// A stage: its values, its probes (EngineProbe) and its blades (EngineBlade). A clearance set
/// is kept as measured and shown once the measured values are refreshed.
/// </summary>
internal struct EngineStage
{
    public long id;
    public int type;
    public float location;
    public float hub_diameter;
    public float hub_thickness;
    public float clearance;
    public float measured_clearance;
    public bool case_visible;
    public bool selected;
    public NativeVector probes;
    public NativeVector blades;
}

internal struct EngineProbe
{
    public long id;
    public float angle;
    public float axial_location;
    public float clearance;
    public float measured_clearance;
    public int enable;
    public bool selected;
}

internal struct EngineBlade
{
    public float clearance;
    public float measured_clearance;
    public bool selected;
}
