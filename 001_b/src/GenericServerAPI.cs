namespace b {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The server plug-in. The module tells it about clients and items, asks it to refresh and to
    /// name items, and hands it log messages. It answers from what it has been told.
    /// </summary>
    internal static class GenericServerAPI {
        private static object @lock = new object();

        /// <summary>
        /// The handles of the items it was told about, each with the number of times it was added
        /// and not yet removed.
        /// </summary>
        private static Dictionary<int, int> items = new Dictionary<int, int>();

        private static int clientCount;

        private static bool logEnabled;

        internal static int OnClientConnect() {
            lock (GenericServerAPI.@lock) {
                GenericServerAPI.clientCount = GenericServerAPI.clientCount + 1;
            }
            return 0;
        }

        /// <summary>
        /// A disconnect with no client connected is unexpected (E_UNEXPECTED).
        /// </summary>
        internal static int OnClientDisconnect() {
            lock (GenericServerAPI.@lock) {
                if (GenericServerAPI.clientCount == 0) {
                    return -2147418113;
                }
                GenericServerAPI.clientCount = GenericServerAPI.clientCount - 1;
            }
            return 0;
        }

        internal static unsafe int OnAddItems(uint dwNumItems, int* phItems) {
            lock (GenericServerAPI.@lock) {
                for (uint index = 0; index < dwNumItems; index++) {
                    int count;
                    GenericServerAPI.items.TryGetValue(phItems[index], out count);
                    GenericServerAPI.items[phItems[index]] = count + 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// An item is forgotten when it was removed as often as it was added. Gives S_FALSE when
        /// some handle was not known.
        /// </summary>
        internal static unsafe int OnRemoveItems(uint dwNumItems, int* phItems) {
            int hr = 0;
            lock (GenericServerAPI.@lock) {
                for (uint index = 0; index < dwNumItems; index++) {
                    int count;
                    if (!GenericServerAPI.items.TryGetValue(phItems[index], out count)) {
                        hr = 1;
                    }
                    else if (count == 1) {
                        GenericServerAPI.items.Remove(phItems[index]);
                    }
                    else {
                        GenericServerAPI.items[phItems[index]] = count - 1;
                    }
                }
            }
            return hr;
        }

        /// <summary>
        /// Refreshes the given items, or every known item when none is given. A handle that was
        /// never added, or was removed since, fails the whole refresh with OPC_E_INVALIDHANDLE.
        /// </summary>
        internal static unsafe int OnRefreshItems(uint dwNumItems, int* phItems) {
            lock (GenericServerAPI.@lock) {
                for (uint index = 0; index < dwNumItems; index++) {
                    if (!GenericServerAPI.items.ContainsKey(phItems[index])) {
                        return -1073479679;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The full ID is the position and the item's name joined by a dot, or the name alone at the
        /// root. It is allocated with OpcAlloc, and the caller frees it.
        /// </summary>
        internal static unsafe int OnBrowseGetFullItemID(char* szActualPosition, char* szItemDataID, char** szItemID) {
            if (szItemDataID == null || *szItemDataID == '\0') {
                return -2147024809;
            }
            string itemID = new string(szItemDataID);
            if (szActualPosition != null && *szActualPosition != '\0') {
                itemID = new string(szActualPosition) + "." + itemID;
            }
            char* result = (char*)Module1.OpcAlloc((uint)((itemID.Length + 1) * 2));
            if (result == null) {
                return -2147024882;
            }
            for (int index = 0; index < itemID.Length; index++) {
                result[index] = itemID[index];
            }
            result[itemID.Length] = '\0';
            *((int*)szItemID) = (int)result;
            return 0;
        }

        /// <summary>
        /// Writes the message to the trace while logging is enabled, else drops it and gives S_FALSE.
        /// </summary>
        internal static unsafe int OnLog(int level, sbyte* message) {
            lock (GenericServerAPI.@lock) {
                if (!GenericServerAPI.logEnabled) {
                    return 1;
                }
            }
            Trace.WriteLine(String.Format("{0}: {1}", level, Marshal.PtrToStringAnsi((IntPtr)message)));
            return 0;
        }

        internal static int OnLogEnable(bool enable) {
            lock (GenericServerAPI.@lock) {
                GenericServerAPI.logEnabled = enable;
            }
            return 0;
        }
    }
}
