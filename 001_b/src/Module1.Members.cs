namespace b {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal partial class Module1 {

        /// <summary>
        /// The module's start runs when the module is first used, before any of its members.
        /// </summary>
        static Module1() {
            unsafe {
                LanguageSupport support;
                Module1.ConstructLanguageSupport(&support);
                try {
                    Module1.InitializeLanguageSupport(&support);
                }
                finally {
                    Module1.DestructLanguageSupport(&support);
                }
            }
        }

        /// <summary>
        /// The plug-in handles item adds, removes and refreshes, so the module passes them on.
        /// </summary>
        internal static bool gUseOnAddItems = true;

        internal static bool gUseOnRemoveItems = true;

        internal static bool gUseOnRefreshItems = true;

        /// <summary>
        /// 0 names items from the server's own branch tree. Any other mode asks the plug-in.
        /// </summary>
        internal static uint gdwBrowseMode;

        /// <summary>
        /// Handed out by GetServerStatus as it is, so it must lie in memory the client can read.
        /// </summary>
        internal static unsafe char* gVendorName;

        /// <summary>
        /// The single server object, created by the module's start when the host calls it.
        /// </summary>
        internal static unsafe CMyDataServer* gpDataServer;

        /// <summary>
        /// MaxValue means no DllMain or vcclrit reason was recorded.
        /// </summary>
        internal static uint __native_dllmain_reason = uint.MaxValue;

        internal static uint __native_vcclrit_reason = uint.MaxValue;

        internal static __enative_startup_state __native_startup_state;

        /// <summary>
        /// Whether the per-process stage and the native stage ran, whether this module started the C
        /// runtime, so it also closes it, and the number of modules started.
        /// </summary>
        internal static bool perProcessInitialized;

        internal static bool nativeInitialized;

        internal static bool startedRuntime;

        internal static int moduleCount;

        /// <summary>
        /// The process exit list: its size in entries, and its begin and end. Both are stored
        /// encoded, so they are kept as plain pointers and decoded before use.
        /// </summary>
        internal static uint __exit_list_size;

        internal static unsafe void* __onexitbegin;

        internal static unsafe void* __onexitend;

        #region COpcString, COpcText and COpcTextReader

        /// <summary>
        /// Releases the string's hold on its buffer. The last holder frees the buffer with its ANSI
        /// copy and its text. The string is empty afterwards.
        /// </summary>
        internal static unsafe void ReleaseBuffer(COpcString* str) {
            COpcString.TStrBuf* buffer = (COpcString.TStrBuf*)(*((int*)str));
            if (buffer == null) {
                return;
            }
            if (Module1.InterlockedDecrement((int*)buffer) == 0) {
                Module1.OpcFree((void*)(*((int*)((nint)buffer + 4))));
                Module1.OpcFree((void*)(*((int*)((nint)buffer + 8))));
                Module1.OpcFree(buffer);
            }
            *((int*)str) = 0;
        }

        /// <summary>
        /// Sets the string to a copy of the text. Null or empty text makes it empty. The copy is made
        /// before the old buffer is released, so the text may come from that buffer.
        /// </summary>
        internal static unsafe void SetString(COpcString* str, char* wszStr) {
            uint length = (wszStr != null) ? Module1.wcslen(wszStr) : 0;
            COpcString.TStrBuf* buffer = Module1.AllocBuffer(length);
            if (buffer != null) {
                Module1.wcscpy((char*)(*((int*)((nint)buffer + 8))), wszStr);
            }
            Module1.ReleaseBuffer(str);
            *((int*)str) = (int)buffer;
        }

        internal static unsafe void SetString(COpcString* str, sbyte* szStr) {
            // The ANSI text is widened first. A failed conversion gives null, which empties the
            // string.
            char* wide = Module1.ToWide(szStr, -1);
            Module1.SetString(str, wide);
            Module1.OpcFree(wide);
        }

        /// <summary>
        /// The length in UTF-16 units. An empty string has length 0.
        /// </summary>
        internal static unsafe uint GetLength(COpcString* str) {
            char* text = Module1.GetWideString(str);
            if (text == null) {
                return 0;
            }
            return Module1.wcslen(text);
        }

        internal static unsafe void SetGuid(COpcString* str, _GUID* cGuid) {
            // 39 characters hold a GUID in braces with its terminator. A failed conversion empties
            // the string.
            char* text = stackalloc char[39];
            if (Module1.StringFromGUID2(cGuid, text, 39) == 0) {
                Module1.ReleaseBuffer(str);
                return;
            }
            Module1.SetString(str, text);
        }

        /// <summary>
        /// Sets the token's text to uLength characters of data. A maximum length other than 0 cuts
        /// the text, and the truncated flag tells whether it did.
        /// </summary>
        internal static unsafe void SetText(COpcText* text, char* data, uint uLength) {
            uint maxLength = Module1.GetTextMaxLength(text);
            bool truncated = maxLength != 0 && uLength > maxLength;
            if (truncated) {
                uLength = maxLength;
            }
            Module1.AllocString((COpcString*)text, uLength);
            if (uLength != 0) {
                Module1.wcsncpy(Module1.GetWideString((COpcString*)text), data, uLength);
            }
            *((bool*)((nint)text + 16)) = truncated;
        }

        /// <summary>
        /// Where a read begins: the token's start position, past any whitespace when skip-leading is
        /// set.
        /// </summary>
        internal static unsafe uint GetReadStart(COpcTextReader* reader, COpcText* cText) {
            uint position = (uint)(*((int*)((nint)cText + 44)));
            if (Module1.IsSkipLeading(cText)) {
                char* data = (char*)(*((int*)reader));
                while (position < (uint)(*((int*)((nint)reader + 8))) && Module1.iswspace(data[position]) != 0) {
                    position++;
                }
            }
            return position;
        }

        /// <summary>
        /// True where the halt char stands, which stops the read. A zero halt char never halts.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsHaltChar(COpcTextReader* reader, COpcText* cText, uint uIndex) {
            char halt = *((char*)((nint)cText + 52));
            return halt != '\0' && *((char*)(*((int*)reader) + (int)(uIndex * 2u))) == halt;
        }

        /// <summary>
        /// True where one of the token's delimiters stands. The delimiter found is kept as the
        /// delim char, compared with the token's case rule.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsDelimChar(COpcTextReader* reader, COpcText* cText, uint uIndex) {
            char character = *((char*)(*((int*)reader) + (int)(uIndex * 2u)));
            char* delims = Module1.GetDelims(cText);
            if (delims == null) {
                return false;
            }
            for (char* delim = delims; *delim != '\0'; delim++) {
                if (Module1.IsEqual(cText, *delim, character)) {
                    Module1.SetDelimChar(cText, character);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads a run of whitespace. It fails when none stands at the start, and at end of data
        /// unless end of data counts as a delimiter.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ReadWhitespace(COpcTextReader* reader, COpcText* cText) {
            char* data = (char*)(*((int*)reader));
            uint start = Module1.GetReadStart(reader, cText);
            uint end = (uint)(*((int*)((nint)reader + 8)));
            uint index;
            for (index = start; index < end; index++) {
                if (Module1.IsHaltChar(reader, cText, index)) {
                    return false;
                }
                if (Module1.iswspace(data[index]) == 0) {
                    break;
                }
            }
            if (index == start) {
                return false;
            }
            if (index >= end) {
                Module1.SetEof(cText, true);
                if (!Module1.IsEofDelim(cText)) {
                    return false;
                }
            }
            Module1.CopyData(reader, cText, start, index);
            return true;
        }

        /// <summary>
        /// Reads a run of non-whitespace, with the same rules as ReadWhitespace.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ReadNonWhitespace(COpcTextReader* reader, COpcText* cText) {
            char* data = (char*)(*((int*)reader));
            uint start = Module1.GetReadStart(reader, cText);
            uint end = (uint)(*((int*)((nint)reader + 8)));
            uint index;
            for (index = start; index < end; index++) {
                if (Module1.IsHaltChar(reader, cText, index)) {
                    return false;
                }
                if (Module1.iswspace(data[index]) != 0) {
                    break;
                }
            }
            if (index == start) {
                return false;
            }
            if (index >= end) {
                Module1.SetEof(cText, true);
                if (!Module1.IsEofDelim(cText)) {
                    return false;
                }
            }
            Module1.CopyData(reader, cText, start, index);
            return true;
        }

        #endregion

        /// <summary>
        /// Raises the HRESULT as an exception. It does not return for a failure code.
        /// </summary>
        internal static void AtlThrow(int hr) {
            Marshal.ThrowExceptionForHR(hr);
        }

        #region Arrays

        internal static unsafe int GetPropertyCount(CItemPropertyArray* list) {
            return *((int*)((nint)list + 4));
        }

        /// <summary>
        /// Inserts the property at nIndex and moves the later ones up. Full storage doubles, starting
        /// at 1. E_OUTOFMEMORY leaves the list as it was.
        /// </summary>
        internal static unsafe int InsertProperty(CItemPropertyArray* list, int nIndex, CItemProperty* pProp) {
            int size = *((int*)((nint)list + 4));
            if (size == *((int*)((nint)list + 8))) {
                int newCapacity = (size == 0) ? 1 : size * 2;
                void* data = Module1._recalloc((void*)(*((int*)list)), (uint)newCapacity, 4);
                if (data == null) {
                    return -2147024882;
                }
                *((int*)list) = (int)data;
                *((int*)((nint)list + 8)) = newCapacity;
            }
            int* slot = (int*)(*((int*)list) + nIndex * 4);
            Module1.memmove(slot + 1, slot, (uint)((size - nIndex) * 4));
            *slot = (int)pProp;
            *((int*)((nint)list + 4)) = size + 1;
            return 0;
        }

        /// <summary>
        /// The array owns its items: each one is destroyed and freed, then the storage.
        /// </summary>
        internal static unsafe void DeleteAllDeviceItems(CDeviceItemArray* array) {
            for (int index = 0; index < Module1.GetDeviceItemCount((ATL.CDeviceItemAtlArray*)array); index++) {
                CMyDeviceItem* item = (CMyDeviceItem*)(*((int*)Module1.GetDeviceItemAt((ATL.CDeviceItemAtlArray*)array, index)));
                Module1.DeviceItemDestruct((CDeviceItem*)item);
                Module1.delete(item);
            }
            Module1.RemoveAllDeviceItems((ATL.CDeviceItemAtlArray*)array);
        }

        /// <summary>
        /// Takes the item at nIndex out of the array, moving the later ones down, then destroys and
        /// frees it.
        /// </summary>
        internal static unsafe int DeleteDeviceItemAt(CDeviceItemArray* array, int nIndex) {
            int* slot = (int*)Module1.GetDeviceItemAt((ATL.CDeviceItemAtlArray*)array, nIndex);
            CMyDeviceItem* item = (CMyDeviceItem*)(*slot);
            int size = Module1.GetDeviceItemCount((ATL.CDeviceItemAtlArray*)array);
            Module1.memmove(slot, slot + 1, (uint)((size - nIndex - 1) * 4));
            *((int*)((nint)array + 4)) = size - 1;
            Module1.DeviceItemDestruct((CDeviceItem*)item);
            Module1.delete(item);
            return 0;
        }

        /// <summary>
        /// Constructs the element in place in the slot at nIndex.
        /// </summary>
        internal static unsafe void ConstructDeviceItemAt(ATL.CDeviceItemAtlArray* array, int nIndex, CMyDeviceItem** element) {
            void* where = Module1.PlacementNewDeviceItem(4, (CMyDeviceItem**)(*((int*)array) + nIndex * 4));
            Module1.ConstructDeviceItemWrapper((ATL.CDeviceItemAtlArray.Wrapper*)where, element);
        }

        internal static unsafe void ConstructWideStringAt(ATL.CWideStringAtlArray* array, int nIndex, CWideString** element) {
            void* where = Module1.PlacementNewWideString(4, (CWideString**)(*((int*)array) + nIndex * 4));
            Module1.ConstructWideStringWrapper((ATL.CWideStringAtlArray.Wrapper*)where, element);
        }

        #endregion

        #region The branch tree

        /// <summary>
        /// Destroys a branch: everything below it, then its name.
        /// </summary>
        internal static unsafe void DestructBranch(CSASBranch* branch) {
            Module1.DeleteChildren(branch, 0);
            Module1.WideStringDestruct((CWideString*)branch);
        }

        /// <summary>
        /// Constructs a branch, the counterpart of DestructBranch: its name, its parent at 4, its branch
        /// map at 8 and its leaf map at 56.
        /// </summary>
        internal static unsafe CSASBranch* ConstructBranch(CSASBranch* branch, char* szName, CSASBranch* parent) {
            Module1.WideStringConstruct((CWideString*)branch);
            Module1.WideStringSetString((CWideString*)branch, szName);
            *((int*)((nint)branch + 4)) = (int)parent;
            Module1.ConstructBranchMap((ATL.CBranchMap*)((nint)branch + 8), 17, 0.75f, 0.25f, 2.25f, 10);
            Module1.ConstructLeafMap((ATL.CLeafMap*)((nint)branch + 56), 17, 0.75f, 0.25f, 2.25f, 10);
            return branch;
        }

        /// <summary>
        /// Adds a new child branch named szName, keyed by its name in the branch map.
        /// </summary>
        internal static unsafe CSASBranch* AddBranch(CSASBranch* branch, char* szName) {
            CSASBranch* child = Module1.ConstructBranch((CSASBranch*)Module1.@new((uint)sizeof(CSASBranch)), szName, branch);
            ATL.CBranchMap* map = (ATL.CBranchMap*)((nint)branch + 8);
            char* key = Module1.GetWideStringBuffer((CWideString*)child);
            uint hash = Module1.HashString(&key);
            ATL.CBranchMap.CNode* node = Module1.NewBranchNode(map, &key, hash % (uint)(*((int*)((nint)map + 8))), hash);
            *((int*)((nint)node + 4)) = (int)child;
            return child;
        }

        /// <summary>
        /// Adds a leaf named szName for the device item, keyed by its name in the leaf map.
        /// </summary>
        internal static unsafe int AddLeaf(CSASBranch* branch, char* szName, CDeviceItem* pDItem) {
            CSASLeaf* leaf = (CSASLeaf*)Module1.@new((uint)sizeof(CSASLeaf));
            Module1.WideStringConstruct((CWideString*)leaf);
            int hr = Module1.CreateLeaf(leaf, szName, pDItem);
            ATL.CLeafMap* map = (ATL.CLeafMap*)((nint)branch + 56);
            char* key = Module1.GetWideStringBuffer(Module1.GetLeafName(leaf));
            uint hash = Module1.HashString(&key);
            ATL.CLeafMap.CNode* node = Module1.NewLeafNode(map, &key, hash % (uint)(*((int*)((nint)map + 8))), hash);
            *((int*)((nint)node + 4)) = (int)leaf;
            return hr;
        }

        /// <summary>
        /// Destroys a leaf's name. The device item belongs to the server's item array.
        /// </summary>
        internal static unsafe void DestructLeaf(CSASLeaf* leaf) {
            Module1.WideStringDestruct((CWideString*)leaf);
        }

        /// <summary>
        /// Lists the names of the leafs that pass the name filter, the data type filter and the
        /// access rights filter (0 passes all) in this branch, or in the child branch named by
        /// szBranch. The names and their array come from OpcAlloc. S_FALSE means none passed.
        /// </summary>
        internal static unsafe int BrowseBranchLeafs(CSASBranch* branch, char* szBranch, char* szFilterCriteria, ushort vtDataTypeFilter, uint dwAccessRightsFilter, uint* pdwNumOfLeafs, char*** ppszLeafs) {
            *((int*)pdwNumOfLeafs) = 0;
            *((int*)ppszLeafs) = 0;
            if (szBranch != null) {
                // The child is looked up by name in the branch map, as its key was hashed.
                ATL.CBranchMap* branches = (ATL.CBranchMap*)((nint)branch + 8);
                char* key = szBranch;
                uint hash = Module1.HashString(&key);
                CSASBranch* child = null;
                if (*((int*)branches) != 0) {
                    int node = *((int*)(*((int*)branches) + (int)(hash % (uint)(*((int*)((nint)branches + 8))) * 4)));
                    for (; node != 0; node = *((int*)(node + 8))) {
                        if (Module1.GetBranchNodeHash((ATL.CBranchMap.CNode*)node) == hash && Module1.StringKeyEquals((char**)node, &key)) {
                            child = (CSASBranch*)(*((int*)(node + 4)));
                            break;
                        }
                    }
                }
                if (child == null) {
                    return -2147024809;
                }
                branch = child;
            }
            ATL.CLeafMap* leafs = (ATL.CLeafMap*)((nint)branch + 56);
            uint count = Module1.GetLeafMapCount(leafs);
            int* names = null;
            if (count != 0) {
                names = (int*)Module1.OpcAlloc(count * 4);
                if (names == null) {
                    return -2147024882;
                }
            }
            __POSITION* pos = null;
            for (uint bin = 0; *((int*)leafs) != 0 && bin < (uint)(*((int*)((nint)leafs + 8))) && pos == null; bin++) {
                pos = (__POSITION*)(*((int*)(*((int*)leafs) + (int)(bin * 4))));
            }
            uint found = 0;
            while (pos != null) {
                CSASLeaf* leaf = (CSASLeaf*)(*((int*)Module1.GetNextLeaf(leafs, &pos)));
                char* name = Module1.GetWideStringBuffer(Module1.GetLeafName(leaf));
                CDeviceItem* item = Module1.GetLeafDeviceItem(leaf);
                if (Module1.MatchFilter(branch, name, szFilterCriteria, 0) == 0) {
                    continue;
                }
                // The data type is the type of the item's value, at offset 12.
                if (vtDataTypeFilter != 0 && *((ushort*)((nint)item + 12)) != vtDataTypeFilter) {
                    continue;
                }
                if (dwAccessRightsFilter != 0 && (*((uint*)((nint)item + 8)) & dwAccessRightsFilter) != dwAccessRightsFilter) {
                    continue;
                }
                names[found] = (int)Module1.OpcStrDup(name);
                found = found + 1;
            }
            if (found == 0) {
                Module1.OpcFree(names);
                return 1;
            }
            *((int*)pdwNumOfLeafs) = (int)found;
            *((int*)ppszLeafs) = (int)names;
            return 0;
        }

        /// <summary>
        /// The full item ID: the names of the branches from below the root down to this one, then the
        /// item's name, joined by dots. The name must be a leaf or a child branch of this branch. The
        /// ID comes from OpcAlloc.
        /// </summary>
        internal static unsafe int BuildFullItemID(CSASBranch* branch, char* szItemDataID, char** szItemID) {
            if (szItemDataID == null || *szItemDataID == '\0') {
                return -2147024809;
            }
            char* key = szItemDataID;
            uint hash = Module1.HashString(&key);
            bool found = false;
            // The leaf map is searched first, then the branch map. Both keep the hash at 12 and the
            // key at 0 of each node, and link the bin's nodes at 8.
            for (int offset = 56; offset >= 8 && !found; offset = offset - 48) {
                int* map = (int*)((nint)branch + offset);
                if (*map == 0) {
                    continue;
                }
                int node = *((int*)(*map + (int)(hash % (uint)map[2]) * 4));
                for (; node != 0 && !found; node = *((int*)(node + 8))) {
                    found = (uint)(*((int*)(node + 12))) == hash && Module1.StringKeyEquals((char**)node, &key);
                }
            }
            if (!found) {
                return -2147024809;
            }
            PathBuffer path;
            *((char*)&path) = '\0';
            int depth = 0;
            for (CSASBranch* current = branch; *((int*)((nint)current + 4)) != 0; current = (CSASBranch*)(*((int*)((nint)current + 4)))) {
                depth = depth + 1;
            }
            fixed (char* dot = ".") {
                for (int level = depth; level > 0; level--) {
                    CSASBranch* ancestor = branch;
                    for (int step = 1; step < level; step++) {
                        ancestor = (CSASBranch*)(*((int*)((nint)ancestor + 4)));
                    }
                    // A path longer than 511 characters is refused.
                    if (Module1.AppendToPath(&path, Module1.GetWideStringBuffer((CWideString*)ancestor)) != 0 || Module1.AppendToPath(&path, dot) != 0) {
                        return -2147024809;
                    }
                }
            }
            if (Module1.AppendToPath(&path, szItemDataID) != 0) {
                return -2147024809;
            }
            *((int*)szItemID) = (int)Module1.OpcStrDup((char*)&path);
            return 0;
        }

        /// <summary>
        /// Deletes the branch's leafs and, unless fLeafsOnly is set, its child branches with all
        /// below them. Rehashing is held off while the nodes go, and the emptied maps drop their bins.
        /// </summary>
        internal static unsafe void DeleteChildren(CSASBranch* branch, int fLeafsOnly) {
            ATL.CLeafMap* leafs = (ATL.CLeafMap*)((nint)branch + 56);
            __POSITION* pos = null;
            for (uint bin = 0; *((int*)leafs) != 0 && bin < (uint)(*((int*)((nint)leafs + 8))) && pos == null; bin++) {
                pos = (__POSITION*)(*((int*)(*((int*)leafs) + (int)(bin * 4))));
            }
            Module1.DisableLeafMapRehash(leafs);
            while (pos != null) {
                // pos moves on before its node goes onto the free list.
                ATL.CLeafMap.CNode* node = (ATL.CLeafMap.CNode*)pos;
                Module1.DeleteLeaf((CSASLeaf*)(*((int*)Module1.GetNextLeaf(leafs, &pos))), 1);
                Module1.FreeLeafNode(leafs, node);
            }
            Module1.EnableLeafMapRehash(leafs);
            if (*((int*)leafs) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)leafs)));
                *((int*)leafs) = 0;
            }
            if (fLeafsOnly != 0) {
                return;
            }
            ATL.CBranchMap* branches = (ATL.CBranchMap*)((nint)branch + 8);
            pos = null;
            for (uint bin = 0; *((int*)branches) != 0 && bin < (uint)(*((int*)((nint)branches + 8))) && pos == null; bin++) {
                pos = (__POSITION*)(*((int*)(*((int*)branches) + (int)(bin * 4))));
            }
            Module1.DisableBranchMapRehash(branches);
            while (pos != null) {
                ATL.CBranchMap.CNode* node = (ATL.CBranchMap.CNode*)pos;
                Module1.DeleteBranch((CSASBranch*)(*((int*)Module1.GetNextBranch(branches, &pos))), 1);
                Module1.FreeBranchNode(branches, node);
            }
            Module1.EnableBranchMapRehash(branches);
            if (*((int*)branches) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)branches)));
                *((int*)branches) = 0;
            }
        }

        #endregion

        #region Branch map

        /// <summary>
        /// Sets up nBins bins, zeroed, when bAllocNow is set; any old bins are dropped first. The
        /// thresholds follow the new bin count. False when the bins cannot be had.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool InitBranchMapHashTable(ATL.CBranchMap* map, uint nBins, [MarshalAs(UnmanagedType.U1)] bool bAllocNow) {
            if (*((int*)map) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)map)));
                *((int*)map) = 0;
            }
            if (bAllocNow) {
                uint size;
                if (Module1.MultiplyChecked(&size, nBins, 4) < 0) {
                    return false;
                }
                void* bins = Module1.NewBuffer(size);
                if (bins == null) {
                    return false;
                }
                Module1.memset(bins, 0, size);
                *((int*)map) = (int)bins;
            }
            *((int*)((nint)map + 8)) = (int)nBins;
            Module1.UpdateBranchMapThresholds(map);
            return true;
        }

        /// <summary>
        /// The bin count that gives the optimal load for nElements, raised to a prime of at least
        /// 17. For example, 40 elements at load 0.75 give 53 bins.
        /// </summary>
        internal static unsafe uint PickBranchMapSize(ATL.CBranchMap* map, uint nElements) {
            ulong bins = (ulong)((double)nElements / (double)(*((float*)((nint)map + 12))));
            if (bins < 17) {
                bins = 17;
            }
            for (;; bins++) {
                ulong divisor = 2;
                while (divisor * divisor <= bins && bins % divisor != 0) {
                    divisor++;
                }
                if (divisor * divisor > bins) {
                    break;
                }
            }
            return (bins > uint.MaxValue) ? uint.MaxValue : (uint)bins;
        }

        /// <summary>
        /// The node after pNode: the next in its bin, else the first of a later bin, else null.
        /// </summary>
        internal static unsafe ATL.CBranchMap.CNode* FindNextBranchNode(ATL.CBranchMap* map, ATL.CBranchMap.CNode* pNode) {
            if (*((int*)((nint)pNode + 8)) != 0) {
                return (ATL.CBranchMap.CNode*)(*((int*)((nint)pNode + 8)));
            }
            uint nBins = (uint)(*((int*)((nint)map + 8)));
            for (uint bin = Module1.GetBranchNodeHash(pNode) % nBins + 1; bin < nBins; bin++) {
                int node = *((int*)(*((int*)map) + (int)(bin * 4)));
                if (node != 0) {
                    return (ATL.CBranchMap.CNode*)node;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves every node into nBins new bins. Before the first insert there are no bins, and only
        /// the bin count changes. When the new bins cannot be had, the old ones stay in use.
        /// </summary>
        internal static unsafe void RehashBranchMap(ATL.CBranchMap* map, uint nBins) {
            if (*((int*)map) == 0) {
                *((int*)((nint)map + 8)) = (int)nBins;
                Module1.UpdateBranchMapThresholds(map);
                return;
            }
            uint size;
            if (Module1.MultiplyChecked(&size, nBins, 4) < 0) {
                return;
            }
            int* bins = (int*)Module1.NewBuffer(size);
            if (bins == null) {
                return;
            }
            Module1.memset(bins, 0, size);
            int* oldBins = (int*)(*((int*)map));
            uint oldCount = (uint)(*((int*)((nint)map + 8)));
            for (uint bin = 0; bin < oldCount; bin++) {
                int node = oldBins[bin];
                while (node != 0) {
                    int next = *((int*)(node + 8));
                    uint target = Module1.GetBranchNodeHash((ATL.CBranchMap.CNode*)node) % nBins;
                    *((int*)(node + 8)) = bins[target];
                    bins[target] = node;
                    node = next;
                }
            }
            Module1.DeleteBuffer(oldBins);
            *((int*)map) = (int)bins;
            *((int*)((nint)map + 8)) = (int)nBins;
            Module1.UpdateBranchMapThresholds(map);
        }

        /// <summary>
        /// Takes a node from the free list and puts it first in bin iBin. An empty free list is filled
        /// from a new block of nBlockSize nodes. Past the grow threshold the map rehashes, unless
        /// rehashing is held off.
        /// </summary>
        internal static unsafe ATL.CBranchMap.CNode* AllocBranchNode(ATL.CBranchMap* map, char** key, uint iBin, uint nHash) {
            if (*((int*)((nint)map + 44)) == 0) {
                uint blockSize = (uint)(*((int*)((nint)map + 36)));
                uint size;
                if (Module1.MultiplyChecked(&size, blockSize, 16) < 0 || Module1.AddChecked(&size, size, 4) < 0) {
                    Module1.AtlThrow(-2147024882);
                }
                ATL.CAtlPlex* plex = (ATL.CAtlPlex*)Module1.malloc(size);
                if (plex == null) {
                    Module1.AtlThrow(-2147024882);
                }
                *((int*)plex) = *((int*)((nint)map + 40));
                *((int*)((nint)map + 40)) = (int)plex;
                // The block's nodes go onto the free list last to first, so the first is used first.
                nint free = (nint)Module1.GetPlexData(plex) + (nint)((blockSize - 1) * 16);
                for (uint index = 0; index < blockSize; index++) {
                    *((int*)(free + 8)) = *((int*)((nint)map + 44));
                    *((int*)((nint)map + 44)) = (int)free;
                    free = free - 16;
                }
            }
            ATL.CBranchMap.CNode* node = (ATL.CBranchMap.CNode*)(*((int*)((nint)map + 44)));
            *((int*)((nint)map + 44)) = *((int*)((nint)node + 8));
            Module1.ConstructBranchNode(node, key, nHash);
            *((int*)((nint)node + 4)) = 0;
            int* bin = (int*)(*((int*)map) + (int)(iBin * 4));
            *((int*)((nint)node + 8)) = *bin;
            *bin = (int)node;
            *((int*)((nint)map + 4)) = *((int*)((nint)map + 4)) + 1;
            if ((uint)(*((int*)((nint)map + 4))) > (uint)(*((int*)((nint)map + 24))) && !Module1.IsBranchMapLocked(map)) {
                Module1.RehashBranchMap(map, Module1.PickBranchMapSize(map, (uint)(*((int*)((nint)map + 4)))));
            }
            return node;
        }

        #endregion

        #region Leaf map

        // The leaf map is laid out as the branch map, with nodes of the same layout, so it runs the
        // branch map's code.

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool InitLeafMapHashTable(ATL.CLeafMap* map, uint nBins, [MarshalAs(UnmanagedType.U1)] bool bAllocNow) {
            return Module1.InitBranchMapHashTable((ATL.CBranchMap*)map, nBins, bAllocNow);
        }

        internal static unsafe uint PickLeafMapSize(ATL.CLeafMap* map, uint nElements) {
            return Module1.PickBranchMapSize((ATL.CBranchMap*)map, nElements);
        }

        internal static unsafe ATL.CLeafMap.CNode* FindNextLeafNode(ATL.CLeafMap* map, ATL.CLeafMap.CNode* pNode) {
            return (ATL.CLeafMap.CNode*)Module1.FindNextBranchNode((ATL.CBranchMap*)map, (ATL.CBranchMap.CNode*)pNode);
        }

        internal static unsafe void RehashLeafMap(ATL.CLeafMap* map, uint nBins) {
            Module1.RehashBranchMap((ATL.CBranchMap*)map, nBins);
        }

        internal static unsafe ATL.CLeafMap.CNode* AllocLeafNode(ATL.CLeafMap* map, char** key, uint iBin, uint nHash) {
            return (ATL.CLeafMap.CNode*)Module1.AllocBranchNode((ATL.CBranchMap*)map, key, iBin, nHash);
        }

        #endregion

        /// <summary>
        /// Destroys the server: stops its worker, drops the item tree and the items, then its lock,
        /// its item array and the core's handler.
        /// </summary>
        internal static unsafe void DestructDataServer(CMyDataServer* server) {
            Module1.StopWorkerThread(server);
            Module1.RemoveAllItems(server);
            Module1.DestructBranch(Module1.GetRootBranch(server));
            Module1.RWLockDestruct((CRWLock*)((nint)server + 176));
            Module1.DestructDeviceItemArray((ATL.CDeviceItemAtlArray*)((nint)server + 164));
            Module1.ServerHandlerDestruct((CServerClassHandler*)server);
        }

        /// <summary>
        /// Constructs the server, the counterpart of DestructDataServer: the core's handler initialized
        /// with the class name, the item array, the lock, no worker, the running state, the bandwidth
        /// and the root branch, which has no name.
        /// </summary>
        internal static unsafe CMyDataServer* ConstructDataServer(CMyDataServer* server, char* szServerClassID) {
            Module1.memset(server, 0, (uint)sizeof(CMyDataServer));
            Module1.ServerHandlerConstruct((CServerClassHandler*)server);
            Module1.ServerHandlerInitialize((CServerClassHandler*)server, 0, szServerClassID, 0);
            Module1.ConstructDeviceItemArray((CDeviceItemArray*)((nint)server + 164));
            Module1.RWLockConstruct((CRWLock*)((nint)server + 176));
            Module1.RWLockInitialize((CRWLock*)((nint)server + 176));
            Module1.SetServerState(server, tagOPCSERVERSTATE.OPC_STATUS_RUNNING);
            *((int*)((nint)server + 224)) = 100;
            Module1.ConstructBranch(Module1.GetRootBranch(server), null, null);
            return server;
        }

        /// <summary>
        /// Creates a device item with the plug-in's handle in the server's item array, which owns it.
        /// </summary>
        internal static unsafe int AddItem(CMyDataServer* server, uint dwAppItemHandle, char* szItemID, uint dwAccessRights, tagVARIANT* pvValue, CMyDeviceItem** ppItem) {
            CMyDeviceItem* item = (CMyDeviceItem*)Module1.@new((uint)sizeof(CMyDeviceItem));
            Module1.DeviceItemConstruct((CDeviceItem*)item);
            int hr = Module1.CreateDeviceItem(item, dwAppItemHandle, szItemID, dwAccessRights, pvValue, 1, 0, null, null, 0, null);
            *((int*)ppItem) = (int)item;
            Module1.AddDeviceItem((ATL.CDeviceItemAtlArray*)((nint)server + 164), ppItem);
            return hr;
        }

        /// <summary>
        /// The module's start, called once by the host: creates the server that OnGetServerHandler
        /// hands the core and keeps the vendor text. Gives the server's initialization result.
        /// </summary>
        internal static unsafe int OnStartServer(char* szServerClassID, char* szVendorName) {
            Module1.gVendorName = szVendorName;
            Module1.gpDataServer = Module1.ConstructDataServer((CMyDataServer*)Module1.@new((uint)sizeof(CMyDataServer)), szServerClassID);
            return Module1.GetInitFailure((CServerClassHandler*)Module1.gpDataServer);
        }

        internal static unsafe void OnStopServer() {
            Module1.DeleteDataServer(Module1.gpDataServer, 1);
            Module1.gpDataServer = null;
        }

        #region Module load and unload

        /// <summary>
        /// The module has per-process work: its process exit list.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool HasPerProcessStage() {
            return true;
        }

        /// <summary>
        /// The module has native work: it starts the C runtime.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool HasNativeStage() {
            return true;
        }

        /// <summary>
        /// Runs the per-process and native stages once in the process. The module runs in the
        /// default domain, so they run here rather than through a call into that domain.
        /// </summary>
        internal static void RunProcessStages() {
            if (!Module1.NeedsNativeInitialization()) {
                return;
            }
            if (Module1.HasPerProcessStage() && !Module1.perProcessInitialized) {
                Module1.processInitState = b.Progress.State.Started;
                Module1._initatexit_m();
                Module1.perProcessInitialized = true;
                Module1.processInitState = b.Progress.State.Completed;
            }
            if (Module1.HasNativeStage() && !Module1.nativeInitialized && Module1.__native_startup_state == __enative_startup_state.__uninitialized) {
                Module1.nativeInitState = b.Progress.State.Started;
                Module1.__native_startup_state = __enative_startup_state.__initializing;
                // The globals hold their values from the start, so nothing else runs here.
                Module1.__native_startup_state = __enative_startup_state.__initialized;
                Module1.startedRuntime = true;
                Module1.nativeInitialized = true;
                Module1.nativeInitState = b.Progress.State.Completed;
            }
        }

        /// <summary>
        /// The stages of the module's start, in order. Each names itself in the load message first.
        /// </summary>
        internal static unsafe void RunStartStages(LanguageSupport* support) {
            Module1.isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
            Module1.SetMessage((MessageHolder*)support, "The C++ module failed to load during vtable initialization.\n");
            // The module has no vtables to fix up.
            Module1.vtableInitState = b.Progress.State.Started;
            Module1.vtableInitState = b.Progress.State.Completed;
            Module1.InitializeDefaultDomain(support);
            Module1.SetMessage((MessageHolder*)support, "The C++ module failed to load during appdomain initialization.\n");
            Module1.domainInitState = b.Progress.State.Started;
            // The domain's exit list is not set up here: its pointers are typed as pointers to
            // function pointers, and Mono 6.8 aborts when it compiles _initatexit_app_domain. With
            // no list, _app_exit_callback has nothing to run.
            Module1.domainInitState = b.Progress.State.Completed;
            Module1.RegisterUnloadEvents(support);
            Module1.initialized = 1;
        }

        /// <summary>
        /// Run by the last module out: the process exit list and the C runtime's end, in the default
        /// domain, which is this one.
        /// </summary>
        internal static unsafe void ExitLastModule() {
            Module1.DefaultDomainExitCallback(null);
        }

        /// <summary>
        /// Keeps the lock object through a GCHandle, whose value is lockHandle.
        /// </summary>
        internal static unsafe void SetLockObject(object value) {
            Module1.lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
        }

        internal static object GetLockObject() {
            ValueType handle = Module1.GetLockHandle();
            if (handle == null) {
                return null;
            }
            return ((GCHandle)handle).Target;
        }

        internal static unsafe void FreeLockHandle() {
            ValueType handle = Module1.GetLockHandle();
            if (handle != null) {
                ((GCHandle)handle).Free();
                Module1.lockHandle = null;
            }
        }

        /// <summary>
        /// Runs the domain's exit list, the last registered first, then frees it and gives back its
        /// lock reference. A list that was never set up (size 0) is left alone.
        /// </summary>
        internal static unsafe void _app_exit_callback() {
            if (Module1.__exit_list_size_app_domain == 0) {
                return;
            }
            RunDomainExitList();
            Module1.ReleaseLock();

            // The list's pointers are typed as pointers to function pointers, which Mono 6.8 cannot
            // compile. In a method of its own, the walk is compiled only when a list exists.
            [MethodImpl(MethodImplOptions.NoInlining)]
            static void RunDomainExitList() {
                int* begin = (int*)Module1.DecodePointer(Module1.__onexitbegin_app_domain);
                int* end = (int*)Module1.DecodePointer(Module1.__onexitend_app_domain);
                Module1.RunExitList(begin, end);
                Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1._encoded_null();
                Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
                Module1.__exit_list_size_app_domain = 0;
            }
        }

        /// <summary>
        /// Runs the process exit list the same way.
        /// </summary>
        internal static unsafe void _exit_callback() {
            if (Module1.__exit_list_size == 0) {
                return;
            }
            Module1.RunExitList((int*)Module1.DecodePointer(Module1.__onexitbegin), (int*)Module1.DecodePointer(Module1.__onexitend));
            Module1.__onexitbegin = Module1._encoded_null();
            Module1.__onexitend = Module1.__onexitbegin;
            Module1.__exit_list_size = 0;
            Module1.ReleaseLock();
        }

        /// <summary>
        /// Calls the entries from end back to begin, then frees the list. Entries are 4-byte
        /// function pointers, as _atexit_helper writes them.
        /// </summary>
        private static unsafe void RunExitList(int* begin, int* end) {
            while (end > begin) {
                end--;
                delegate*<void> func = (delegate*<void>)(void*)(*end);
                if (func != null) {
                    func();
                }
            }
            Marshal.FreeHGlobal(new IntPtr(begin));
        }

        #endregion
    }
}
