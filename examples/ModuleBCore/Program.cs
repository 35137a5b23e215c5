namespace ModuleBCore {
    using System;
    using b;

    /// <summary>
    /// Does the OPC server core's part for module b: starts the module, gets its server handler as
    /// the core does, builds two items through the module's members, then drives the module's
    /// handlers as a client's requests would, and prints what each returned. Strings are allocated
    /// with the module's own C runtime, so they lie where its 32-bit fields reach.
    /// </summary>
    internal static unsafe class Program {

        private static int Main() {
            Program.Print("initialize the server handler", Module1.OnStartServer(Program.Wide("ModuleBCore.DataServer"), Program.Wide("ModuleBCore example")));
            CMyDataServer* server = (CMyDataServer*)Module1.OnGetServerHandler(Program.Wide("ModuleBCore.DataServer"));
            CSASBranch* root = Module1.GetRootBranch(server);

            // The client's custom data is its browse position, a 32-bit field.
            int position = 0;
            Program.Print("connect", Module1.OnClientConnect(server, (void**)&position));
            Console.WriteLine("  browse position is the root branch: {0}", position == (int)root);

            uint bandWidth;
            tagOPCSERVERSTATE state;
            int vendor = 0;
            Program.Print("status", Module1.GetServerStatus(server, &bandWidth, &state, (char**)&vendor));
            Console.WriteLine("  bandwidth {0}, state {1}, vendor {2}", bandWidth, (int)state, new string((char*)vendor));

            CSASBranch* boiler = Module1.AddBranch(root, Program.Wide("Boiler"));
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

            Module1.OnStopServer();
            return 0;
        }

        private static void Print(string step, int hr) {
            Console.WriteLine("{0}: 0x{1:X8}", step, hr);
        }

        private static char* Wide(string text) {
            fixed (char* value = text) {
                return Module1.OpcStrDup(value);
            }
        }

        /// <summary>
        /// A VT_R8 item with the plug-in's handle, created by the module in its item array and added
        /// as a leaf of the branch.
        /// </summary>
        private static CMyDeviceItem* CreateItem(CMyDataServer* server, CSASBranch* branch, string name, uint handle, uint accessRights) {
            tagVARIANT value;
            Module1.memset(&value, 0, (uint)sizeof(tagVARIANT));
            *((ushort*)&value) = 5;
            *((double*)((nint)(&value) + 8)) = 20.5;
            string itemID = new string(Module1.GetWideStringBuffer((CWideString*)branch)) + "." + name;
            int item = 0;
            Program.Print("create " + itemID, Module1.AddItem(server, handle, Program.Wide(itemID), accessRights, &value, (CMyDeviceItem**)&item));
            Module1.AddLeaf(branch, Program.Wide(name), (CDeviceItem*)item);
            return (CMyDeviceItem*)item;
        }
    }
}
