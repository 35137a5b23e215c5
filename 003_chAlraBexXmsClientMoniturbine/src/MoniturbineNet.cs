/*
 * Wraps a native engine model, reached only through a raw EngineModelManager pointer, in managed
 * bearing, accelerometer, blade, readout and case objects. Their properties read and write the
 * model's tables in place at fixed byte offsets rather than keeping copies. Each item holds just
 * the pointer and its indices, so it shows whatever its native slot holds now. Its constructor
 * checks those indices against the native counts and then writes its id into the slot. The
 * collections pair a native count with a managed list and keep the two equal by growing and
 * shrinking only at the end; a new collection stays empty until Initialize sets the count and
 * builds one item per id. A bearing must exist before its accelerometers, because their bearing
 * index is checked against the bearing count. The small native record types forward assignment,
 * and for one of them destruction, to Module1; the point, color and view classes only hold fields.
 */
#pragma warning disable 109

namespace std
{
    /// <summary>
    /// Has no fields of its own here. AssignFrom passes both pointers unchanged to Module1.Assign,
    /// and every record type in the std namespace below repeats this same shape.
    /// </summary>
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordAlpha
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordAlpha* destination, NativeRecordAlpha* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordBravo
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordBravo* destination, NativeRecordBravo* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordCharlie
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordCharlie* destination, NativeRecordCharlie* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordDelta
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordDelta* destination, NativeRecordDelta* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordEcho
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordEcho* destination, NativeRecordEcho* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordFoxtrot
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordFoxtrot* destination, NativeRecordFoxtrot* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordGolf
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordGolf* destination, NativeRecordGolf* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordHotel
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordHotel* destination, NativeRecordHotel* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordIndia
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordIndia* destination, NativeRecordIndia* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordJuliet
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordJuliet* destination, NativeRecordJuliet* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordKilo
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordKilo* destination, NativeRecordKilo* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordLima
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordLima* destination, NativeRecordLima* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordMike
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordMike* destination, NativeRecordMike* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordNovember
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordNovember* destination, NativeRecordNovember* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordOscar
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordOscar* destination, NativeRecordOscar* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordPapa
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordPapa* destination, NativeRecordPapa* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordQuebec
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordQuebec* destination, NativeRecordQuebec* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [Microsoft.VisualC.DebugInfoInPDB]
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordRomeo
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordRomeo* destination, NativeRecordRomeo* source) => Module1.Assign(destination, source);
    }
}

/// <summary>
/// Unlike the std records, this type sits in the global namespace and has a fixed four-byte
/// sequential layout. It also adds Destroy, which hands its pointer to Module1.Destroy.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.MiscellaneousBits(64)]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
[Microsoft.VisualC.DebugInfoInPDB]
internal struct NativeRecordSierra
{
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe void AssignFrom(NativeRecordSierra* destination, NativeRecordSierra* source) => Module1.Assign(destination, source);

    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe void Destroy(NativeRecordSierra* record) => Module1.Destroy(record);
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeRecordTango
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordTango* destination, NativeRecordTango* source) => Module1.Assign(destination, source);
    }
}

namespace std
{
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct NativeRecordUniform
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(NativeRecordUniform* destination, NativeRecordUniform* source) => Module1.Assign(destination, source);
    }
}

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using std;

    // MoniturbineAccelerometer

    public class MoniturbineAccelerometer : MoniturbineItem
    {
        public virtual unsafe long Id
        {
            get
            {
                // Reads live from the id table at offset 1104: IdRowAt picks the bearing's row and
                // IdAt picks the accelerometer's entry. The result is whatever that slot holds at
                // the time, including an id written by a later constructor on the same slot.
                return *Module1.IdAt(Module1.IdRowAt((NativeIdTable*)((byte*)m_engineModelManager + 1104), (uint)m_bearingIndex), (uint)m_accelerometerIndex);
            }
        }

        public virtual MoniturbineItemType ItemType
        {
            get
            {
                return MoniturbineItemType.Accelerometer;
            }
        }

        public virtual object Tag
        {
            get
            {
                // The tag lives only in this managed object and is never written to the native
                // model. That is why the copy a collection's Add makes starts with a null tag.
                return m_tag;
            }
            set => m_tag = value;
        }

        public virtual bool Selected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Accelerometers have no selection state: the getter always returns false and the
                // setter discards the value.
                return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
            }
        }

        /// <summary>
        /// The fields are set before the checks, so a throw leaves nothing native changed. Only
        /// after both checks pass is the id written into the slot, overwriting what was there.
        /// </summary>
        public unsafe MoniturbineAccelerometer(EngineModelManager* engineModelManager, int bearingIndex, int accelerometerIndex, long id)
        {
            m_engineModelManager = engineModelManager;
            m_bearingIndex = bearingIndex;
            m_accelerometerIndex = accelerometerIndex;
            // The bearing index must lie in [0, count), where the count is the int at offset 956;
            // with 3 bearings, index 3 or -1 throws.
            if (bearingIndex < 0 || bearingIndex >= *(int*)((byte*)engineModelManager + 956))
            {
                throw new InvalidTurbineParameterException("Incorrect bearing number.");
            }
            // The accelerometer index is checked against this bearing's own entry in the count
            // table at offset 1032. For example, a bearing with 2 accelerometers accepts only 0
            // and 1.
            if (accelerometerIndex < 0 || accelerometerIndex >= *Module1.CountAt((NativeCountTable*)((byte*)engineModelManager + 1032), (uint)bearingIndex))
            {
                throw new InvalidTurbineParameterException("Incorrect accelerometer number.");
            }
            *Module1.IdAt(Module1.IdRowAt((NativeIdTable*)((byte*)m_engineModelManager + 1104), (uint)m_bearingIndex), (uint)m_accelerometerIndex) = id;
        }

        public virtual unsafe float Angle
        {
            get
            {
                // Reads the angle table at offset 1056, row by bearing and entry by accelerometer.
                // Nothing is range-checked here, so the indices checked at construction must still
                // lie inside the native tables.
                return *Module1.ValueAt(Module1.AngleRowAt((NativeAngleTable*)((byte*)m_engineModelManager + 1056), (uint)m_bearingIndex), (uint)m_accelerometerIndex);
            }
            set
            {
                // The float is compared as a double. An angle of 0 is accepted, while -0.5 throws
                // before anything is written, so the stored angle stays as it was.
                if (value < 0d)
                {
                    throw new InvalidTurbineParameterException("Incorrect accelerometer angle.");
                }
                *Module1.ValueAt(Module1.AngleRowAt((NativeAngleTable*)((byte*)m_engineModelManager + 1056), (uint)m_bearingIndex), (uint)m_accelerometerIndex) = value;
            }
        }

        //
        // Members
        //
        private unsafe EngineModelManager* m_engineModelManager;
        /// <summary>
        /// Both indices are fixed at construction and never updated, so the object keeps addressing
        /// the same native slot after counts change.
        /// </summary>
        private int m_bearingIndex;
        private int m_accelerometerIndex;
        private object m_tag;
    }

    /// <summary>
    /// Keeps a managed list of accelerometer wrappers for one bearing beside that bearing's native
    /// accelerometer count. Count comes from the native side, while enumeration, Contains, CopyTo
    /// and indexing use the list. The two agree only as long as changes go through Initialize, Add,
    /// Clear and Remove.
    /// </summary>
    public class MoniturbineAccelerometerCollection : ICollection<MoniturbineAccelerometer>
    {
        //
        // Conversion
        //
        public IEnumerator<MoniturbineAccelerometer> GetEnumerator()
        {
            // Enumerates the managed list, which is empty until Initialize or Add fills it, even
            // when the native count is not zero.
            return this.List.GetEnumerator();
        }

		//
		// ICollection
		//

        public virtual unsafe int Count
        {
            get
            {
                // Returns the native per-bearing entry at offset 1032, not the list's length. The
                // id indexer and Remove both index the list with this value.
                return *Module1.CountAt((NativeCountTable*)((byte*)m_engineModelManager + 1032), (uint)m_bearingIndex);
            }
        }

        public virtual bool IsReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The native count is raised by one before the item is appended, so that both sides hold
        /// the same number afterwards. An accelerometer can only be built on a slot that already
        /// exists, so the list gets one on the new slot with the given accelerometer's id.
        /// </summary>
        public virtual unsafe void Add(MoniturbineAccelerometer accelerometer)
        {
            int num = this.Count;

            num = num + 1;
            Module1.SetAccelerometerCount(m_engineModelManager, m_bearingIndex, num);
            // The constructor checks the new index against the count just raised and writes the id
            // into the new slot. With Count 2, the native count becomes 3 and the new wrapper
            // addresses index 2. accelerometer.Id is read only after the resize.
            this.List.Add(new MoniturbineAccelerometer(m_engineModelManager, m_bearingIndex, num - 1, accelerometer.Id));
        }

        public virtual unsafe void Clear()
        {
            // The native count is zeroed before the list is emptied. Wrappers still held elsewhere
            // keep their old indices, which no longer lie below the count.
            Module1.SetAccelerometerCount(m_engineModelManager, m_bearingIndex,0);
            this.List.Clear();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(MoniturbineAccelerometer accelerometer)
        {
            // Looks only at the managed list, not at native ids; to find an item by id, use the
            // long indexer.
            return this.List.Contains(accelerometer);
        }

        public virtual void CopyTo(MoniturbineAccelerometer[] accelerometerArray, int arrayIndex)
        {
            // Follows List<T>.CopyTo, which throws when the array has too little room from
            // arrayIndex on.
            this.List.CopyTo(accelerometerArray, arrayIndex);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Remove(MoniturbineAccelerometer accelerometer)
        {
            // Only the last accelerometer is removed, since the native count shrinks at its end
            // and every accelerometer keeps its slot; any other one leaves both sides as they
            // were. The native count is lowered by one before the managed removal.
            int num = this.Count;
            // With Count 0 the check short-circuits before List[num - 1] is read, so an empty
            // collection returns false without an index error.
            if (num == 0 || this.List[num - 1] != accelerometer)
            {
                return false;
            }
            num = num - 1;
            Module1.SetAccelerometerCount(m_engineModelManager, m_bearingIndex, num);
            return this.List.Remove(accelerometer);
        }

        /// <summary>
        /// Declared beside the int position indexer: c[2] picks the position, while c[2L] or a long
        /// variable picks the id search.
        /// </summary>
        public MoniturbineAccelerometer this[long id]
        {
            get
            {
                // Searches linearly over positions below the native Count and returns the first
                // match. With ids 10, 20 and 30, asking for 20 stops at position 1, and asking for
                // 99 ends in null.
                int num = 0;
                while (true)
                {
                    if (num < this.Count)
                    {
                        if (this.List[num].Id == id)
                            break;
                        num = num + 1;
                        continue;
                    }
                    return null;
                }
                return this.List[num];
            }
        }

        public MoniturbineAccelerometer this[int i]
        {
            get
            {
                // Uses List<T> indexing, so a position outside the list throws
                // ArgumentOutOfRangeException instead of returning null as the id indexer does.
                return this.List[i];
            }
        }

        public unsafe MoniturbineAccelerometerCollection(EngineModelManager* engineModelManager, int bearingIndex)
        {
            m_engineModelManager = engineModelManager;
            m_bearingIndex = bearingIndex;
            m_list = new List<MoniturbineAccelerometer>();
            // Only the bearing index is checked, against the count at offset 956. The list starts
            // empty whatever the native accelerometer count is, and Initialize fills it.
            if (bearingIndex < 0 || bearingIndex >= *(int*)((byte*)engineModelManager + 956))
            {
                throw new InvalidTurbineParameterException("Incorrect bearing number.");
            }
        }

        /// <summary>
        /// A null array throws at the first GetLength, before the native count or the list changes.
        /// Wrappers from an earlier fill are dropped from the list but keep their indices.
        /// </summary>
        public unsafe void Initialize(long[] ids)
        {
            MoniturbineAccelerometer mTA = null;
            // The native count is set to the number of ids before any wrapper is built, because
            // each constructor checks its index against the count table. With ids {7, 8} the count
            // becomes 2, and slots 0 and 1 get 7 and 8; an empty array leaves count 0 and an empty
            // list.
            Module1.SetAccelerometerCount(m_engineModelManager, m_bearingIndex, ids.GetLength(0));
            List.Clear();

            for (int i = 0; i < ids.GetLength(0); i++)
            {
                mTA = new MoniturbineAccelerometer(m_engineModelManager, m_bearingIndex, i, ids[i]);
                List.Add(mTA);
            }
        }

        //
        // Properties
        //
        protected IList<MoniturbineAccelerometer> List
        {
            // Subclasses get the same list that is kept in step with the native count, so adding
            // through it directly leaves that count unchanged.
            get
            {
                return m_list;
            }
        }

		//
		// Methods
		//
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

		//
		// Members
		//
        private unsafe EngineModelManager* m_engineModelManager;
        private int m_bearingIndex;
        private List<MoniturbineAccelerometer> m_list;
    }

    /// <summary>
    /// Wraps one bearing slot. Its id and location come live from per-bearing native tables, and it
    /// owns the collection for that bearing's accelerometers.
    /// </summary>
    public class MoniturbineBearing : MoniturbineItem
    {
		//
		// Properties
		//
        public virtual unsafe long Id
        {
            get
            {
                // Reads entry m_bearingIndex of the bearing id table at offset 1008.
                return *Module1.IdAt((NativeBearingIdTable*)((byte*)m_engineModelManager + 1008), (uint)m_bearingIndex);
            }
        }

        public virtual MoniturbineItemType ItemType
        {
            get
            {
                return MoniturbineItemType.Bearing;
            }
        }

        public virtual object Tag
        {
            get
            {
                return m_tag;
            }
            set => m_tag = value;
        }

        public virtual bool Selected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Bearings have no selection state: the getter always returns false and the setter
                // discards its value.
                return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
            }
        }

        /// <summary>
        /// The bearing index is checked against the count at offset 956 before anything else. The
        /// accelerometer collection is created next, checking the same index again, and the id is
        /// written last, so a failed check leaves the native id slot untouched.
        /// </summary>
        public unsafe MoniturbineBearing(EngineModelManager* engineModelManager, int bearingIndex, long id)
        {
            m_engineModelManager = engineModelManager;
            m_bearingIndex = bearingIndex;
            if (bearingIndex < 0 || bearingIndex >= *(int*)((byte*)engineModelManager + 956))
            {
                throw new InvalidTurbineParameterException("Incorrect bearing number.");
            }
            // The collection starts with an empty list even if the native table already counts
            // accelerometers for this bearing; call its Initialize to fill it.
            m_accelerometers = new MoniturbineAccelerometerCollection(engineModelManager, bearingIndex);
            *Module1.IdAt((NativeBearingIdTable*)((byte*)m_engineModelManager + 1008), (uint)m_bearingIndex) = id;
        }

		public virtual unsafe float Location
        {
            get
            {
                // Location is one float per bearing in the table at offset 960. The setter writes
                // any value without a range check.
                return *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 960), (uint)m_bearingIndex);
            }
            set => *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 960), (uint)m_bearingIndex) = value;
        }

        public virtual MoniturbineAccelerometerCollection Accelerometers
        {
            get
            {
                return m_accelerometers;
            }
        }

		//
		// Members
		//
        private unsafe EngineModelManager* m_engineModelManager;
        private MoniturbineAccelerometerCollection m_accelerometers;
        private int m_bearingIndex;
        private object m_tag;
    }

    /// <summary>
    /// Pairs the bearing count, stored as an int at offset 956, with a managed list of bearing
    /// wrappers. Every change to that count is followed by a native table call before the list
    /// changes.
    /// </summary>
    public class MoniturbineBearingCollection : ICollection<MoniturbineBearing>
    {
        //
        // Conversion
        //
        public IEnumerator<MoniturbineBearing> GetEnumerator()
        {
            return this.List.GetEnumerator();
        }

		//
		// ICollection
		//
        public virtual unsafe int Count
        {
            get
            {
                // Read straight from the model, so the result reflects changes made through any
                // path, not just this list.
                return *(int*)((byte*)m_engineModelManager + 956);
            }
        }

        public virtual bool IsReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        public virtual unsafe void Add(MoniturbineBearing bearing)
        {
            // A bearing can only be built on a slot that already exists, so the list gets one on
            // the new slot with the given bearing's id.
            *(int*)((byte*)m_engineModelManager + 956) = *(int*)((byte*)m_engineModelManager + 956) + 1;
            // ResizeBearingTables runs before the new wrapper is built, because its constructor
            // rejects any index at or past the count. With 4 bearings, the count becomes 5 and the
            // new wrapper takes index 4. The copy gets a fresh, empty accelerometer collection and
            // a null tag.
            Module1.ResizeBearingTables(m_engineModelManager);
            this.List.Add(new MoniturbineBearing(m_engineModelManager, *(int*)((byte*)m_engineModelManager + 956) - 1, bearing.Id));
        }

        public virtual unsafe void Clear()
        {
            *(int*)((byte*)m_engineModelManager + 956) = 0;
            // The count is zeroed and the tables resized before the list is emptied.
            Module1.ResizeBearingTables(m_engineModelManager);
            this.List.Clear();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(MoniturbineBearing bearing)
        {
            return this.List.Contains(bearing);
        }

        public virtual void CopyTo(MoniturbineBearing[] bearingArray, int arrayIndex)
        {
            this.List.CopyTo(bearingArray, arrayIndex);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Remove(MoniturbineBearing bearing)
        {
            // Only the last bearing is removed, since the native count shrinks at its end and
            // every bearing keeps its slot; any other one leaves both sides as they were.
            if (this.Count == 0 || this.List[this.Count - 1] != bearing)
            {
                return false;
            }
            *(int*)((byte*)m_engineModelManager + 956) = *(int*)((byte*)m_engineModelManager + 956) - 1;
            // With 3 bearings, removing the last one leaves the count at 2, so a new
            // MoniturbineBearing on index 2 is then rejected.
            Module1.ResizeBearingTables(m_engineModelManager);
            return this.List.Remove(bearing);
        }

		//
		// Members
		//
        private unsafe EngineModelManager* m_engineModelManager;
        private List<MoniturbineBearing> m_list;

		//
		// Properties
		//		

        //Indexer by parameter
        public MoniturbineBearing this[long id]
        {
            get
            {
                // Uses the same linear id search as the accelerometer collection: positions below
                // the native bearing count, first match wins, and null when nothing matches.
                int num = 0;
                while (true)
                {
                    if (num < this.Count)
                    {
                        if (List[num].Id == id)
                            break;
                        num = num + 1;
                        continue;
                    }
                    return null;
                }
                return this.List[num];
            }
        }

        // Indexer by position
        public MoniturbineBearing this[int i]
        {
            get
            {
                return this.List[i];
            }
        }

        /// <summary>
        /// Sets the bearing count to the number of ids and calls ResetBearingTables, not the
        /// ResizeBearingTables used by Add, Clear and Remove. It then builds one wrapper per id on
        /// slots 0, 1, 2 and so on. Each new bearing's accelerometer collection is empty, so
        /// accelerometers must be initialized per bearing afterwards.
        /// </summary>
        public unsafe void Initialize(long[] ids)
        {
            MoniturbineBearing mtb = null;
            *(int*)((byte*)m_engineModelManager + 956) = ids.GetLength(0);
            Module1.ResetBearingTables(m_engineModelManager);
            List.Clear();

            for (int i = 0; i < ids.GetLength(0); i++)
            {
                mtb = new MoniturbineBearing(m_engineModelManager, i, ids[i]);
                List.Add(mtb);
            }
        }

        /// <summary>
        /// Nothing is checked or read here; the list stays empty until Initialize or Add fills it.
        /// </summary>
        public unsafe MoniturbineBearingCollection(EngineModelManager* engineModelManager)
        {
            m_engineModelManager = engineModelManager;
            m_list = new List<MoniturbineBearing>();
        }

        protected IList<MoniturbineBearing> List
        {
            get
            {
                return m_list;
            }
        }

		//
		// Methods
		//
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    //
    // MoniturbineBlade
    //

    public class MoniturbineBlade : MoniturbineItem
    {
		//
	    // Methods
	    //
		
        public unsafe MoniturbineBlade(EngineModelManager* engineModelManager, int stageIndex, int bladeIndex, long id)
        {
            // The indices are stored first and then checked: the stage against
            // NativeFacade.stageArray_get_size, and the blade against this stage's entry in the
            // count table at offset 728. Only then is the id written into the blade id table at
            // offset 236, by stage row and blade entry.
            m_engineModelManager = engineModelManager;
            m_stageIndex = stageIndex;
            m_bladeIndex = bladeIndex;
            if (stageIndex < 0 || stageIndex >= NativeFacade.stageArray_get_size(engineModelManager))
            {
                throw new InvalidTurbineParameterException("Incorrect stage number.");
            }
            if (bladeIndex < 0 || bladeIndex >= *Module1.CountAt((NativeCountTable*)((byte*)engineModelManager + 728), (uint)stageIndex))
            {
                throw new InvalidTurbineParameterException("Incorrect blade number.");
            }
            *Module1.IdAt(Module1.IdRowAt((NativeIdTable*)((byte*)m_engineModelManager + 236), (uint)m_stageIndex), (uint)m_bladeIndex) = id;
        }

		//
		// Properties
		//
        public virtual unsafe long Id
        {
            get
            {
                // Reads live from the same table the constructor writes, so a later wrapper built
                // on this slot changes what this one returns.
                return *Module1.IdAt(Module1.IdRowAt((NativeIdTable*)((byte*)m_engineModelManager + 236), (uint)m_stageIndex), (uint)m_bladeIndex);
            }
        }

        public virtual MoniturbineItemType ItemType
        {
            get
            {
                return MoniturbineItemType.Blade;
            }
        }

        public virtual object Tag
        {
            get
            {
                return m_tag;
            }
            set => m_tag = value;
        }

        /// <summary>
        /// Selection is kept by the engine model.
        /// </summary>
        public virtual unsafe bool Selected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The blade is identified to Akl by BladeType plus its stage and blade indices,
                // not by its id.
                return Akl.engine_get_selected(m_engineModelManager, MoniturbineControl.EntityType.BladeType, m_stageIndex, m_bladeIndex);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set => Akl.engine_set_selected(m_engineModelManager, MoniturbineControl.EntityType.BladeType, m_stageIndex, m_bladeIndex, value);
        }

        public unsafe float Clearance
        {
            get
            {
                // The getter and setter take different paths. The read goes through GetStage and
                // BladeAt to reach the blade, while the write passes the manager and both indices
                // to SetBladeClearance.
                return Module1.GetBladeClearance(Module1.BladeAt(Module1.GetStage(m_engineModelManager, (uint)m_stageIndex), (uint)m_bladeIndex));
            }
            set => Module1.SetBladeClearance(m_engineModelManager, m_stageIndex, m_bladeIndex, value);
        }
		public unsafe MoniturbineReadout Readout
        {
            get
            {
                // A new readout is built on every read, using the id as it stands at that moment.
                // It does not follow later id changes, and two reads give two separate objects
                // with separate tags.
                return new MoniturbineReadout(m_engineModelManager, this.Id);
            }
        }

		//
		// Members
		//
        private unsafe EngineModelManager* m_engineModelManager;
        private int m_stageIndex;
        private int m_bladeIndex;
        private object m_tag;
    }

    /// <summary>
    /// A mutable triple of public floats; the parameterless constructor gives the origin.
    /// </summary>
    public class Point3D
    {
		//
		// Members
		//
        public float x;
        public float y;
        public float z;

   		//
		// Methods
		//

        public Point3D(float x_, float y_, float z_)
        {
            x = x_;
            y = y_;
            z = z_;
        }

        public Point3D()
        {
            x = 0f;
            y = 0f;
            z = 0f;
        }
    }

    /// <summary>
    /// Holds a model pointer and an id captured at construction. Nothing is read from the native
    /// model, the id is never checked again, and Selected always reads false.
    /// </summary>
    public class MoniturbineReadout : MoniturbineItem
    {
        //
		// Methods
		//
        public unsafe MoniturbineReadout(EngineModelManager* engineModelManager, long id)
        {
            m_engineModelManager = engineModelManager;
            m_id = id;
        }

		//
		// Properties
		//
        public virtual long Id
        {
            get
            {
                return m_id;
            }
        }

        public virtual bool Selected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
            }
        }

        public virtual MoniturbineItemType ItemType
        {
            get
            {
                return MoniturbineItemType.Readout;
            }
        }

        public virtual object Tag
        {
            get
            {
                return m_tag;
            }
            set => m_tag = value;
        }

		//
		// Members
		//
        protected unsafe EngineModelManager* m_engineModelManager;
        /// <summary>
        /// Protected, so derived readouts can use the pointer and id directly.
        /// </summary>
        protected long m_id;
        protected object m_tag;
    }

    /// <summary>
    /// Pairs one stage's native blade count, entry m_stageIndex of the table at offset 728, with a
    /// managed list of blade wrappers. It also exposes per-stage blade dimensions that all blades
    /// of the stage share.
    /// </summary>
    public class MoniturbineBladeCollection : ICollection<MoniturbineBlade>
    {
		//
		// Conversion
		//
        public IEnumerator<MoniturbineBlade> GetEnumerator()
        {
            return List.GetEnumerator();
        }

		//
		// ICollection
		//
        public virtual unsafe int Count
        {
            get
            {
                return *Module1.CountAt((NativeCountTable*)((byte*)m_engineModelManager + 728), (uint)m_stageIndex);
            }
        }

        public virtual bool IsReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

		//
		// Methods
		//
        public virtual unsafe void Add(MoniturbineBlade blade)
        {
            int num = this.Count;
            num = num + 1;
            // The native blade storage for the stage is resized before the item is appended. A
            // blade can only be built on a slot that already exists, so the list gets one on the
            // new slot with the given blade's id.
            Module1.SetBladeCount(m_engineModelManager, m_stageIndex, num);
            // With 5 blades on the stage, SetBladeCount gets 6 and the copy takes index 5. The
            // passed blade's tag is not copied.
            List.Add(new MoniturbineBlade(m_engineModelManager, m_stageIndex, num - 1, blade.Id));
        }

        public virtual unsafe void Clear()
        {
            // Zeroes the native count for this stage first, then empties the list.
            Module1.SetBladeCount(m_engineModelManager, m_stageIndex, 0);
            List.Clear();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(MoniturbineBlade blade)
        {
            return List.Contains(blade);
        }

        public virtual void CopyTo(MoniturbineBlade[] bladeArray, int arrayIndex)
        {
            List.CopyTo(bladeArray, arrayIndex);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Remove(MoniturbineBlade blade)
        {
            int num = Count;
            // Only the last blade is removed, since the native count shrinks at its end and every
            // blade keeps its slot; any other one leaves both sides as they were.
            if (num == 0 || List[num - 1] != blade)
            {
                return false;
            }
            num = num - 1;
            // With 6 blades the count becomes 5, after which a blade constructor rejects index 5.
            Module1.SetBladeCount(m_engineModelManager, m_stageIndex, num);
            return List.Remove(blade);
        }

        //
        // Indexers
        //
        public MoniturbineBlade this[long id]
        {
            get
            {
                // Searches linearly by id over positions below the stage's native count and
                // returns null when nothing matches.
                int i = 0;
                while (true)
                {
                    if (i < Count)
                    {
                        if (List[i].Id == id)
                            break;
                        i = i + 1;
                        continue;
                    }
                    return null;
                }
                return List[i];
            }
        }

        public MoniturbineBlade this[int i]
        {
            get
            {
                // Chosen for int arguments; long arguments go to the id search instead.
                return List[i];
            }
        }

		//
		// Properties
		//
        public unsafe float DraftAngle
        {
            get
            {
                // Holds one value per stage, in the table at offset 824, rather than one per
                // blade. The setter performs no check.
                return *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 824), (uint)m_stageIndex);
            }
            set => *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 824), (uint)m_stageIndex) = value;
        }

        public unsafe float Length
        {
            get
            {
                // Stage-wide length from the table at offset 752, written without any range check.
                return *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 752), (uint)m_stageIndex);
            }
            set => *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 752), (uint)m_stageIndex) = value;
        }

        public unsafe float Thickness
        {
            get
            {
                // Stage-wide thickness from the table at offset 776, written without any range
                // check.
                return *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 776), (uint)m_stageIndex);
            }
            set => *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 776), (uint)m_stageIndex) = value;
        }

        public unsafe float Width
        {
            get
            {
                // Stage-wide width from the table at offset 800, written without any range check.
                return *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 800), (uint)m_stageIndex);
            }
            set => *Module1.ValueAt((NativeLocationTable*)((byte*)m_engineModelManager + 800), (uint)m_stageIndex) = value;
        }

		/// <summary>
		/// As with accelerometers, the native count is set before the list is rebuilt. With ids
		/// {11, 12, 13}, the count becomes 3 and blades 0 to 2 hold those ids.
		/// </summary>
		public unsafe void Initialize(long[] ids)
        {
            MoniturbineBlade result = null;
            Module1.SetBladeCount(m_engineModelManager, m_stageIndex, ids.GetLength(0));
            List.Clear();

            for (int i = 0; i < ids.GetLength(0); i++)
            {
                result = new MoniturbineBlade(m_engineModelManager, m_stageIndex, i, ids[i]);
                List.Add(result);
            }
        }

        public unsafe MoniturbineBladeCollection(EngineModelManager* engineModelManager, int stageIndex)
        {
            m_engineModelManager = engineModelManager;
            m_stageIndex = stageIndex;
            m_list = new List<MoniturbineBlade>();
            // Only the stage index is checked, and the fields are already set when it throws.
            if (stageIndex < 0 || stageIndex >= NativeFacade.stageArray_get_size(engineModelManager))
            {
                throw new InvalidTurbineParameterException("Incorrect stage number.");
            }
        }

		//
		// Properties
		//		
        protected IList<MoniturbineBlade> List
        {
            get
            {
                return m_list;
            }
        }

		//
		// Methods
		//		
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

		//
		// Members
		//
        private unsafe EngineModelManager* m_engineModelManager;
        private int m_stageIndex;
        private List<MoniturbineBlade> m_list;
    }

    /// <summary>
    /// Reads case data for one stage. It keeps no list or ids, and Count is computed on each read.
    /// </summary>
    public class MoniturbineCase
    {
		//
		// Methods
		//
        public unsafe MoniturbineCase(EngineModelManager* engineModelManager, int stageIndex)
        {
            m_engineModelManager = engineModelManager;
            m_stageIndex = stageIndex;
            if (stageIndex < 0 || stageIndex >= NativeFacade.stageArray_get_size(engineModelManager))
            {
                throw new InvalidTurbineParameterException("Incorrect stage number.");
            }
        }

		//
		// Properties
		//
        public unsafe int Count
        {
            get
            {
                // Count goes through StageAt on the stage table at offset 336 and then
                // CaseSectionCount, with the result cast to int. Visible uses GetStage instead.
                return (int)Module1.CaseSectionCount(Module1.StageAt((NativeStageTable*)((byte*)m_engineModelManager + 336), (uint)m_stageIndex));
            }
        }

		//
		// Properties
		//
        public unsafe bool Visible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Visibility is stored on the native stage, so every MoniturbineCase for the same
                // stage sees the same value.
                return Module1.GetCaseVisible(Module1.GetStage(m_engineModelManager, (uint)m_stageIndex));
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set => Module1.SetCaseVisible(Module1.GetStage(m_engineModelManager, (uint)m_stageIndex), value);
        }

		//
		// Members
		//
        private unsafe EngineModelManager* m_engineModelManager;
        private int m_stageIndex;
    }

    /// <summary>
    /// RGB as three public floats, black by default; nothing here limits their range.
    /// </summary>
    public class Color3
    {
		//
		// Members
		//
        public float r;
        public float g;
        public float b;

   		//
		// Methods
		//

        public Color3(float r_, float g_, float b_)
        {
            r = r_;
            g = g_;
            b = b_;
        }

        public Color3()
        {
            r = 0f;
            g = 0f;
            b = 0f;
        }
    }

    /// <summary>
    /// Like Color3 with an added alpha channel; the default sets a to 0 along with the colour
    /// channels.
    /// </summary>
    public class Color4
    {
        //
		// Members
		//
        public float r;
        public float g;
        public float b;
        public float a;

		//
		// Methods
		//	

        public Color4(float r_, float g_, float b_, float a_)
        {
            r = r_;
            g = g_;
            b = b_;
            a = a_;
        }

        public Color4()
        {
            r = 0f;
            g = 0f;
            b = 0f;
            a = 0f;
        }
    }

    public class ViewInfo
    {
		//
		// Methods
		//
        public ViewInfo()
        {
            // These defaults place the eye 10 units along positive z from a focus at the origin,
            // giving a view direction of (0, 0, -10), with y as up and fov 30.
            eye = new Point3D(0f, 0f, 10f);
            focus = new Point3D(0f, 0f, 0f);
            up = new Point3D(0f, 1f, 0f);
            fov = 30f;
        }

		//
		// members
		//
        public Point3D eye;
        public Point3D focus;
        public Point3D up;
        public float fov;
    }
}
