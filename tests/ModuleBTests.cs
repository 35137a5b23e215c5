/*
 * Drives module b's Module1 entry points the way the OPC core does, then checks what they return
 * and write. ModuleBCore copies strings into the module's C runtime, starts a server, creates
 * items and packs refresh lists. ModuleBServerTests covers connect, status, attach and refresh,
 * browsing and the hash maps, while ModuleBHelperTests covers strings, the tokenizer, HRESULTs,
 * checked arithmetic, the registry and logging. Both classes share the module's static state,
 * which includes the started server and gdwBrowseMode, so they run in one non-parallel collection,
 * and every server test ends with OnStopServer so the next one can start its own server.
 */
using System;
using Xunit;

namespace Tests
{
    // Inside the namespace, so that b's Module1 is found before part 003's.
    using b;
    using ATL = b.ATL;

    /// <summary>
    /// Does the OPC core's part as examples/ModuleBCore does: strings come from the module's C
    /// runtime (the stand-in in stubs/ModuleBHost), so they lie where its 32-bit fields reach.
    /// </summary>
    internal static unsafe class ModuleBCore
    {
        /// <summary>
        /// The managed string is pinned only while OpcStrDup copies it, and the returned pointer is
        /// the module's copy, so it stays valid after the string is unpinned.
        /// </summary>
        public static char* Wide(string text)
        {
            fixed (char* value = text)
                return Module1.OpcStrDup(value);
        }

        /// <summary>
        /// Takes a 32-bit pointer as the module stores it and reads a null-terminated UTF-16 string
        /// from it; zero gives null.
        /// </summary>
        public static string Text(int pointer)
        {
            return pointer == 0 ? null : new string((char*)pointer);
        }

        /// <summary>
        /// Reads raw Int32 fields at a byte offset, such as the server's item array at 164 or a
        /// branch's map at 8.
        /// </summary>
        public static int* At(void* record, int offset)
        {
            return (int*)((byte*)record + offset);
        }

        /// <summary>
        /// Starts the module and gets its server as the core does.
        /// </summary>
        public static CMyDataServer* Start(string className)
        {
            Assert.Equal(0, Module1.OnStartServer(Wide(className), Wide("Tests vendor")));
            return (CMyDataServer*)Module1.OnGetServerHandler(Wide("Any class"));
        }

        /// <summary>
        /// A VT_I4 item with the plug-in's handle, added by the module and, when a branch is given,
        /// as a leaf of it.
        /// </summary>
        public static CMyDeviceItem* CreateItem(CMyDataServer* server, CSASBranch* branch, string name, uint handle, uint accessRights)
        {
            tagVARIANT value;
            // Zeroing the whole variant first leaves only the type tag to set: 3 is VT_I4 in the
            // COM variant types.
            Module1.memset(&value, 0, (uint)sizeof(tagVARIANT));
            *(ushort*)&value = 3;
            // The out slot is an Int32, matching the module's 32-bit pointer fields.
            int item = 0;
            Assert.Equal(0, Module1.AddItem(server, handle, Wide(name), accessRights, &value, (CMyDeviceItem**)&item));
            if (branch != null)
                Assert.Equal(0, Module1.AddLeaf(branch, Wide(name), (CDeviceItem*)item));
            return (CMyDeviceItem*)item;
        }

        public static int Refresh(CMyDataServer* server, CMyDeviceItem** items, int count, int* errors)
        {
            // Copies the item pointers into a stack list of Int32 entries, the form
            // OnRefreshInputCache takes. The result is expected to be 0 when every item refreshed
            // and 1 when any failed.
            int* list = stackalloc int[count];
            for (int index = 0; index < count; index++)
                list[index] = (int)items[index];
            return Module1.OnRefreshInputCache(server, 0, (uint)count, (CDeviceItem**)list, errors);
        }
    }

    /// <summary>
    /// Disabling parallelization keeps the two test classes from running against the module's
    /// shared state at the same time.
    /// </summary>
    [CollectionDefinition("ModuleB", DisableParallelization = true)]
    public class ModuleBCollection
    {
    }

    /// <summary>
    /// The handlers the OPC core calls, through the module as the core joins it.
    /// </summary>
    [Collection("ModuleB")]
    public unsafe class ModuleBServerTests
    {
        /// <summary>
        /// The standard COM failure codes, plus OPC's invalid-handle code, as the module returns
        /// them.
        /// </summary>
        const int E_FAIL = unchecked((int)0x80004005);
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        const int OPC_E_INVALIDHANDLE = unchecked((int)0xC0040001);

        [Fact]
        public void ClientConnectHandsOutTheRootBranchAndDisconnectGoesThroughThePlugin()
        {
            CMyDataServer* server = ModuleBCore.Start("Tests.Connect");
            int customData = 0;
            // The client's custom data comes back as the root branch pointer, as the next
            // assertion checks.
            Assert.Equal(0, Module1.OnClientConnect(server, (void**)&customData));
            Assert.Equal((int)Module1.GetRootBranch(server), customData);
            Assert.Equal(0, Module1.OnClientDisconnect(server, (void**)&customData));
            // The plug-in refuses a disconnect with no client left, and the module passes that on.
            Assert.Equal(E_UNEXPECTED, Module1.OnClientDisconnect(server, (void**)&customData));
            Module1.OnStopServer();
        }

        [Fact]
        public void StartHandsTheCoreOneRunningServerWithTheVendorAndStopTakesItBack()
        {
            // Looking up the same class name that was started is expected to give a non-null
            // server.
            Assert.Equal(0, Module1.OnStartServer(ModuleBCore.Wide("Tests.Status"), ModuleBCore.Wide("Tests vendor")));
            CMyDataServer* server = (CMyDataServer*)Module1.OnGetServerHandler(ModuleBCore.Wide("Tests.Status"));
            Assert.True(server != null);
            uint bandWidth = 0;
            tagOPCSERVERSTATE state = 0;
            int vendor = 0;
            // The vendor string comes back as a 32-bit pointer into the module's memory, read with
            // ModuleBCore.Text.
            Assert.Equal(0, Module1.GetServerStatus(server, &bandWidth, &state, (char**)&vendor));
            Assert.Equal(100u, bandWidth);
            Assert.Equal(tagOPCSERVERSTATE.OPC_STATUS_RUNNING, state);
            Assert.Equal("Tests vendor", ModuleBCore.Text(vendor));
            Module1.OnStopServer();
            // After stopping, a lookup of the same class name gives null.
            Assert.True(Module1.OnGetServerHandler(ModuleBCore.Wide("Tests.Status")) == null);
        }

        [Fact]
        public void ServerStatusFailsAndLeavesOutputsWhenInitializationFailed()
        {
            // A null class name is refused with E_INVALIDARG, so the server that is fetched next
            // never finished initializing.
            Assert.Equal(E_INVALIDARG, Module1.OnStartServer(null, ModuleBCore.Wide("Tests vendor")));
            CMyDataServer* server = (CMyDataServer*)Module1.OnGetServerHandler(null);
            // Each output is seeded with 7, so that a failed status call can be shown to write
            // nothing.
            uint bandWidth = 7;
            tagOPCSERVERSTATE state = (tagOPCSERVERSTATE)7;
            int vendor = 7;
            Assert.Equal(E_FAIL, Module1.GetServerStatus(server, &bandWidth, &state, (char**)&vendor));
            Assert.Equal(7u, bandWidth);
            Assert.Equal(7, (int)state);
            Assert.Equal(7, vendor);
            // Stopping is still needed to reset the module for the next test.
            Module1.OnStopServer();
        }

        [Fact]
        public void PluginHearsOfAnItemOnlyOnFirstAttachAndLastDetach()
        {
            CMyDataServer* server = ModuleBCore.Start("Tests.Attach");
            CMyDeviceItem* item = ModuleBCore.CreateItem(server, null, "Attach.Item", 1301, 1);
            int error = 0;
            // Trace: two attaches then one detach leave one attachment, so the refresh still
            // succeeds. The second detach drops the count to zero, the plug-in forgets the handle,
            // and the refresh then returns 1 with OPC_E_INVALIDHANDLE.
            Assert.Equal(0, Module1.AttachDeviceItem(item));
            Assert.Equal(0, Module1.AttachDeviceItem(item));
            Assert.Equal(0, Module1.DetachDeviceItem(item));
            Assert.Equal(0, ModuleBCore.Refresh(server, &item, 1, &error));
            Assert.Equal(0, Module1.DetachDeviceItem(item));
            Assert.Equal(1, ModuleBCore.Refresh(server, &item, 1, &error));
            Assert.Equal(OPC_E_INVALIDHANDLE, error);
            // A detach with no attach left fails in the core.
            Assert.Equal(E_FAIL, Module1.DetachDeviceItem(item));
            Module1.OnStopServer();
        }

        [Fact]
        public void ItemArrayGrowsFindsRemovesAndRemoveAllEmptiesIt()
        {
            CMyDataServer* server = ModuleBCore.Start("Tests.Array");
            // The server's item array lies at byte 164 of the server record.
            ATL.CDeviceItemAtlArray* array = (ATL.CDeviceItemAtlArray*)ModuleBCore.At(server, 164);
            CSASBranch* branch = Module1.AddBranch(Module1.GetRootBranch(server), ModuleBCore.Wide("Array"));
            CMyDeviceItem* first = ModuleBCore.CreateItem(server, branch, "First", 1401, 1);
            CMyDeviceItem* second = ModuleBCore.CreateItem(server, branch, "Second", 1402, 1);
            CMyDeviceItem* third = ModuleBCore.CreateItem(server, branch, "Third", 1403, 1);
            Assert.Equal(3, Module1.GetDeviceItemCount(array));
            // With a count of 3, the Int32 at offset 8 of the array is expected to read 4.
            Assert.Equal(4, *ModuleBCore.At(array, 8));
            // The slot holds the second item's pointer as an Int32, which Find and Remove take by
            // address.
            int slot = (int)second;
            Assert.Equal(1, Module1.FindDeviceItem(array, (CMyDeviceItem**)&slot));
            Assert.Equal(0, Module1.RemoveDeviceItem((CDeviceItemArray*)array, (CMyDeviceItem**)&slot));
            Assert.Equal(2, Module1.GetDeviceItemCount(array));
            // Removing index 1 shifts the third item down into index 1, and a second Find then
            // gives -1.
            Assert.Equal((int)third, *(int*)Module1.GetDeviceItemAt(array, 1));
            Assert.Equal(-1, Module1.FindDeviceItem(array, (CMyDeviceItem**)&slot));
            // An item that is not in the array is no error.
            Assert.Equal(0, Module1.RemoveDeviceItem((CDeviceItemArray*)array, (CMyDeviceItem**)&slot));
            // RemoveAllItems empties the item array and also the root branch's map at offset 8, so
            // the Array branch goes too.
            Assert.Equal(0, Module1.RemoveAllItems(server));
            Assert.Equal(0, Module1.GetDeviceItemCount(array));
            Assert.True(Module1.IsBranchMapEmpty((ATL.CBranchMap*)ModuleBCore.At(Module1.GetRootBranch(server), 8)));
            Module1.OnStopServer();
        }

        [Fact]
        public void RefreshPacksTheHandlesAndWritesThePluginsErrorToEachItem()
        {
            CMyDataServer* server = ModuleBCore.Start("Tests.Refresh");
            CMyDeviceItem* known = ModuleBCore.CreateItem(server, null, "Refresh.Known", 1501, 1);
            CMyDeviceItem* unknown = ModuleBCore.CreateItem(server, null, "Refresh.Unknown", 1502, 1);
            Module1.AttachDeviceItem(known);
            CMyDeviceItem** items = stackalloc CMyDeviceItem*[3];
            int* errors = stackalloc int[3];
            items[0] = known;
            items[1] = null;
            items[2] = known;
            // The null entry is skipped, and the same attached item may appear twice; the
            // following call checks that a count of 0 with null arrays also succeeds.
            Assert.Equal(0, ModuleBCore.Refresh(server, items, 3, errors));
            Assert.Equal(0, Module1.OnRefreshInputCache(server, 0, 0, null, null));
            items[2] = unknown;
            // The errors are seeded with 5. Once the unattached item fails, every non-null entry
            // gets the plug-in's OPC_E_INVALIDHANDLE, including the attached one, while the null
            // entry keeps its 5.
            errors[0] = errors[1] = errors[2] = 5;
            Assert.Equal(1, ModuleBCore.Refresh(server, items, 3, errors));
            Assert.Equal(OPC_E_INVALIDHANDLE, errors[0]);
            Assert.Equal(5, errors[1]);
            Assert.Equal(OPC_E_INVALIDHANDLE, errors[2]);
            Module1.DetachDeviceItem(known);
            Module1.OnStopServer();
        }

        [Fact]
        public void FullItemIdComesFromTheBranchTreeInModeZeroAndFromThePluginOtherwise()
        {
            CMyDataServer* server = ModuleBCore.Start("Tests.Browse");
            CSASBranch* plant = Module1.AddBranch(Module1.GetRootBranch(server), ModuleBCore.Wide("Plant"));
            CSASBranch* boiler = Module1.AddBranch(plant, ModuleBCore.Wide("Boiler"));
            ModuleBCore.CreateItem(server, boiler, "Temperature", 1601, 1);
            // The browse position is the branch pointer as an Int32, passed by address.
            int position = (int)boiler;
            int itemID = 0;
            // In browse mode 0 the given path is ignored and the ID is built from the branch tree,
            // joined with dots, from the branch at the position.
            Assert.Equal(0, Module1.GetFullItemID(server, ModuleBCore.Wide("Somewhere"), ModuleBCore.Wide("Temperature"), (char**)&itemID, (void**)&position));
            Assert.Equal("Plant.Boiler.Temperature", ModuleBCore.Text(itemID));
            position = (int)plant;
            Assert.Equal(0, Module1.GetFullItemID(server, null, ModuleBCore.Wide("Boiler"), (char**)&itemID, (void**)&position));
            Assert.Equal("Plant.Boiler", ModuleBCore.Text(itemID));
            // Temperature is not a direct child of Plant, so it is refused.
            Assert.Equal(E_INVALIDARG, Module1.GetFullItemID(server, null, ModuleBCore.Wide("Temperature"), (char**)&itemID, (void**)&position));
            // gdwBrowseMode is static module state, so the finally block restores mode 0 for the
            // other tests. In mode 1 the ID is the given path and name joined by the plug-in.
            Module1.gdwBrowseMode = 1;
            try
            {
                Assert.Equal(0, Module1.GetFullItemID(server, ModuleBCore.Wide("Somewhere"), ModuleBCore.Wide("Temperature"), (char**)&itemID, (void**)&position));
                Assert.Equal("Somewhere.Temperature", ModuleBCore.Text(itemID));
            }
            finally
            {
                Module1.gdwBrowseMode = 0;
            }
            Module1.OnStopServer();
        }

        [Fact]
        public void BrowseLeafsKeepsOnlyTheLeafsPassingNameTypeAndAccessFilters()
        {
            CMyDataServer* server = ModuleBCore.Start("Tests.Filter");
            CSASBranch* branch = Module1.AddBranch(Module1.GetRootBranch(server), ModuleBCore.Wide("Tank"));
            ModuleBCore.CreateItem(server, branch, "Level1", 1701, 1);
            ModuleBCore.CreateItem(server, branch, "level2", 1702, 3);
            ModuleBCore.CreateItem(server, branch, "Valve", 1703, 3);
            uint count;
            int names = 0;
            // LEVEL# matches Level1 and level2, so name matching ignores case and # stands for one
            // digit; Valve is left out.
            Assert.Equal(0, Module1.BrowseLeafs(branch, ModuleBCore.Wide("LEVEL#"), 0, 0, &count, (char***)&names));
            Assert.Equal(2u, count);
            // The bracket [!l] excludes any first letter l in either case, leaving only Valve.
            Assert.Equal(0, Module1.BrowseLeafs(branch, ModuleBCore.Wide("[!l]*"), 0, 0, &count, (char***)&names));
            Assert.Equal("Valve", ModuleBCore.Text(((int*)names)[0]));
            // With type 3 (VT_I4) and access mask 2, Level1 with rights 1 drops out, and the two
            // items with rights 3 remain.
            Assert.Equal(0, Module1.BrowseLeafs(branch, ModuleBCore.Wide("*"), 3, 2, &count, (char***)&names));
            Assert.Equal(2u, count);
            // An empty filter keeps all three leaves.
            Assert.Equal(0, Module1.BrowseLeafs(branch, ModuleBCore.Wide(""), 0, 0, &count, (char***)&names));
            Assert.Equal(3u, count);
            // No item has type 5, so the result is 1 with a count of 0.
            Assert.Equal(1, Module1.BrowseLeafs(branch, ModuleBCore.Wide("*"), 5, 0, &count, (char***)&names));
            Assert.Equal(0u, count);
            Module1.OnStopServer();
        }

        [Fact]
        public void MapsGrowPastTheirThresholdAndStillFindEveryKey()
        {
            CMyDataServer* server = ModuleBCore.Start("Tests.Map");
            CSASBranch* root = Module1.GetRootBranch(server);
            ATL.CBranchMap* map = (ATL.CBranchMap*)ModuleBCore.At(root, 8);
            Assert.Equal(38, *ModuleBCore.At(map, 24));
            Assert.Equal(0, *ModuleBCore.At(map, 28));
            for (int index = 0; index < 39; index++)
                Module1.AddBranch(root, ModuleBCore.Wide("Branch" + index));
            Assert.Equal(39u, Module1.GetBranchMapCount(map));
            // 39 nodes at load 0.75 need 52 bins, raised to the prime 53.
            Assert.Equal(53, *ModuleBCore.At(map, 8));
            Assert.Equal(119, *ModuleBCore.At(map, 24));
            int position = (int)root;
            int itemID = 0;
            // Every one of the 39 keys must still resolve from the root after the map grows.
            for (int index = 0; index < 39; index++)
                Assert.Equal(0, Module1.GetFullItemID(server, null, ModuleBCore.Wide("Branch" + index), (char**)&itemID, (void**)&position));
            int visited = 0;
            __POSITION* pos = null;
            // The Int32 at offset 0 of the map points to the bin table; the loop finds the first
            // non-empty bin, and GetNextBranch then walks every node across the bins until pos
            // becomes null.
            for (int bin = 0; bin < 53 && pos == null; bin++)
                pos = (__POSITION*)((int*)*(int*)map)[bin];
            while (pos != null)
            {
                Module1.GetNextBranch(map, &pos);
                visited++;
            }
            Assert.Equal(39, visited);
            char* key = ModuleBCore.Wide("ab");
            // 3299 fits h = h*33 + c starting from 0: 'a' gives 97, then 97*33 + 98 = 3299.
            Assert.Equal(3299u, Module1.HashString(&key));
            Module1.OnStopServer();
            // Hashing through a null string pointer is expected to throw.
            Assert.ThrowsAny<Exception>(() => { char* none = null; Module1.HashString(&none); });
        }
    }

    /// <summary>
    /// The module's helpers: strings, the tokenizer, HRESULTs, checked arithmetic, the
    /// registry and logging.
    /// </summary>
    [Collection("ModuleB")]
    public unsafe class ModuleBHelperTests
    {
        static string Text(COpcString* str)
        {
            return ModuleBCore.Text((int)Module1.GetWideString(str));
        }

        [Fact]
        public void StringsAppendCompareFindAndConvert()
        {
            COpcString text;
            COpcString other;
            COpcString empty;
            // The three constructor overloads build from wide characters, as a copy of another
            // string, and empty.
            Module1.ConstructString(&text, ModuleBCore.Wide("abcab"));
            Module1.ConstructString(&other, &text);
            Module1.ConstructString(&empty);
            Assert.Equal(0, Module1.CompareString(&text, &other));
            Assert.Equal(5u, Module1.GetLength(&text));
            // Appending a string to itself doubles it, while other keeps abcab, so the copy does
            // not share text with the original.
            Module1.AppendString(&text, &text);
            Assert.Equal("abcababcab", Text(&text));
            Assert.Equal("abcab", Text(&other));
            Assert.True(Module1.CompareString(&text, &other) > 0);
            // An empty string compares below a non-empty one, giving -1, and 1 the other way
            // round.
            Assert.Equal(-1, Module1.CompareString(&empty, &other));
            Assert.Equal(1, Module1.CompareString(&other, &empty));
            Assert.Equal(0, Module1.FindString(&other, ModuleBCore.Wide("ab")));
            // Reverse search finds the last ab at index 3, and a needle longer than the text gives
            // -1.
            Assert.Equal(3, Module1.ReverseFindString(&other, ModuleBCore.Wide("ab")));
            Assert.Equal(-1, Module1.FindString(&other, ModuleBCore.Wide("abcabc")));
            Module1.DestructString(&other);
            Assert.Equal("abcababcab", Text(&text));

            COpcString accented;
            Module1.ConstructString(&accented, ModuleBCore.Wide("Grüße €"));
            // The ANSI form is expected to match the UTF-8 bytes of the text exactly, with strlen
            // counting bytes, and constructing from it reads it back as UTF-8.
            sbyte* ansi = Module1.GetAnsiString(&accented);
            byte[] expected = System.Text.Encoding.UTF8.GetBytes("Grüße €");
            Assert.Equal((uint)expected.Length, Module1.strlen(ansi));
            for (int index = 0; index < expected.Length; index++)
                Assert.Equal(expected[index], (byte)ansi[index]);
            COpcString back;
            Module1.ConstructString(&back, ansi);
            Assert.Equal("Grüße €", Text(&back));
            // An empty wide string converted with length -1 gives null.
            Assert.True(Module1.ToAnsi(ModuleBCore.Wide(""), -1) == null);
            Module1.DestructString(&back);
            Module1.DestructString(&accented);
            Module1.DestructString(&text);
        }

        [Fact]
        public void TokenizerReadsLiteralsAndDelimitedTokens()
        {
            COpcTextReader reader;
            Module1.ConstructReader(&reader, ModuleBCore.Wide("  Read x,y"), uint.MaxValue);
            COpcText token;
            // COpcText holds four COpcString members at offsets 0, 8, 20 and 32, and each is
            // constructed before use. The test sets the literal at 20 and the delimiters at 32.
            Module1.ConstructString((COpcString*)&token);
            Module1.ConstructString((COpcString*)((byte*)&token + 8));
            Module1.ConstructString((COpcString*)((byte*)&token + 20));
            Module1.ConstructString((COpcString*)((byte*)&token + 32));

            // A literal is matched at the start, past leading whitespace, ignoring case when asked.
            Module1.InitText(&token, COpcText.Type.Literal);
            Module1.SetString((COpcString*)((byte*)&token + 20), ModuleBCore.Wide("READ"));
            // The match is case-sensitive at first, so READ fails. Setting the byte at 26 to 1
            // lets the same literal match Read.
            Assert.False(Module1.GetNextToken(&reader, &token));
            *((byte*)&token + 26) = 1;
            Assert.True(Module1.GetNextToken(&reader, &token));
            Assert.Equal("Read", Text(Module1.AsString(&token)));
            // In "  Read x,y" the token covers indices 2 to 5, so GetEnd gives the index of its
            // last character.
            Assert.Equal(5u, Module1.GetEnd(&token));
            Module1.SetString((COpcString*)((byte*)&token + 20), ModuleBCore.Wide("x"));
            Assert.False(Module1.GetNextToken(&reader, &token));

            // A delimited read stops before the delimiter and keeps it.
            Module1.InitText(&token, COpcText.Type.Delimited);
            Module1.SetString((COpcString*)((byte*)&token + 32), ModuleBCore.Wide(","));
            // Index 7 is x; the read stops at the comma at 8 and reports it as the delimiter.
            Module1.SetStart(&token, 7);
            Assert.True(Module1.GetNextToken(&reader, &token));
            Assert.Equal("x", Text(Module1.AsString(&token)));
            Assert.Equal(',', Module1.GetDelimChar(&token));
            // End of data ends a token only where it counts as a delimiter.
            Module1.SetStart(&token, 9);
            Assert.False(Module1.GetNextToken(&reader, &token));
            Assert.True(Module1.IsEof(&token));
            Module1.SetEofDelim(&token, true);
            Assert.True(Module1.GetNextToken(&reader, &token));
            Assert.Equal("y", Text(Module1.AsString(&token)));
            Module1.ResetText(&token);
            Module1.DestructReader(&reader);
        }

        [Fact]
        public void HresultsAndCheckedArithmeticReportOverflow()
        {
            const int overflow = unchecked((int)0x80070216);
            // Win32 code 534 maps to 0x80070000 | 0x216; zero stays 0, and a value already an
            // HRESULT passes through unchanged.
            Assert.Equal(overflow, Module1.HRESULT_FROM_WIN32(534));
            Assert.Equal(0, Module1.HRESULT_FROM_WIN32(0));
            Assert.Equal(unchecked((int)0x80004005), Module1.HRESULT_FROM_WIN32(0x80004005));
            uint result = 9;
            // 65536 * 65536 = 2^32 overflows and leaves result at 9; 65536 * 65535 = 4294901760
            // fits. The sums work the same way: (MaxValue - 10) + 11 overflows and + 10 gives
            // MaxValue.
            Assert.Equal(overflow, Module1.MultiplyChecked(&result, 65536, 65536));
            Assert.Equal(9u, result);
            Assert.Equal(0, Module1.MultiplyChecked(&result, 65536, 65535));
            Assert.Equal(4294901760u, result);
            Assert.Equal(overflow, Module1.AddChecked(&result, uint.MaxValue - 10, 11));
            Assert.Equal(4294901760u, result);
            Assert.Equal(0, Module1.AddChecked(&result, uint.MaxValue - 10, 10));
            Assert.Equal(uint.MaxValue, result);
        }

        [Fact]
        public void RegistryKeepsStringValuesWithTheirTerminator()
        {
            ATL.CRegKey key;
            Module1.ConstructRegKey(&key, null);
            int handle = 0;
            // 0x80000001 is HKEY_CURRENT_USER and 0x20006 is KEY_WRITE. The missing key gives 2,
            // after which the key is given the Software handle directly.
            Assert.Equal(0, Module1.RegOpenKeyExW((HKEY__*)unchecked((int)0x80000001), ModuleBCore.Wide("Software"), 0, 0x20006, (HKEY__**)&handle));
            Assert.Equal(2, Module1.RegOpenKeyExW((HKEY__*)unchecked((int)0x80000001), ModuleBCore.Wide("Missing"), 0, 0x20006, (HKEY__**)&key));
            *(int*)&key = handle;
            char* name = ModuleBCore.Wide("Vendor");
            // Type 1 is REG_SZ; a null value is refused with 13.
            Assert.Equal(0, Module1.SetRegStringValue(&key, name, ModuleBCore.Wide("abc"), 1));
            Assert.Equal(13, Module1.SetRegStringValue(&key, name, null, 1));
            uint type = 0;
            uint size = 16;
            char* data = stackalloc char[8];
            // The value name is looked up ignoring case. A size of 8 bytes is three UTF-16
            // characters plus the terminator.
            Assert.Equal(0, Module1.RegQueryValueExW((HKEY__*)handle, ModuleBCore.Wide("VENDOR"), null, &type, (byte*)data, &size));
            Assert.Equal(1u, type);
            Assert.Equal(8u, size);
            Assert.Equal("abc", new string(data));
            // Closing zeroes the stored handle, and closing again with a zero handle still returns
            // 0.
            Assert.Equal(0, Module1.CloseRegKey(&key));
            Assert.Equal(0, *(int*)&key);
            Assert.Equal(0, Module1.CloseRegKey(&key));
        }

        [Fact]
        public void LogReachesThePluginOnlyWhileEnabled()
        {
            sbyte* message = Module1.ToAnsi(ModuleBCore.Wide("started"), -1);
            Assert.Equal(0, Module1.LogEnable(false));
            // While logging is disabled, Log returns 1; once enabled, it returns 0. The test turns
            // logging off again at the end for the other tests.
            Assert.Equal(1, Module1.Log(2, message));
            Assert.Equal(0, Module1.LogEnable(true));
            Assert.Equal(0, Module1.Log(2, message));
            Module1.LogEnable(false);
        }
    }
}
