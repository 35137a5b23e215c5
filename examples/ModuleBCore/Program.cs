namespace ModuleBCore {
    using System;
    using b;
    using ATL = b.ATL;

    /// <summary>
    /// Does the OPC server core's part for module b: creates the data server as the core does, then
    /// drives the module's handlers as a client's requests would, and prints what each returned.
    /// Records are allocated with the module's own C runtime, so they lie where its 32-bit fields
    /// reach.
    /// </summary>
    internal static unsafe class Program {

        private static int Main() {
            CMyDataServer* server = Program.CreateServer();
            CSASBranch* root = Module1.GetRootBranch(server);
            Module1.gpDataServer = server;

            // The client's custom data is its browse position, a 32-bit field.
            int position = 0;
            Program.Print("connect", Module1.OnClientConnect(server, (void**)&position));
            Console.WriteLine("  browse position is the root branch: {0}", position == (int)root);

            uint bandWidth;
            tagOPCSERVERSTATE state;
            int vendor = 0;
            Program.Print("status", Module1.GetServerStatus(server, &bandWidth, &state, (char**)&vendor));
            Console.WriteLine("  bandwidth {0}, state {1}, vendor {2}", bandWidth, (int)state, new string((char*)vendor));

            CSASBranch* boiler = Program.AddBranch(root, "Boiler");
            CMyDeviceItem* temperature = Program.CreateItem(server, boiler, "Temperature", 1, 1);
            CMyDeviceItem* pressure = Program.CreateItem(server, boiler, "Pressure", 2, 3);
            Program.Print("attach Boiler.Temperature", Module1.AttachDeviceItem(temperature));
            Program.Print("attach Boiler.Pressure", Module1.AttachDeviceItem(pressure));

            int* items = stackalloc int[2];
            int* errors = stackalloc int[2];
            items[0] = (int)temperature;
            items[1] = (int)pressure;
            Program.Print("refresh both", Module1.OnRefreshInputCache(server, 0, 2, (CDeviceItem**)items, errors));

            int itemID = 0;
            Program.Print("full ID of Boiler from the root", Module1.GetFullItemID(server, Program.Wide(""), Program.Wide("Boiler"), (char**)&itemID, (void**)&position));
            Console.WriteLine("  {0}", new string((char*)itemID));
            position = (int)boiler;
            Program.Print("full ID of Pressure in Boiler", Module1.GetFullItemID(server, Program.Wide("Boiler"), Program.Wide("Pressure"), (char**)&itemID, (void**)&position));
            Console.WriteLine("  {0}", new string((char*)itemID));

            uint count;
            int names = 0;
            Program.Print("browse leafs of Boiler matching \"P*\"", Module1.BrowseLeafs(boiler, Program.Wide("P*"), 0, 0, &count, (char***)&names));
            for (uint index = 0; index < count; index++) {
                Console.WriteLine("  {0}", new string((char*)((int*)names)[index]));
            }

            Program.Print("detach Boiler.Temperature", Module1.DetachDeviceItem(temperature));
            Program.Print("detach Boiler.Pressure", Module1.DetachDeviceItem(pressure));
            Program.Print("refresh both after detaching", Module1.OnRefreshInputCache(server, 0, 2, (CDeviceItem**)items, errors));
            Console.WriteLine("  errors 0x{0:X8} 0x{1:X8}", errors[0], errors[1]);
            Program.Print("disconnect", Module1.OnClientDisconnect(server, (void**)&position));

            Module1.DeleteDataServer(server, 1);
            Module1.gpDataServer = null;
            return 0;
        }

        private static void Print(string step, int hr) {
            Console.WriteLine("{0}: 0x{1:X8}", step, hr);
        }

        private static char* Wide(string text) {
            char* result = (char*)Module1.OpcAlloc((uint)((text.Length + 1) * 2));
            for (int index = 0; index < text.Length; index++) {
                result[index] = text[index];
            }
            result[text.Length] = '\0';
            return result;
        }

        /// <summary>
        /// The core's handler, the item array at 164, the lock at 176, no worker (208, 212), the
        /// state at 216, the bandwidth at 224, and the root branch at 228.
        /// </summary>
        private static CMyDataServer* CreateServer() {
            CMyDataServer* server = (CMyDataServer*)Module1.@new((uint)sizeof(CMyDataServer));
            Module1.memset(server, 0, (uint)sizeof(CMyDataServer));
            Module1.ServerHandlerConstruct((CServerClassHandler*)server);
            Program.Print("initialize the server handler", Module1.ServerHandlerInitialize((CServerClassHandler*)server, 0, Program.Wide("ModuleBCore.DataServer"), 0));
            Module1.ConstructDeviceItemArray((dp*)((nint)server + 164));
            Module1.RWLockConstruct((CRWLock*)((nint)server + 176));
            Module1.RWLockInitialize((CRWLock*)((nint)server + 176));
            // OPC_STATUS_RUNNING.
            Module1.SetServerState(server, (tagOPCSERVERSTATE)1);
            *((int*)((nint)server + 224)) = 100;
            Module1.gVendorName = Program.Wide("ModuleBCore example");
            Program.ConstructBranch(Module1.GetRootBranch(server), "", null);
            return server;
        }

        /// <summary>
        /// A branch: its name at 0, its parent at 4, its branch map at 8 and its leaf map at 56.
        /// </summary>
        private static void ConstructBranch(CSASBranch* branch, string name, CSASBranch* parent) {
            Module1.WideStringConstruct((CWideString*)branch);
            Module1.WideStringSetString((CWideString*)branch, Program.Wide(name));
            *((int*)((nint)branch + 4)) = (int)parent;
            Module1.ConstructBranchMap((ATL.dv*)((nint)branch + 8), 17, 0.75f, 0.25f, 2.25f, 10);
            Module1.ConstructLeafMap((ATL.dw*)((nint)branch + 56), 17, 0.75f, 0.25f, 2.25f, 10);
        }

        private static CSASBranch* AddBranch(CSASBranch* parent, string name) {
            CSASBranch* branch = (CSASBranch*)Module1.@new((uint)sizeof(CSASBranch));
            Program.ConstructBranch(branch, name, parent);
            ATL.dv* map = (ATL.dv*)((nint)parent + 8);
            char* key = Module1.GetWideStringBuffer((CWideString*)branch);
            uint hash = Module1.HashString(&key);
            ATL.dv.CNode* node = Module1.NewBranchNode(map, &key, hash % (uint)(*((int*)((nint)map + 8))), hash);
            *((int*)((nint)node + 4)) = (int)branch;
            return branch;
        }

        /// <summary>
        /// Creates a VT_R8 item with the plug-in's handle, keeps it in the server's item array, and
        /// adds its leaf to the branch.
        /// </summary>
        private static CMyDeviceItem* CreateItem(CMyDataServer* server, CSASBranch* branch, string name, uint handle, uint accessRights) {
            CMyDeviceItem* item = (CMyDeviceItem*)Module1.@new((uint)sizeof(CMyDeviceItem));
            Module1.DeviceItemConstruct((CDeviceItem*)item);
            tagVARIANT value;
            Module1.memset(&value, 0, (uint)sizeof(tagVARIANT));
            *((ushort*)&value) = 5;
            *((double*)((nint)(&value) + 8)) = 20.5;
            string itemID = new string(Module1.GetWideStringBuffer((CWideString*)branch)) + "." + name;
            Program.Print("create " + itemID, Module1.CreateDeviceItem(item, handle, Program.Wide(itemID), accessRights, &value, 1, 0, null, null, 0, null));
            int slot = (int)item;
            Module1.AddDeviceItem((ATL.dq*)((nint)server + 164), (CMyDeviceItem**)&slot);
            CSASLeaf* leaf = (CSASLeaf*)Module1.@new((uint)sizeof(CSASLeaf));
            Module1.WideStringConstruct((CWideString*)leaf);
            Module1.CreateLeaf(leaf, Program.Wide(name), (CDeviceItem*)item);
            ATL.dw* map = (ATL.dw*)((nint)branch + 56);
            char* key = Module1.GetWideStringBuffer(Module1.GetLeafName(leaf));
            uint hash = Module1.HashString(&key);
            ATL.dw.CNode* node = Module1.NewLeafNode(map, &key, hash % (uint)(*((int*)((nint)map + 8))), hash);
            *((int*)((nint)node + 4)) = (int)leaf;
            return item;
        }
    }
}
