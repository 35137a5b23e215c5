namespace b {
    using System.Runtime.InteropServices;

    // The native records the module points at. Each is laid out for a 32-bit process, where every
    // pointer is 4 bytes, and sized from the offsets the module reads and writes. The module reaches
    // their fields through raw offsets, so they carry no fields of their own.

    /// <summary>
    /// A string is one 4-byte pointer to a shared buffer. Zero means the string is empty.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct COpcString {
        /// <summary>
        /// Offset 0 is the reference count, 4 the cached ANSI copy, 8 the wide text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size=12)]
        internal struct TStrBuf {
        }
    }

    /// <summary>
    /// A token: its text at 0, the type at 4, the value at 8, the search text at 20, the delimiters
    /// at 32, flags and quote chars up to the new-line flag at 63.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=64)]
    internal struct COpcText {
        internal enum Type {
            Literal,
            NonWhitespace,
            Whitespace,
            Delimited
        }
    }

    /// <summary>
    /// Offset 0 is the copied text, 4 its length, 8 the end of data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct COpcTextReader {
    }

    /// <summary>
    /// The OPC core's server object. The init failure sits at 96 and the item property list at 148.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=164)]
    internal struct CServerClassHandler {
    }

    /// <summary>
    /// The module's server: the core's handler, then the device item array at 164, the lock at 176,
    /// the worker thread and its stop event at 208 and 212, the state at 216, the bandwidth at 224
    /// and the root branch at 228.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=332)]
    internal struct CMyDataServer {
    }

    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct COCSServerBase {
    }

    /// <summary>
    /// The OPC core's item. The access rights are kept at 8 and the value at 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=152)]
    internal struct CDeviceItem {
    }

    /// <summary>
    /// The core's item followed by the plug-in's handle for it at 152.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=156)]
    internal struct CMyDeviceItem {
    }

    /// <summary>
    /// A branch of the item tree: its name at 0, its parent at 4, the map of child branches at 8 and
    /// the map of leafs at 56.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=104)]
    internal struct CSASBranch {
    }

    /// <summary>
    /// A leaf: its name at 0 and its device item at 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct CSASLeaf {
    }

    /// <summary>
    /// The core's wide string: one pointer to its text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct CWideString {
    }

    [StructLayout(LayoutKind.Sequential, Size=32)]
    internal struct CRWLock {
    }

    /// <summary>
    /// The property ID at 0, the type at 4 and the description at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct CItemProperty {
    }

    /// <summary>
    /// Five buffers, each released with DeleteBuffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=20)]
    internal struct CIODataDLL {
    }

    /// <summary>
    /// The handler's list of item properties: storage at 0, size at 4, capacity at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct CItemPropertyArray {
    }

    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct CWideStringArray {
    }

    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct CDeviceItemArray {
    }

    /// <summary>
    /// Holds the GCHandle of the load message as a 32-bit value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct MessageHolder {
    }

    /// <summary>
    /// An opaque position in a map: the node it stands on.
    /// </summary>
    internal struct __POSITION {
    }

    internal enum __enative_startup_state {
        __uninitialized,
        __initializing,
        __initialized
    }

    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct _GUID {
    }

    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _FILETIME {
    }

    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct _RTL_CRITICAL_SECTION {
    }

    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct _SECURITY_ATTRIBUTES {
    }

    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _EXCEPTION_POINTERS {
    }

    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct _s__ThrowInfo {
    }

    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct HKEY__ {
    }

    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct HWND__ {
    }

    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct HINSTANCE__ {
    }

    [StructLayout(LayoutKind.Sequential, Size=16)]
    internal struct tagVARIANT {
    }

    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct tagSAFEARRAY {
    }

    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct tagSAFEARRAYBOUND {
    }

    [StructLayout(LayoutKind.Sequential, Size=28)]
    internal struct tagOPCITEMDEF {
    }

    internal enum tagOPCEUTYPE {
    }

    internal enum tagOPCSERVERSTATE {
        OPC_STATUS_RUNNING = 1
    }

    internal enum tagOPCNAMESPACETYPE {
        OPC_NS_HIERARCHIAL = 1
    }

    internal enum tagOCS_REFRESH_REASON {
    }

    /// <summary>
    /// A name of 70 wide characters, terminator included.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=140)]
    internal struct NameBuffer {
    }

    /// <summary>
    /// A path of 512 wide characters, terminator included.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=1024)]
    internal struct PathBuffer {
    }
}

namespace b.ATL {
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct CAtlException {
    }

    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct CComCriticalSection {
    }

    internal struct CAtlReleaseManagedClassFactories {
    }

    /// <summary>
    /// The key handle at 0, the access mask at 4, the transaction manager at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct CRegKey {
    }

    internal struct CAtlTransactionManager {
    }

    /// <summary>
    /// A block of map nodes: the link to the next block, then the nodes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct CAtlPlex {
    }

    /// <summary>
    /// An array of device item pointers: storage at 0, size at 4, capacity at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct CDeviceItemAtlArray {
        [StructLayout(LayoutKind.Sequential, Size=4)]
        internal struct Wrapper {
        }
    }

    /// <summary>
    /// An array of wide string pointers, laid out as CDeviceItemAtlArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=12)]
    internal struct CWideStringAtlArray {
        [StructLayout(LayoutKind.Sequential, Size=4)]
        internal struct Wrapper {
        }
    }

    /// <summary>
    /// A map from names to branches: bins at 0, count at 4, bin count at 8, the optimal, low and
    /// high loads at 12, 16 and 20, the grow and shrink thresholds at 24 and 28, the rehash lock at
    /// 32, the block size at 36, the block chain at 40 and the free list at 44.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=48)]
    internal struct CBranchMap {
        /// <summary>
        /// The key at 0, the value at 4, the next node at 8, the hash at 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size=16)]
        internal struct CNode {
        }

        [StructLayout(LayoutKind.Sequential, Size=8)]
        internal struct CPair {
        }
    }

    /// <summary>
    /// A map from names to leafs, laid out as CBranchMap.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=48)]
    internal struct CLeafMap {
        [StructLayout(LayoutKind.Sequential, Size=16)]
        internal struct CNode {
        }

        [StructLayout(LayoutKind.Sequential, Size=8)]
        internal struct CPair {
        }
    }
}
