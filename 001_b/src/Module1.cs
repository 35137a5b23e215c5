/*
 * Supplies the static helpers of a module that joins managed code to native libraries: P/Invoke
 * declarations; string, text-token, array and hash-map routines that work on native structures
 * through fixed byte offsets; server and device-item callbacks that forward to GenericServerAPI;
 * and the load, unload, lock and exit-list machinery. The native objects are reached as raw
 * memory, and every pointer is stored in a 32-bit int slot. Device items get an application handle
 * at +152 in CreateDeviceItem, and the refresh, attach and detach paths later pass that handle to
 * GenericServerAPI. At load, InitializeLanguageSupport counts the module in moduleCount and keeps
 * a failure message in a GCHandle. The unload paths lower that count, and only the one that
 * reaches zero runs ExitLastModule. Exit callbacks are stored in a block whose begin and end
 * pointers are kept encoded, and _atexit_helper grows that block while holding the shared lock.
 */
namespace b {
    using System;
    using System.Diagnostics;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Threading;

    internal partial class Module1 {
        
        /// <summary>
        /// Set to 1 by the first OnDomainUnload through Interlocked.Exchange, so the exit work runs
        /// at most once until ResetUnloadStarted puts it back to 0. FixedAddressValueType keeps
        /// each of these statics at one address for the life of the domain, so native code can hold
        /// a pointer to it.
        /// </summary>
        [FixedAddressValueType]
        internal static int unloadStarted;
        
        /// <summary>
        /// Start-up progress marker. ResetVtableInitState returns it to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static b.Progress.State vtableInitState;
        
        /// <summary>
        /// Cleared by ResetIsDefaultDomain.
        /// </summary>
        [FixedAddressValueType]
        internal static bool isDefaultDomain;
        
        /// <summary>
        /// Start-up progress marker for the native stage. ResetNativeInitState returns it to
        /// NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static b.Progress.State nativeInitState;
        
        /// <summary>
        /// OnDomainUnload does nothing while this is 0. ResetInitialized sets it back to 0.
        /// </summary>
        [FixedAddressValueType]
        internal static int initialized;
        
        /// <summary>
        /// Progress markers for the per-process and per-domain stages. Each has its own Reset
        /// method that restores NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static b.Progress.State processInitState;
        
        [FixedAddressValueType]
        internal static b.Progress.State domainInitState;
        
        /// <summary>
        /// Capacity of the domain exit list, counted in entries rather than bytes.
        /// _initatexit_app_domain sets it to 32 for a 128-byte block of 4-byte entries.
        /// </summary>
        [FixedAddressValueType]
        internal static uint __exit_list_size_app_domain;
        
        /// <summary>
        /// Start of the domain exit list, stored only in encoded form. It must go through
        /// DecodePointer before it is dereferenced, as _atexit_helper does with the begin and end
        /// pointers it is given.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitbegin_app_domain;
        
        /// <summary>
        /// One past the last registered entry, also stored encoded. It equals the begin pointer
        /// while the list is empty, as set right after allocation.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitend_app_domain;
        
        /// <summary>
        /// Raw GCHandle value for the shared lock object. GetLockHandle turns it back into a
        /// GCHandle, and AddLockRef nulls it before a new lock object is created.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe void* lockHandle;
        
        /// <summary>
        /// Reference count of the shared lock. InitializeLock adds one, ReleaseLock takes one away,
        /// and the call that reaches zero frees the handle.
        /// </summary>
        [FixedAddressValueType]
        internal static int lockCount;

        /// <summary>
        /// DecodePointer and EncodePointer are used as a pair: _atexit_helper decodes the stored
        /// list bounds, works on the plain pointers, then encodes the new bounds before writing
        /// them back.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="DecodePointer")]
        [SuppressUnmanagedCodeSecurity]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern unsafe void* DecodePointer (void* Ptr);

        [DllImport("MSVCR100.dll", EntryPoint="_encoded_null", CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern unsafe void* _encoded_null ();

        [DllImport("KERNEL32.dll", EntryPoint="EncodePointer")]
        [SuppressUnmanagedCodeSecurity]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern unsafe void* EncodePointer (void* Ptr);

        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint _wWinMainCRTStartup ();

        [DllImport("MSVCR100.dll", EntryPoint="isxdigit", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int isxdigit (int character);

        [DllImport("MSVCR100.dll", EntryPoint="wcscpy", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* wcscpy (char* destination, char* source);

        [DllImport("KERNEL32.dll", EntryPoint="DeleteCriticalSection", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void DeleteCriticalSection (_RTL_CRITICAL_SECTION* section);

        [DllImport("MSVCR100.dll", EntryPoint="towupper", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern ushort towupper (ushort character);

        [DllImport("MSVCR100.dll", EntryPoint="wcscmp", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcscmp (char* first, char* second);

        [DllImport("MSVCR100.dll", EntryPoint="islower", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int islower (int character);

        [DllImport("MSVCR100.dll", EntryPoint="wcsncmp", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcsncmp (char* first, char* second, uint count);

        [DllImport("OLEAUT32.dll", EntryPoint="SysFreeString", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void SysFreeString (char* value);

        [DllImport("MSVCR100.dll", EntryPoint="_CxxThrowException", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void _CxxThrowException (void* exceptionObject, _s__ThrowInfo* throwInfo);

        [DllImport("MSVCR100.dll", EntryPoint="iswspace", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int iswspace (ushort character);
        
        [DllImport("MSVCR100.dll", EntryPoint="toupper", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int toupper (int character);
        
        /// <summary>
        /// Blocks are released through this entry only by the Delete* helpers below, and only when
        /// bit 0 of their flags argument is set.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="??3@YAXPAX@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void delete (void* block);
        
        /// <summary>
        /// ToWide calls this twice. The first call passes a null target and 0 to learn the needed
        /// length, and the second converts into a buffer of that length plus one.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="MultiByteToWideChar", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int MultiByteToWideChar (uint codePage, uint flags, sbyte* source, int sourceLength, char* target, int targetLength);
        
        /// <summary>
        /// Shown code pairs this with NewBuffer: OnRefreshInputCache, AttachDeviceItem,
        /// DetachDeviceItem and ReallocBuffer all release their NewBuffer blocks here, and
        /// FreeIOData releases its five slots the same way.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="??_V@YAXPAX@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void DeleteBuffer (void* block);
        
        [DllImport("MSVCR100.dll", EntryPoint="memset", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* memset (void* destination, int value, uint count);
        
        [DllImport("MSVCR100.dll", EntryPoint="strncpy", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* strncpy (sbyte* destination, sbyte* source, uint count);
        
        [DllImport("MSVCR100.dll", EntryPoint="wcslen", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint wcslen (char* value);
        
        [DllImport("KERNEL32.dll", EntryPoint="WideCharToMultiByte", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int WideCharToMultiByte (uint codePage, uint flags, char* source, int sourceLength, sbyte* target, int targetLength, sbyte* defaultChar, int* usedDefaultChar);
        
        [DllImport("MSVCR100.dll", EntryPoint="strcpy", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* strcpy (sbyte* destination, sbyte* source);
        
        [DllImport("MSVCR100.dll", EntryPoint="wcsncpy", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* wcsncpy (char* destination, char* source, uint count);
        
        [DllImport("MSVCR100.dll", EntryPoint="iswlower", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int iswlower (ushort character);

        [DllImport("ole32.dll", EntryPoint="StringFromGUID2", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int StringFromGUID2 (_GUID* guid, char* buffer, int bufferLength);

        [DllImport("MSVCR100.dll", EntryPoint="strlen", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint strlen (sbyte* value);

        /// <summary>
        /// AssignBuffer uses the increment on the reference count at offset 0 of a shared string
        /// buffer. Both calls return the new value and change it atomically.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="InterlockedDecrement", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int InterlockedDecrement (int* addend);

        [DllImport("KERNEL32.dll", EntryPoint="InterlockedIncrement", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int InterlockedIncrement (int* addend);
        
        [DllImport("MSVCR100.dll", EntryPoint="iswupper", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int iswupper (ushort character);
        
        [DllImport("MSVCR100.dll", EntryPoint="wcscat", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* wcscat (char* destination, char* source);
        
        [DllImport("MSVCR100.dll", EntryPoint="towlower", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern ushort towlower (ushort character);
        
        [DllImport("MSVCR100.dll", EntryPoint="_wcsnicmp", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcsnicmp (char* first, char* second, uint count);
        
        [DllImport("MSVCR100.dll", EntryPoint="_wcsicmp", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcsicmp (char* first, char* second);
        
        /// <summary>
        /// Allocator behind OpcAlloc. Every string and reader buffer made by the helpers below
        /// comes from here and goes back through OpcFree to CoTaskMemFree.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint="CoTaskMemAlloc", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* CoTaskMemAlloc (uint size);
        
        [DllImport("ole32.dll", EntryPoint="CoTaskMemFree", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void CoTaskMemFree (void* block);
        
        [DllImport("KERNEL32.dll", EntryPoint="GetSystemTimeAsFileTime", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void GetSystemTimeAsFileTime (_FILETIME* fileTime);
        
        [DllImport("MSVCR100.dll", EntryPoint="??_U@YAPAXI@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* NewBuffer (uint size);
        
        [DllImport("MSVCR100.dll", EntryPoint="??2@YAPAXI@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* @new (uint size);
        
        [DllImport("OLEAUT32.dll", EntryPoint="VariantClear", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int VariantClear (tagVARIANT* variant);

        /// <summary>
        /// CreateDeviceItem forwards to this after storing the application handle in the item.
        /// </summary>
        [DllImport("OpcCore.dll", EntryPoint="DeviceItemCreate", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int DeviceItemCreate (CDeviceItem* item, char* itemId, uint accessRights, tagVARIANT* value, int active, uint blobSize, byte* blob, char* accessPath, tagOPCEUTYPE euType, tagVARIANT* euInfo);

        [DllImport("KERNEL32.dll", EntryPoint="lstrlenW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int lstrlenW (char* value);
        
        [DllImport("KERNEL32.dll", EntryPoint="LocalFree", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* LocalFree (void* block);
        
        [DllImport("MSVCR100.dll", EntryPoint="_mbstrlen", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint _mbstrlen (sbyte* value);
        
        [DllImport("MSVCR100.dll", EntryPoint="__CxxQueryExceptionSize", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int __CxxQueryExceptionSize ();
        
        [DllImport("MSVCR100.dll", EntryPoint="__CxxDetectRethrow", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxDetectRethrow (void* exceptionPointers);

        /// <summary>
        /// The read and write entry points below are called in matched Begin/End pairs around the
        /// lock at CMyDataServer+176: reading in GetFullItemID, writing in RemoveAllItems.
        /// </summary>
        [DllImport("OpcCore.dll", EntryPoint="RWLockConstruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe CRWLock* RWLockConstruct (CRWLock* rwLock);

        [DllImport("OpcCore.dll", EntryPoint="RWLockDestruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void RWLockDestruct (CRWLock* rwLock);

        [DllImport("OpcCore.dll", EntryPoint="RWLockInitialize", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int RWLockInitialize (CRWLock* rwLock);

        [DllImport("OpcCore.dll", EntryPoint="RWLockBeginReading", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void RWLockBeginReading (CRWLock* rwLock);

        [DllImport("OpcCore.dll", EntryPoint="RWLockEndReading", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void RWLockEndReading (CRWLock* rwLock);

        [DllImport("OpcCore.dll", EntryPoint="RWLockBeginWriting", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void RWLockBeginWriting (CRWLock* rwLock);

        [DllImport("OpcCore.dll", EntryPoint="RWLockEndWriting", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void RWLockEndWriting (CRWLock* rwLock);

        [DllImport("OLEAUT32.dll", EntryPoint="SafeArrayPutElement", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int SafeArrayPutElement (tagSAFEARRAY* array, int* indices, void* value);

        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _com_issue_error (int hr);

        [DllImport("MSVCR100.dll", EntryPoint="__CxxUnregisterExceptionObject", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __CxxUnregisterExceptionObject (void* exceptionObject, int rethrow);

        [DllImport("OpcCore.dll", EntryPoint="WideStringConstruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe CWideString* WideStringConstruct (CWideString* str);

        [DllImport("OpcCore.dll", EntryPoint="WideStringDestruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void WideStringDestruct (CWideString* str);

        [DllImport("OpcCore.dll", EntryPoint="WideStringSetString", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int WideStringSetString (CWideString* str, char* value);

        /// <summary>
        /// RaiseSystemException calls this with an argument count of 0 and a null argument array,
        /// so only the code and flags reach the handler.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="RaiseException", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void RaiseException (uint exceptionCode, uint exceptionFlags, uint argumentCount, uint* arguments);

        [DllImport("MSVCR100.dll", EntryPoint="__CxxExceptionFilter", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxExceptionFilter (void* exceptionPointers, void* type, int adjectives, void* buildObject);
        
        /// <summary>
        /// AddDeviceItem and AddWideString grow their storage with this. _recalloc keeps the old
        /// contents and zero-fills the added bytes, and RemoveAll* later hands the block to free.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="_recalloc", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* _recalloc (void* block, uint count, uint size);
        
        [DllImport("OLEAUT32.dll", EntryPoint="VariantInit", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void VariantInit (tagVARIANT* variant);
        
        [DllImport("OLEAUT32.dll", EntryPoint="SafeArrayCreate", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe tagSAFEARRAY* SafeArrayCreate (ushort varType, uint dimensions, tagSAFEARRAYBOUND* bounds);
        
        [DllImport("MSVCR100.dll", EntryPoint="__CxxRegisterExceptionObject", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxRegisterExceptionObject (void* exceptionPointers, void* storage);
        
        /// <summary>
        /// The free entry below is what RemoveAllDeviceItems, RemoveAllWideStrings and
        /// FreePlexChain use to release their blocks.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="malloc", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* malloc (uint size);
        
        [DllImport("ole32.dll", EntryPoint="CLSIDFromString", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int CLSIDFromString (char* value, _GUID* clsid);
        
        [DllImport("MSVCR100.dll", EntryPoint="free", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void free (void* block);
        
        [DllImport("MSVCR100.dll", EntryPoint="memmove", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* memmove (void* destination, void* source, uint count);

        [DllImport("OpcCore.dll", EntryPoint="ServerHandlerConstruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe CServerClassHandler* ServerHandlerConstruct (CServerClassHandler* handler);

        [DllImport("OpcCore.dll", EntryPoint="ServerHandlerDestruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void ServerHandlerDestruct (CServerClassHandler* handler);

        [DllImport("OpcCore.dll", EntryPoint="ServerHandlerInitialize", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ServerHandlerInitialize (CServerClassHandler* handler, int value, char* name, uint flags);

        [DllImport("OpcCore.dll", EntryPoint="ServerHandlerGetProperty", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ServerHandlerGetProperty (CServerClassHandler* handler, uint propertyId, CItemProperty** property);
        
        [DllImport("MSVCR100.dll", EntryPoint="mbstowcs", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint mbstowcs (char* destination, sbyte* source, uint count);

        /// <summary>
        /// AttachDeviceItem and DetachDeviceItem read this count after the attach or detach call.
        /// They use it to tell the first attach and the last detach from the others.
        /// </summary>
        [DllImport("OpcCore.dll", EntryPoint="DeviceItemAttachCount", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint DeviceItemAttachCount (CDeviceItem* item);
        
        [DllImport("OLEAUT32.dll", EntryPoint="SysAllocString", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* SysAllocString (char* value);
        
        [DllImport("MSVCR100.dll", EntryPoint="wcscpy_s", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcscpy_s (char* destination, uint size, char* source);
        
        [DllImport("MSVCR100.dll", EntryPoint="wcscat_s", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcscat_s (char* destination, uint size, char* source);
        
        [DllImport("MSVCR100.dll", EntryPoint="wcstok_s", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* wcstok_s (char* value, char* delimiters, char** context);
        
        [DllImport("KERNEL32.dll", EntryPoint="EnterCriticalSection", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void EnterCriticalSection (_RTL_CRITICAL_SECTION* section);

        [DllImport("OpcCore.dll", EntryPoint="WideStringGet", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* WideStringGet (CWideString* str);
        
        [DllImport("KERNEL32.dll", EntryPoint="GetLastError", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint GetLastError ();
        
        /// <summary>
        /// Bound under a different managed name. The wcsrchr wrapper further down forwards straight
        /// to it.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="wcsrchr", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* FindLastChar (char* value, [MarshalAs(UnmanagedType.U2)] char character);
        
        [DllImport("KERNEL32.dll", EntryPoint="LeaveCriticalSection", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void LeaveCriticalSection (_RTL_CRITICAL_SECTION* section);
        
        [DllImport("OLEAUT32.dll", EntryPoint="SysAllocStringLen", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* SysAllocStringLen (char* value, uint length);
        
        /// <summary>
        /// Returns 0 on failure. InitCriticalSection then turns GetLastError into an HRESULT.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="InitializeCriticalSectionAndSpinCount", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int InitializeCriticalSectionAndSpinCount (_RTL_CRITICAL_SECTION* section, uint spinCount);

        [DllImport("OpcCore.dll", EntryPoint="MatchPattern", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int MatchPattern (char* value, char* pattern, int caseSensitive);
        
        [DllImport("OLEAUT32.dll", EntryPoint="SysStringLen", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint SysStringLen (char* value);
        
        [DllImport("MSVCR100.dll", EntryPoint="memcpy", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* memcpy (void* destination, void* source, uint count);

        [DllImport("OpcCore.dll", EntryPoint="DeviceItemConstruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe CDeviceItem* DeviceItemConstruct (CDeviceItem* item);

        [DllImport("OpcCore.dll", EntryPoint="DeviceItemDestruct", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void DeviceItemDestruct (CDeviceItem* item);

        [DllImport("OpcCore.dll", EntryPoint="DeviceItemAttach", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int DeviceItemAttach (CDeviceItem* item);

        [DllImport("OpcCore.dll", EntryPoint="DeviceItemDetach", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int DeviceItemDetach (CDeviceItem* item);
        
        [DllImport("ADVAPI32.dll", EntryPoint="RegSetValueExW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int RegSetValueExW (HKEY__* key, char* valueName, uint reserved, uint type, byte* data, uint dataSize);
        
        [DllImport("MSVCR100.dll", EntryPoint="exit", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void exit (int exitCode);
        
        [DllImport("ADVAPI32.dll", EntryPoint="RegCloseKey", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int RegCloseKey (HKEY__* key);
        
        [DllImport("ADVAPI32.dll", EntryPoint="RegOpenKeyExW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int RegOpenKeyExW (HKEY__* key, char* subKey, uint options, uint access, HKEY__** result);

        [DllImport("OpcCore.dll", EntryPoint="OCSTraceInit", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void OCSTraceInit ();
        
        [DllImport("KERNEL32.dll", EntryPoint="FormatMessageW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint FormatMessageW (uint flags, void* source, uint messageId, uint languageId, char* buffer, uint size, sbyte** arguments);
        
        [DllImport("ADVAPI32.dll", EntryPoint="RegQueryValueExW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int RegQueryValueExW (HKEY__* key, char* valueName, uint* reserved, uint* type, byte* data, uint* dataSize);
        
        [DllImport("KERNEL32.dll", EntryPoint="GetModuleHandleW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe HINSTANCE__* GetModuleHandleW (char* moduleName);
        
        [DllImport("USER32.dll", EntryPoint="MessageBoxW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int MessageBoxW (HWND__* window, char* text, char* caption, uint type);
        
        [DllImport("KERNEL32.dll", EntryPoint="FreeLibrary", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int FreeLibrary (HINSTANCE__* module);
        
        [DllImport("KERNEL32.dll", EntryPoint="GetCommandLineW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* GetCommandLineW ();
        
        [DllImport("KERNEL32.dll", EntryPoint="CloseHandle", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int CloseHandle (void* handle);
        
        [DllImport("KERNEL32.dll", EntryPoint="CreateEventW", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* CreateEventW (_SECURITY_ATTRIBUTES* attributes, int manualReset, int initialState, char* name);
        
        [DllImport("KERNEL32.dll", EntryPoint="TerminateThread", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TerminateThread (void* thread, uint exitCode);
        
        [DllImport("MSVCR100.dll", EntryPoint="_endthreadex", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _endthreadex (uint exitCode);
        
        [DllImport("ole32.dll", EntryPoint="CoFileTimeNow", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int CoFileTimeNow (_FILETIME* fileTime);
        
        [DllImport("KERNEL32.dll", EntryPoint="SetEvent", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int SetEvent (void* handle);
        
        /// <summary>
        /// StopWorkerThread waits up to 30000 ms on the worker thread handle with this.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="WaitForSingleObject", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint WaitForSingleObject (void* handle, uint milliseconds);

        [DllImport("OpcCore.dll", EntryPoint="ServerHandlerClientCount", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint ServerHandlerClientCount (CServerClassHandler* handler);

        [DllImport("OpcCore.dll", EntryPoint="ServerHandlerShutdown", CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ServerHandlerShutdown (CServerClassHandler* handler);
        
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* _getFiberPtrId ();
        
        [DllImport("MSVCR100.dll", EntryPoint="_amsg_exit", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _amsg_exit (int errorNumber);
        
        [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void __security_init_cookie ();
        
        [DllImport("KERNEL32.dll", EntryPoint="Sleep", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void Sleep (uint milliseconds);
        
        [DllImport("MSVCR100.dll", EntryPoint="_cexit", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _cexit ();
        
        [DllImport("MSVCR100.dll", EntryPoint="?terminate@@YAXXZ", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void terminate ();
        
        [DllImport("MSVCR100.dll", EntryPoint="__FrameUnwindFilter", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __FrameUnwindFilter (_EXCEPTION_POINTERS* exceptionPointers);

        /// <summary>
        /// Stores the HRESULT in the first 4 bytes of the exception object and returns the same
        /// pointer, so the call can stand where a constructor result is expected.
        /// </summary>
        internal static unsafe ATL.CAtlException* InitAtlException(ATL.CAtlException* exception, int hr) {
            *((int*)exception) = hr;
            return exception;
        }
        
        /// <summary>
        /// Deletes the OS critical section that occupies the start of the CComCriticalSection. It
        /// returns 0 in every case, because DeleteCriticalSection reports nothing.
        /// </summary>
        internal static unsafe int TermCriticalSection(ATL.CComCriticalSection* section) {
            Module1.DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
            return 0;
        }
        
        /// <summary>
        /// Returns the pointer unchanged and writes no field.
        /// </summary>
        internal static unsafe ATL.CAtlReleaseManagedClassFactories* InitReleaseManagedClassFactories(ATL.CAtlReleaseManagedClassFactories* factories) {
            return factories;
        }
        
        /// <summary>
        /// Hands the string's buffer to ReleaseBuffer, as DestructString does. AppendString uses it
        /// to produce an empty result when the combined length is zero.
        /// </summary>
        internal static unsafe void ClearString(COpcString* str) {
            Module1.ReleaseBuffer(str);
        }
        
        /// <summary>
        /// A COpcString is a single 32-bit slot holding a TStrBuf pointer. The value 0 means empty,
        /// and IsStringEmpty, GetWideString, GetAnsiString and CompareString all test for it.
        /// </summary>
        internal static unsafe COpcString* ConstructString(COpcString* str) {
            *((int*)str) = 0;
            return str;
        }
        
        /// <summary>
        /// The slot is zeroed first so that SetString starts from an empty string, not from
        /// whatever bytes the memory held.
        /// </summary>
        internal static unsafe COpcString* ConstructString(COpcString* str, sbyte* szStr) {
            *((int*)str) = 0;
            Module1.SetString(str, szStr);
            return str;
        }
        
        internal static unsafe COpcString* ConstructString(COpcString* str, char* wszStr) {
            *((int*)str) = 0;
            Module1.SetString(str, wszStr);
            return str;
        }
        
        /// <summary>
        /// Shares the buffer of cStr through AssignBuffer instead of copying characters. Both
        /// strings then point at one TStrBuf, and its reference count is one higher.
        /// </summary>
        [SpecialName]
        internal static unsafe COpcString* ConstructString(COpcString* str, COpcString* cStr) {
            *((int*)str) = 0;
            Module1.AssignBuffer(str, cStr);
            return str;
        }
        
        /// <summary>
        /// Starts empty, then lets SetGuid fill the text from the GUID.
        /// </summary>
        internal static unsafe COpcString* ConstructString(COpcString* str, _GUID* cGuid) {
            *((int*)str) = 0;
            Module1.SetGuid(str, cGuid);
            return str;
        }
        
        /// <summary>
        /// Releases this string's reference to its buffer. The slot itself belongs to the caller.
        /// </summary>
        internal static unsafe void DestructString(COpcString* str) {
            Module1.ReleaseBuffer(str);
        }
        
        /// <summary>
        /// TStrBuf layout: +0 reference count, +4 cached narrow copy, +8 wide characters. The
        /// narrow copy is made on the first request through ToAnsi, kept at +4, and returned as is
        /// afterwards. Empty text makes ToAnsi return null, so the slot stays 0 and the conversion
        /// is attempted again on each call.
        /// </summary>
        internal static unsafe sbyte* GetAnsiString(COpcString* str) {
            COpcString.TStrBuf* buffer = (COpcString.TStrBuf*)(*((int*)str));
            if (buffer == null) {
                return null;
            }
            if (*((int*)((nint)buffer + 4)) == 0) {
                *((int*)((nint)buffer + 4)) = (int)Module1.ToAnsi((char*)(*((int*)((nint)buffer + 8))), -1);
            }
            return (sbyte*)(*((int*)((nint)buffer + 4)));
        }
        
        /// <summary>
        /// Returns null for an empty string. Otherwise it returns the wide buffer at +8, which is
        /// shared with every COpcString assigned from this one.
        /// </summary>
        internal static unsafe char* GetWideString(COpcString* str) {
            COpcString.TStrBuf* buffer = (COpcString.TStrBuf*)(*((int*)str));
            if (buffer == null) {
                return null;
            }
            return (char*)(*((int*)((nint)buffer + 8)));
        }
        
        /// <summary>
        /// Same sharing as the copy constructor: after the call both strings refer to one buffer
        /// and no characters are copied.
        /// </summary>
        internal static unsafe COpcString* AssignString(COpcString* str, COpcString* cStr) {
            Module1.AssignBuffer(str, cStr);
            return str;
        }
        
        /// <summary>
        /// Requires a non-empty string and uIndex below its length, because the buffer pointer and
        /// the index are used unchecked. Each wide character is 2 bytes, so uIndex 3 reads the 2
        /// bytes at offset 6.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U2)]
        internal static unsafe char CharAt(COpcString* str, uint uIndex) {
            return (char)(*((ushort*)((nint)Module1.GetWideString(str) + (int)(uIndex * 2u))));
        }
        
        /// <summary>
        /// A fresh buffer of the combined length is filled and then replaces str's buffer.
        /// AllocBuffer zero-fills it, so wcscat still appends correctly when str itself was empty.
        /// Example: if GetLength gives 2 for "ab" and 2 for "cd", AllocBuffer(4) reserves (4+1)*2 =
        /// 10 bytes and str ends as "abcd". When both lengths are 0, AllocBuffer returns null and
        /// str is simply cleared.
        /// </summary>
        internal static unsafe COpcString* AppendString(COpcString* str, COpcString* cStr) {
            COpcString.TStrBuf* buffer = Module1.AllocBuffer(Module1.GetLength(str) + Module1.GetLength(cStr));
            if (buffer == null) {
                Module1.ClearString(str);
                return str;
            }
            char* target = (char*)(*((int*)((nint)buffer + 8)));
            // Both sources are copied into the new buffer before ReleaseBuffer runs on str. This lets
            // cStr be the same string as str.
            if (Module1.GetWideString(str) != null) {
                Module1.wcscpy(target, Module1.GetWideString(str));
            }
            if (Module1.GetWideString(cStr) != null) {
                Module1.wcscat(target, Module1.GetWideString(cStr));
            }
            Module1.ReleaseBuffer(str);
            *((int*)str) = (int)buffer;
            return str;
        }
        
        /// <summary>
        /// Order of checks: the same object or the same shared buffer gives 0, so two empty strings
        /// also compare equal. An empty cStr makes str the greater (1), an empty str makes it the
        /// lesser (-1), and only two non-empty strings reach a case-sensitive wcscmp.
        /// </summary>
        internal static unsafe int CompareString(COpcString* str, COpcString* cStr) {
            if (cStr == str) {
                return 0;
            }
            if (*((int*)cStr) == *((int*)str)) {
                return 0;
            }
            if (*((int*)cStr) == 0) {
                return 1;
            }
            if (*((int*)str) == 0) {
                return -1;
            }
            return Module1.wcscmp(Module1.GetWideString(str), Module1.GetWideString(cStr));
        }
        
        /// <summary>
        /// True only when no buffer is attached. Because AllocBuffer(0) returns null, a zero-length
        /// allocation also counts as empty.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsStringEmpty(COpcString* str) {
            return *((int*)str) == 0;
        }

        /// <summary>
        /// The old buffer is released before the new one is stored. The result holds uLength zero
        /// characters plus a terminator, and uLength 0 leaves the string empty.
        /// </summary>
        internal static unsafe void AllocString(COpcString* str, uint uLength) {
            Module1.ReleaseBuffer(str);
            *((int*)str) = (int)Module1.AllocBuffer(uLength);
        }
        
        /// <summary>
        /// Makes str share cStr's TStrBuf. str's old buffer is released, the pointer copied, and
        /// the count at offset 0 raised by one with InterlockedIncrement, so each string that
        /// shares it holds one reference. An empty cStr just leaves str empty.
        /// </summary>
        internal static unsafe void AssignBuffer(COpcString* str, COpcString* cStr) {
            // The early return keeps ReleaseBuffer from running on the buffer that is about to be
            // shared.
            if (cStr == str || *((int*)cStr) == *((int*)str)) {
                return;
            }
            Module1.ReleaseBuffer(str);
            *((int*)str) = *((int*)cStr);
            if (*((int*)str) != 0) {
                Module1.InterlockedIncrement((int*)(*((int*)str)));
            }
        }
        
        /// <summary>
        /// Returns the first index where tsTarget starts, or -1. A null buffer, a null target and
        /// an empty target all give -1. Example: in "abcab", searching "ab" tries positions 0 to 3
        /// (5 - 2 + 1 = 4 of them) and returns 0.
        /// </summary>
        internal static unsafe int FindString(COpcString* str, char* tsTarget) {
            char* buffer = Module1.GetWideString(str);
            if (buffer == null || tsTarget == null || Module1.wcslen(tsTarget) == 0) {
                return -1;
            }
            int targetLength = (int)Module1.wcslen(tsTarget);
            // A target longer than the buffer makes this count 0 or negative, so the loop is
            // skipped and -1 is returned.
            int positions = (int)Module1.wcslen(buffer) - targetLength + 1;
            for (int index = 0; index < positions; index++) {
                if (Module1.wcsncmp(buffer + index, tsTarget, (uint)targetLength) == 0) {
                    return index;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Same match rule as FindString, scanning from the last possible start down to 0. Example:
        /// in "abcab", searching "ab" starts at 5 - 2 = 3, matches there and returns 3. A target
        /// longer than the buffer gives a negative start and -1.
        /// </summary>
        internal static unsafe int ReverseFindString(COpcString* str, char* tsTarget) {
            char* buffer = Module1.GetWideString(str);
            if (buffer == null || tsTarget == null || Module1.wcslen(tsTarget) == 0) {
                return -1;
            }
            int targetLength = (int)Module1.wcslen(tsTarget);
            int last = (int)Module1.wcslen(buffer) - targetLength;
            for (int index = last; index >= 0; index--) {
                if (Module1.wcsncmp(buffer + index, tsTarget, (uint)targetLength) == 0) {
                    return index;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Returns null for length 0, which is how empty strings are represented. Otherwise it
        /// builds the 12-byte header with reference count 1, no narrow copy yet, and a zero-filled
        /// block of uLength+1 wide characters. Example: uLength 5 gives (5+1)*2 = 12 bytes of text
        /// storage.
        /// </summary>
        internal static unsafe COpcString.TStrBuf* AllocBuffer(uint uLength) {
            if (uLength == 0) {
                return null;
            }
            COpcString.TStrBuf* buffer = (COpcString.TStrBuf*)Module1.OpcAlloc(12);
            *((int*)buffer) = 1;
            *((int*)((nint)buffer + 4)) = 0;
            *((int*)((nint)buffer + 8)) = (int)Module1.OpcAlloc((uLength + 1) * 2);
            Module1.memset((void*)(*((int*)((nint)buffer + 8))), 0, (uLength + 1) * 2);
            return buffer;
        }
        
        /// <summary>
        /// Both null and empty input give null, unlike OpcStrDup, which copies an empty string. The
        /// copy includes the terminator, comes from OpcAlloc, and must be released with OpcFree.
        /// </summary>
        internal static unsafe sbyte* DupString(sbyte* szStr) {
            if (szStr == null || Module1.strlen(szStr) == 0) {
                return null;
            }
            sbyte* copy = (sbyte*)Module1.OpcAlloc(Module1.strlen(szStr) + 1);
            Module1.strcpy(copy, szStr);
            return copy;
        }
        
        /// <summary>
        /// Wide form of the same rule. Example: "ab" needs (2+1)*2 = 6 bytes, and an empty string
        /// returns null.
        /// </summary>
        internal static unsafe char* DupString(char* wszStr) {
            if (wszStr == null || Module1.wcslen(wszStr) == 0) {
                return null;
            }
            char* copy = (char*)Module1.OpcAlloc((Module1.wcslen(wszStr) + 1) * 2);
            Module1.wcscpy(copy, wszStr);
            return copy;
        }
        
        /// <summary>
        /// Two-pass conversion. The first call with a null target measures the output, and the
        /// second fills a block one byte larger. With iwszLen -1 the measured count includes the
        /// terminator, and the terminator is also written at result[length], so the text ends in
        /// either case. Example: "ab" measures 3, allocates 4, converts 3 and writes the zero at
        /// index 3. Null or empty input and any failed pass return null, and a failed second pass
        /// releases the block first.
        /// </summary>
        internal static unsafe sbyte* ToAnsi(char* wszStr, int iwszLen) {
            if (wszStr == null || Module1.wcslen(wszStr) == 0) {
                return null;
            }
            // Code page 65001 is passed to both passes and must match between them, or the
            // measured length would not fit the converted text.
            int length = Module1.WideCharToMultiByte(65001, 0, wszStr, iwszLen, null, 0, null, null);
            if (length == 0) {
                return null;
            }
            sbyte* result = (sbyte*)Module1.OpcAlloc((uint)(length + 1));
            length = Module1.WideCharToMultiByte(65001, 0, wszStr, iwszLen, result, length + 1, null, null);
            if (length == 0) {
                Module1.OpcFree(result);
                return null;
            }
            result[length] = 0;
            return result;
        }
        
        /// <summary>
        /// Mirror of ToAnsi for narrow-to-wide conversion. The same two passes run at code page
        /// 65001 and the same terminator write follows. Example: "ab" with length -1 measures 3
        /// characters, allocates (3+1)*2 = 8 bytes and writes the terminator at index 3. Null or
        /// empty input and failed passes return null.
        /// </summary>
        internal static unsafe char* ToWide(sbyte* szStr, int iszLen) {
            if (szStr == null || Module1.strlen(szStr) == 0) {
                return null;
            }
            int length = Module1.MultiByteToWideChar(65001, 0, szStr, iszLen, null, 0);
            if (length == 0) {
                return null;
            }
            char* result = (char*)Module1.OpcAlloc((uint)((length + 1) * 2));
            length = Module1.MultiByteToWideChar(65001, 0, szStr, iszLen, result, length + 1);
            if (length == 0) {
                Module1.OpcFree(result);
                return null;
            }
            result[length] = '\0';
            return result;
        }
        
        /// <summary>
        /// Puts every field of the COpcText back to its default. Layout used across these helpers:
        /// +0 text string, +4 type, +8 token value, +12 maximum length, +16 truncated flag, +20
        /// search text, +24 search-anywhere, +25 skip-leading, +26 ignore-case, +27
        /// EOF-as-delimiter, +28 skip-whitespace, +32 delimiter string, +38 and +40 start and end
        /// quote characters, +42 allow-escape, +44 start, +48 end, +52 halt character, +60
        /// delimiter character, +62 EOF, +63 new line. The type resets to 1, and both quote
        /// characters reset to 34, the double-quote code.
        /// </summary>
        internal static unsafe void ResetText(COpcText* text) {
            Module1.ClearString((COpcString*)text);
            *((int*)((nint)text + 4)) = 1;
            Module1.ClearString((COpcString*)((nint)text + 8));
            *((int*)((nint)text + 12)) = 0;
            *((sbyte*)((nint)text + 16)) = 0;
            Module1.ClearString((COpcString*)((nint)text + 20));
            *((sbyte*)((nint)text + 24)) = 0;
            *((sbyte*)((nint)text + 25)) = 0;
            *((sbyte*)((nint)text + 26)) = 0;
            *((sbyte*)((nint)text + 27)) = 0;
            *((sbyte*)((nint)text + 28)) = 0;
            Module1.ClearString((COpcString*)((nint)text + 32));
            *((sbyte*)((nint)text + 36)) = 1;
            *((short*)((nint)text + 38)) = 34;
            *((short*)((nint)text + 40)) = 34;
            *((sbyte*)((nint)text + 42)) = 1;
            *((int*)((nint)text + 44)) = 0;
            *((int*)((nint)text + 48)) = 0;
            *((short*)((nint)text + 52)) = 0;
            *((int*)((nint)text + 56)) = 0;
            *((short*)((nint)text + 60)) = 0;
            *((sbyte*)((nint)text + 62)) = 0;
            *((sbyte*)((nint)text + 63)) = 0;
        }
        
        /// <summary>
        /// Starts from ResetText, then sets the flags that each token type depends on. Literal
        /// turns skip-leading on, keeps search-anywhere and ignore-case off, and clears the search
        /// text. NonWhitespace turns skip-leading and EOF-as-delimiter on. Whitespace turns
        /// EOF-as-delimiter on and search-anywhere off. Delimited clears the delimiter string and
        /// turns off skip-leading, ignore-case, EOF-as-delimiter, skip-whitespace and the byte at
        /// +36. Any other type keeps the reset values, with only the type changed.
        /// </summary>
        internal static unsafe void InitText(COpcText* text, COpcText.Type eType) {
            Module1.ResetText(text);
            *((int*)((nint)text + 4)) = (int)eType;
            switch (eType)
            {
            case COpcText.Type.Literal:
                Module1.ClearString((COpcString*)((nint)text + 20));
                *((sbyte*)((nint)text + 24)) = 0;
                *((sbyte*)((nint)text + 25)) = 1;
                *((sbyte*)((nint)text + 26)) = 0;
                break;
            case COpcText.Type.NonWhitespace:
                *((sbyte*)((nint)text + 25)) = 1;
                *((sbyte*)((nint)text + 27)) = 1;
                break;
            case COpcText.Type.Whitespace:
                *((sbyte*)((nint)text + 24)) = 0;
                *((sbyte*)((nint)text + 27)) = 1;
                break;
            case COpcText.Type.Delimited:
                Module1.ClearString((COpcString*)((nint)text + 32));
                *((sbyte*)((nint)text + 25)) = 0;
                *((sbyte*)((nint)text + 26)) = 0;
                *((sbyte*)((nint)text + 27)) = 0;
                *((sbyte*)((nint)text + 28)) = 0;
                *((sbyte*)((nint)text + 36)) = 0;
                break;
            }
        }
        
        /// <summary>
        /// The getters and setters below read or write single fields at the offsets listed for
        /// ResetText. None of them checks its COpcText pointer.
        /// </summary>
        internal static unsafe COpcText.Type GetTextType(COpcText* text) {
            return (COpcText.Type)(*((int*)((nint)text + 4)));
        }
        
        /// <summary>
        /// The token value shares the string rules above, so a token that has not been filled yet
        /// returns null rather than an empty string.
        /// </summary>
        internal static unsafe char* GetTextValue(COpcText* text) {
            return Module1.GetWideString((COpcString*)((nint)text + 8));
        }
        
        internal static unsafe uint GetTextMaxLength(COpcText* text) {
            return (uint)(*((int*)((nint)text + 12)));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsTextTruncated(COpcText* text) {
            return *((byte*)((nint)text + 16)) != 0;
        }
        
        internal static unsafe char* GetSearchText(COpcText* text) {
            return Module1.GetWideString((COpcString*)((nint)text + 20));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsSearchAnywhere(COpcText* text) {
            return *((byte*)((nint)text + 24)) != 0;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsSkipLeading(COpcText* text) {
            return *((byte*)((nint)text + 25)) != 0;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsIgnoreCase(COpcText* text) {
            return *((byte*)((nint)text + 26)) != 0;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsEofDelim(COpcText* text) {
            return *((byte*)((nint)text + 27)) != 0;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsSkipWhitespace(COpcText* text) {
            return *((byte*)((nint)text + 28)) != 0;
        }
        
        internal static unsafe char* GetDelims(COpcText* text) {
            return Module1.GetWideString((COpcString*)((nint)text + 32));
        }
        
        /// <summary>
        /// Writes the two quote characters into caller-supplied locations, and both pointers must
        /// be valid. After ResetText both receive 34.
        /// </summary>
        internal static unsafe void GetQuoteChars(COpcText* text, char* zStart, char* zEnd) {
            *((ushort*)zStart) = *((ushort*)((nint)text + 38));
            *((ushort*)zEnd) = *((ushort*)((nint)text + 40));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsAllowEscape(COpcText* text) {
            return *((byte*)((nint)text + 42)) != 0;
        }
        
        internal static unsafe void SetStart(COpcText* text, uint uStart) {
            *((int*)((nint)text + 44)) = (int)uStart;
        }
        
        internal static unsafe uint GetEnd(COpcText* text) {
            return (uint)(*((int*)((nint)text + 48)));
        }
        
        internal static unsafe void SetEnd(COpcText* text, uint uEnd) {
            *((int*)((nint)text + 48)) = (int)uEnd;
        }
        
        /// <summary>
        /// The halt character is stored here for IsHaltChar. ReadLiteral and ReadDelimited give up
        /// on a token when IsHaltChar reports a match.
        /// </summary>
        internal static unsafe void SetHaltChar(COpcText* text, [MarshalAs(UnmanagedType.U2)] char zHaltChar) {
            *((char*)((nint)text + 52)) = zHaltChar;
        }
        
        [return: MarshalAs(UnmanagedType.U2)]
        internal static unsafe char GetDelimChar(COpcText* text) {
            return (char)(*((ushort*)((nint)text + 60)));
        }
        
        internal static unsafe void SetDelimChar(COpcText* text, [MarshalAs(UnmanagedType.U2)] char zDelimChar) {
            *((char*)((nint)text + 60)) = zDelimChar;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsEof(COpcText* text) {
            return *((byte*)((nint)text + 62)) != 0;
        }
        
        /// <summary>
        /// ReadDelimited sets this when its scan reaches the end of the reader's data.
        /// </summary>
        internal static unsafe void SetEof(COpcText* text, [MarshalAs(UnmanagedType.U1)] bool bEof) {
            *((bool*)((nint)text + 62)) = bEof;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsNewLine(COpcText* text) {
            return *((byte*)((nint)text + 63)) != 0;
        }
        
        internal static unsafe void SetNewLine(COpcText* text, [MarshalAs(UnmanagedType.U1)] bool bNewLine) {
            *((bool*)((nint)text + 63)) = bNewLine;
        }
        
        /// <summary>
        /// With ignore-case on, each lowercase character goes through towupper before the
        /// comparison. Example: 'a' and 'A' both become 'A' and match. With ignore-case off they
        /// differ.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsEqual(COpcText* cToken, [MarshalAs(UnmanagedType.U2)] char zValue1, [MarshalAs(UnmanagedType.U2)] char zValue2) {
            if (Module1.IsIgnoreCase(cToken)) {
                ushort upper1 = (Module1.iswlower(zValue1) != 0) ? Module1.towupper(zValue1) : zValue1;
                ushort upper2 = (Module1.iswlower(zValue2) != 0) ? Module1.towupper(zValue2) : zValue2;
                return upper1 == upper2;
            }
            return zValue1 == zValue2;
        }
        
        /// <summary>
        /// A null pointer matches only another null. uSize uint.MaxValue means the whole strings
        /// are compared, and any other value limits the comparison to that many characters.
        /// ignore-case selects the _wcsicmp or _wcsnicmp form in each case.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsEqual(COpcText* cToken, char* szValue1, char* szValue2, uint uSize) {
            if (szValue1 == null || szValue2 == null) {
                return szValue1 == szValue2;
            }
            if (uSize == uint.MaxValue && Module1.IsIgnoreCase(cToken)) {
                return Module1.wcsicmp(szValue1, szValue2) == 0;
            }
            if (uSize == uint.MaxValue) {
                return Module1.wcscmp(szValue1, szValue2) == 0;
            }
            if (Module1.IsIgnoreCase(cToken)) {
                return Module1.wcsnicmp(szValue1, szValue2, uSize) == 0;
            }
            return Module1.wcsncmp(szValue1, szValue2, uSize) == 0;
        }
        
        /// <summary>
        /// Reader layout: +0 owned copy of the text, +4 its length, +8 the end limit that the read
        /// loops stop at, starting equal to the length. uLength uint.MaxValue means the text's own
        /// terminated length is used. Example: "hello" gives length 5 and a (5+1)*2 = 12-byte
        /// block. A null buffer leaves all three fields 0, so every read fails at once.
        /// </summary>
        internal static unsafe COpcTextReader* ConstructReader(COpcTextReader* reader, char* szBuffer, uint uLength) {
            *((int*)reader) = 0;
            *((int*)((nint)reader + 4)) = 0;
            *((int*)((nint)reader + 8)) = 0;
            if (szBuffer != null) {
                uint length = (uLength == uint.MaxValue) ? Module1.wcslen(szBuffer) : uLength;
                *((int*)((nint)reader + 4)) = (int)length;
                *((int*)reader) = (int)Module1.OpcAlloc((uint)((*((int*)((nint)reader + 4)) + 1) * 2));
                Module1.wcsncpy((char*)(*((int*)reader)), szBuffer, (uint)(*((int*)((nint)reader + 4))));
                *((int*)((nint)reader + 8)) = *((int*)((nint)reader + 4));
            }
            return reader;
        }

        /// <summary>
        /// Releases the reader's own copy of the text. OpcFree accepts the null left by a reader
        /// built from a null buffer.
        /// </summary>
        internal static unsafe void DestructReader(COpcTextReader* reader) {
            Module1.OpcFree((void*)(*((int*)reader)));
        }
        
        /// <summary>
        /// Copies characters uStart up to but not including uEnd into the token, then records an
        /// inclusive end. Example: uStart 2 and uEnd 5 copy 3 characters, with start 2 and end 4. A
        /// zero-width match gives an end one less than its start.
        /// </summary>
        internal static unsafe void CopyData(COpcTextReader* reader, COpcText* cText, uint uStart, uint uEnd) {
            Module1.SetText(cText, (char*)(*((int*)reader) + (int)(uStart * 2u)), uEnd - uStart);
            Module1.SetStart(cText, uStart);
            Module1.SetEnd(cText, uEnd - 1u);
        }
        
        /// <summary>
        /// Looks for the token's search text starting at GetReadStart. An empty or missing search
        /// text fails at once. With search-anywhere off, only the start position is compared before
        /// the loop breaks. With it on, each later position is tried until a halt character stops
        /// the search.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ReadLiteral(COpcTextReader* reader, COpcText* cText) {
            char* search = Module1.GetSearchText(cText);
            uint searchLength = (search != null) ? Module1.wcslen(search) : 0;
            if (searchLength == 0) {
                return false;
            }
            uint position = Module1.GetReadStart(reader, cText);
            // Fails when fewer characters remain than the search text needs. Example: end limit
            // 10, position 8 and search length 3 leave only 2 characters, so the result is false.
            if (searchLength > (uint)(*((int*)((nint)reader + 8)) - (int)position)) {
                return false;
            }
            // The last start tried is end minus the search length. Example: end limit 10 and a
            // 3-character search text try starts up to 7, whose match covers indexes 7 to 9.
            for (uint index = position; index < (uint)(*((int*)((nint)reader + 8)) - (int)searchLength + 1); index++) {
                if (Module1.IsHaltChar(reader, cText, index)) {
                    return false;
                }
                if (Module1.IsEqual(cText, (char*)(*((int*)reader) + (int)(index * 2u)), search, searchLength)) {
                    Module1.CopyData(reader, cText, index, index + searchLength);
                    return true;
                }
                // Without search-anywhere the literal must begin exactly at the read start, so one
                // failed comparison ends the search.
                if (!Module1.IsSearchAnywhere(cText)) {
                    break;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Collects characters from GetReadStart until IsDelimChar reports a delimiter, and a halt
        /// character fails the read. Example: for "ab,c" read from 0, if IsDelimChar reports the
        /// comma at index 2, the token is "ab" with start 0 and end 1. A start at or past the end
        /// limit fails without setting EOF.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ReadDelimited(COpcTextReader* reader, COpcText* cText) {
            uint start = Module1.GetReadStart(reader, cText);
            if (start >= (uint)(*((int*)((nint)reader + 8)))) {
                return false;
            }
            uint index;
            for (index = start; index < (uint)(*((int*)((nint)reader + 8))); index++) {
                if (Module1.IsHaltChar(reader, cText, index)) {
                    return false;
                }
                // The character where IsDelimChar is true is not part of the token.
                if (Module1.IsDelimChar(reader, cText, index)) {
                    Module1.CopyData(reader, cText, start, index);
                    return true;
                }
            }
            // The loop reached the end limit without finding a delimiter, so EOF is recorded in
            // every such case. The remaining characters become a token only when EOF-as-delimiter
            // is on, as InitText sets for the non-whitespace and whitespace types.
            if (index >= (uint)(*((int*)((nint)reader + 8)))) {
                Module1.SetEof(cText, true);
                if (Module1.IsEofDelim(cText)) {
                    Module1.CopyData(reader, cText, start, index);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Picks the reader for the token's type. Types other than the four handled give false
        /// without touching the reader.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool GetNextToken(COpcTextReader* reader, COpcText* cText) {
            switch (Module1.GetTextType(cText))
            {
            case COpcText.Type.Literal:
                return Module1.ReadLiteral(reader, cText);
            case COpcText.Type.NonWhitespace:
                return Module1.ReadNonWhitespace(reader, cText);
            case COpcText.Type.Whitespace:
                return Module1.ReadWhitespace(reader, cText);
            case COpcText.Type.Delimited:
                return Module1.ReadDelimited(reader, cText);
            default:
                return false;
            }
        }

        internal static unsafe void OpcAssert([MarshalAs(UnmanagedType.U1)] bool bCondition, char* szMessage) {
        }
        
        /// <summary>
        /// All dynamic memory of the string and reader helpers goes through this pair. OpcFree
        /// skips null, so callers can release fields that were never filled.
        /// </summary>
        internal static unsafe void* OpcAlloc(uint tSize) {
            return Module1.CoTaskMemAlloc(tSize);
        }
        
        internal static unsafe void OpcFree(void* pBlock) {
            if (pBlock != null) {
                Module1.CoTaskMemFree(pBlock);
            }
        }
        
        /// <summary>
        /// Unlike DupString, an empty string is copied here and only null input gives null. The
        /// copy comes from OpcAlloc and must go back through OpcFree.
        /// </summary>
        internal static unsafe sbyte* OpcStrDup(sbyte* szValue) {
            sbyte* copy = null;
            if (szValue != null) {
                copy = (sbyte*)Module1.OpcAlloc(Module1.strlen(szValue) + 1);
                Module1.strcpy(copy, szValue);
            }
            return copy;
        }
        
        /// <summary>
        /// Wide form: (length+1)*2 bytes are reserved, so "ab" takes 6 bytes, terminator included.
        /// </summary>
        internal static unsafe char* OpcStrDup(char* szValue) {
            char* copy = null;
            if (szValue != null) {
                copy = (char*)Module1.OpcAlloc((Module1.wcslen(szValue) + 1) * 2);
                Module1.wcscpy(copy, szValue);
            }
            return copy;
        }
        
        /// <summary>
        /// The application handle is stored at +152 before the native create runs.
        /// OnRefreshInputCache, AttachDeviceItem and DetachDeviceItem later read it from there to
        /// name the item to GenericServerAPI.
        /// </summary>
        internal static unsafe int CreateDeviceItem(CMyDeviceItem* item, uint dwAppItemHandle, char* szItemID, uint dwAccessRights, tagVARIANT* pvValue, int fActive, uint dwBlobSize, byte* pBlob, char* szAccessPath, tagOPCEUTYPE eEUType, tagVARIANT* pvEUInfo) {
            *((int*)((nint)item + 152)) = (int)dwAppItemHandle;
            return Module1.DeviceItemCreate((CDeviceItem*)item, szItemID, dwAccessRights, pvValue, fActive, dwBlobSize, pBlob, szAccessPath, eEUType, pvEUInfo);
        }
        
        internal static uint GetServerVersion() {
            return 3;
        }
        
        /// <summary>
        /// Writes an empty string into lpa first, so the buffer holds valid text even when
        /// conversion fails. Length -1 converts up to and including lpw's terminator, and nChars is
        /// the byte capacity of lpa. A null pointer or a failed conversion returns null, otherwise
        /// lpa is returned.
        /// </summary>
        internal static unsafe sbyte* AtlW2AHelper(sbyte* lpa, char* lpw, int nChars, uint acp) {
            if (lpa == null || lpw == null) {
                return null;
            }
            *lpa = 0;
            int written = Module1.WideCharToMultiByte(acp, 0, lpw, -1, lpa, nChars, null, null);
            if (written == 0) {
                return null;
            }
            return lpa;
        }
        
        internal static unsafe int LoadFromFile(COCSServerBase* server, char* FileName) {
            return -2147467263;
        }
        
        internal static unsafe int SaveToFile(COCSServerBase* server, char* FileName) {
            return -2147467263;
        }
        
        /// <summary>
        /// Returns the same pointer. No conversion or copy takes place.
        /// </summary>
        internal static unsafe char* T2W(char* lp) {
            return lp;
        }

        internal static unsafe void RaiseSystemException(uint dwExceptionCode, uint dwExceptionFlags) {
            Module1.RaiseException(dwExceptionCode, dwExceptionFlags, 0, null);
        }
        
        /// <summary>
        /// Layout: +0 property ID, +4 variant type, +8 description pointer. The description is
        /// stored as given, not copied, so its text must outlive the property.
        /// </summary>
        internal static unsafe CItemProperty* ConstructItemProperty(CItemProperty* property, uint dwID, ushort vt, char* pwszNewDescr) {
            *((int*)property) = (int)dwID;
            *((ushort*)((nint)property + 4)) = vt;
            *((int*)((nint)property + 8)) = (int)pwszNewDescr;
            return property;
        }
        
        /// <summary>
        /// A nonzero value at +96 makes GetServerStatus fail without reporting any status.
        /// </summary>
        internal static unsafe int GetInitFailure(CServerClassHandler* handler) {
            return *((int*)((nint)handler + 96));
        }
        
        /// <summary>
        /// Appends at the end: the insert index is the array's current count, read from the
        /// property array embedded at +148.
        /// </summary>
        internal static unsafe int AddItemProperty(CServerClassHandler* handler, CItemProperty* pProp) {
            return Module1.InsertProperty((CItemPropertyArray*)((nint)handler + 148), Module1.GetPropertyCount((CItemPropertyArray*)((nint)handler + 148)), pProp);
        }
        
        internal static unsafe char* GetWideStringBuffer(CWideString* str) {
            return (char*)(*((int*)str));
        }
        
        /// <summary>
        /// The server state lives at +216, the bandwidth at +224, and the root branch is embedded
        /// at +228.
        /// </summary>
        internal static unsafe tagOPCSERVERSTATE GetServerState(CMyDataServer* server) {
            return (tagOPCSERVERSTATE)(*((int*)((nint)server + 216)));
        }
        
        /// <summary>
        /// Each state change also writes 1 to the int at +220.
        /// </summary>
        internal static unsafe void SetServerState(CMyDataServer* server, tagOPCSERVERSTATE serverState) {
            *((int*)((nint)server + 216)) = (int)serverState;
            *((int*)((nint)server + 220)) = 1;
        }
        
        internal static unsafe uint GetBandWidth(CMyDataServer* server) {
            return (uint)(*((int*)((nint)server + 224)));
        }
        
        /// <summary>
        /// Returns an address inside the server object rather than a stored pointer, so the branch
        /// lives exactly as long as the server.
        /// </summary>
        internal static unsafe CSASBranch* GetRootBranch(CMyDataServer* server) {
            return (CSASBranch*)((nint)server + 228);
        }
        
        internal static unsafe CWideStringArray* ConstructWideStringArray(CWideStringArray* array) {
            Module1.ConstructWideStringAtlArray((ATL.CWideStringAtlArray*)array);
            return array;
        }
        
        internal static unsafe CDeviceItemArray* ConstructDeviceItemArray(CDeviceItemArray* array) {
            Module1.ConstructDeviceItemAtlArray((ATL.CDeviceItemAtlArray*)array);
            return array;
        }
        
        /// <summary>
        /// Fails with a fixed error code while the init-failure field is set, leaving all three
        /// outputs untouched. On success the vendor output receives the global gVendorName pointer
        /// itself, not a copy.
        /// </summary>
        internal static unsafe int GetServerStatus(CMyDataServer* server, uint* dwBandWidth, tagOPCSERVERSTATE* dwServerState, char** strVendor) {
            if (Module1.GetInitFailure((CServerClassHandler*)server) != 0) {
                return -2147467259;
            }
            *((int*)dwBandWidth) = (int)Module1.GetBandWidth(server);
            *((int*)dwServerState) = (int)Module1.GetServerState(server);
            *((int*)strVendor) = (int)Module1.gVendorName;
            return 0;
        }
        
        /// <summary>
        /// Only when GenericServerAPI accepts the client does the connection's custom data become
        /// the root branch. GetFullItemID later reads that pointer back as the branch to build item
        /// IDs from.
        /// </summary>
        internal static unsafe int OnClientConnect(CMyDataServer* server, void** ppCustomData) {
            int hr = GenericServerAPI.OnClientConnect();
            if (hr == 0) {
                *((int*)ppCustomData) = (int)Module1.GetRootBranch(server);
                return 0;
            }
            return hr;
        }
        
        internal static unsafe int OnClientDisconnect(CMyDataServer* server, void** ppCustomData) {
            return GenericServerAPI.OnClientDisconnect();
        }
        
        /// <summary>
        /// Accepts every item definition and returns 0 without reading them.
        /// </summary>
        internal static unsafe int OnValidateItems(CMyDataServer* server, uint dwNumItems, tagOPCITEMDEF* pItemDefs) {
            return 0;
        }
        
        /// <summary>
        /// Asks GenericServerAPI to refresh the given device items by their application handles.
        /// With no items, OnRefreshItems(0, null) is sent only when gUseOnRefreshItems is set, and
        /// a negative result gives 1. Null entries in pDevItemPtr are skipped, so the handle list
        /// can be shorter than dwNumItems. On success 0 is returned.
        /// </summary>
        internal static unsafe int OnRefreshInputCache(CMyDataServer* server, tagOCS_REFRESH_REASON dwReason, uint dwNumItems, CDeviceItem** pDevItemPtr, int* pErrors) {
            if (dwNumItems == 0) {
                if (Module1.gUseOnRefreshItems) {
                    if (GenericServerAPI.OnRefreshItems(0, null) < 0) {
                        return 1;
                    }
                }
                return 0;
            }
            // Above 1073741823 items, the 4-byte-per-handle product would wrap in 32 bits:
            // 1073741824 * 4 becomes 0. uint.MaxValue is requested instead, so the request is
            // never a wrapped small size.
            uint size = (dwNumItems <= 1073741823) ? dwNumItems * 4 : uint.MaxValue;
            int* handles = (int*)Module1.NewBuffer(size);
            int hr;
            if (handles == null) {
                hr = -2147024882;
            }
            else {
                int count = 0;
                for (uint index = 0; index < dwNumItems; index++) {
                    CMyDeviceItem* item = (CMyDeviceItem*)(*((int*)((nint)pDevItemPtr + (int)(index * 4))));
                    if (item != null) {
                        handles[count] = *((int*)((nint)item + 152));
                        count = count + 1;
                    }
                }
                hr = GenericServerAPI.OnRefreshItems((uint)count, handles);
                Module1.DeleteBuffer(handles);
                if (hr >= 0) {
                    return 0;
                }
            }
            // Reached when the handle buffer could not be allocated or OnRefreshItems failed.
            // Every non-null item gets that HRESULT in its error slot, null entries keep their
            // slots untouched, and the method returns 1.
            for (uint index = 0; index < dwNumItems; index++) {
                if (*((int*)((nint)pDevItemPtr + (int)(index * 4))) != 0) {
                    *((int*)((nint)pErrors + (int)(index * 4))) = hr;
                }
            }
            return 1;
        }
        
        internal static unsafe tagOPCNAMESPACETYPE GetNameSpaceType(CMyDataServer* server) {
            return tagOPCNAMESPACETYPE.OPC_NS_HIERARCHIAL;
        }
        
        /// <summary>
        /// Browse mode 0 builds the ID from the branch stored by OnClientConnect while holding the
        /// server's read lock at +176. Any other mode leaves it to
        /// GenericServerAPI.OnBrowseGetFullItemID.
        /// </summary>
        internal static unsafe int GetFullItemID(CMyDataServer* server, char* szActualPosition, char* szItemDataID, char** szItemID, void** ppCustomData) {
            int hr;
            if (Module1.gdwBrowseMode == 0) {
                CSASBranch* branch = (CSASBranch*)(*((int*)ppCustomData));
                Module1.RWLockBeginReading((CRWLock*)((nint)server + 176));
                hr = Module1.BuildFullItemID(branch, szItemDataID, szItemID);
                Module1.RWLockEndReading((CRWLock*)((nint)server + 176));
            }
            else {
                hr = GenericServerAPI.OnBrowseGetFullItemID(szActualPosition, szItemDataID, szItemID);
            }
            return hr;
        }
        
        /// <summary>
        /// Under the write lock at +176, the branch tree under the root is cleared first and then
        /// the device item array at +164. Readers in GetFullItemID therefore never see the tree
        /// half removed. It returns 0 in every case.
        /// </summary>
        internal static unsafe int RemoveAllItems(CMyDataServer* server) {
            Module1.RWLockBeginWriting((CRWLock*)((nint)server + 176));
            Module1.DeleteChildren(Module1.GetRootBranch(server), 0);
            Module1.DeleteAllDeviceItems((CDeviceItemArray*)((nint)server + 164));
            Module1.RWLockEndWriting((CRWLock*)((nint)server + 176));
            return 0;
        }
        
        /// <summary>
        /// Five 32-bit pointer slots, all starting at 0 so FreeIOData can tell filled slots from
        /// empty ones.
        /// </summary>
        internal static unsafe CIODataDLL* ConstructIODataDLL(CIODataDLL* data) {
            *((int*)data) = 0;
            *((int*)((nint)data + 4)) = 0;
            *((int*)((nint)data + 8)) = 0;
            *((int*)((nint)data + 12)) = 0;
            *((int*)((nint)data + 16)) = 0;
            return data;
        }
        
        internal static unsafe void DestructIODataDLL(CIODataDLL* data) {
            Module1.FreeIOData(data);
        }
        
        /// <summary>
        /// Each filled slot goes back through DeleteBuffer and every slot is then zeroed. A second
        /// call finds nothing to release.
        /// </summary>
        internal static unsafe void FreeIOData(CIODataDLL* data) {
            if (*((int*)data) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)data)));
            }
            if (*((int*)((nint)data + 4)) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)((nint)data + 4))));
            }
            if (*((int*)((nint)data + 8)) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)((nint)data + 8))));
            }
            if (*((int*)((nint)data + 12)) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)((nint)data + 12))));
            }
            if (*((int*)((nint)data + 16)) != 0) {
                Module1.DeleteBuffer((void*)(*((int*)((nint)data + 16))));
            }
            *((int*)data) = 0;
            *((int*)((nint)data + 4)) = 0;
            *((int*)((nint)data + 8)) = 0;
            *((int*)((nint)data + 12)) = 0;
            *((int*)((nint)data + 16)) = 0;
        }
        
        /// <summary>
        /// An item that is not in the array is not an error: 0 is returned and the array is
        /// unchanged.
        /// </summary>
        internal static unsafe int RemoveDeviceItem(CDeviceItemArray* array, CMyDeviceItem** item) {
            int index = Module1.FindDeviceItem((ATL.CDeviceItemAtlArray*)array, item);
            if (index == -1) {
                return 0;
            }
            return Module1.DeleteDeviceItemAt(array, index);
        }
        
        /// <summary>
        /// ATL array layout: +0 element storage, +4 count, +8 capacity. All start at 0, and the
        /// first AddDeviceItem allocates.
        /// </summary>
        internal static unsafe ATL.CDeviceItemAtlArray* ConstructDeviceItemAtlArray(ATL.CDeviceItemAtlArray* array) {
            *((int*)array) = 0;
            *((int*)((nint)array + 4)) = 0;
            *((int*)((nint)array + 8)) = 0;
            return array;
        }
        
        internal static unsafe int GetDeviceItemCount(ATL.CDeviceItemAtlArray* array) {
            return *((int*)((nint)array + 4));
        }
        
        /// <summary>
        /// Appends one item pointer and returns 1, or 0 when the array cannot grow. A failed growth
        /// leaves storage, count and capacity unchanged.
        /// </summary>
        internal static unsafe int AddDeviceItem(ATL.CDeviceItemAtlArray* array, CMyDeviceItem** element) {
            if (*((int*)((nint)array + 4)) == *((int*)((nint)array + 8))) {
                // An element that points into the array's own storage would be left dangling by
                // the reallocation, so AtlThrow is called for it.
                bool outside = (nuint)element < (uint)(*((int*)array)) || (nuint)element >= (uint)(*((int*)array) + *((int*)((nint)array + 8)) * 4);
                if (!outside) {
                    Module1.AtlThrow(-2147467259);
                }
                // Doubling sequence: capacity 0 grows to 1, then 2, 4, 8. The doubling uses the
                // count, which equals the capacity at this point.
                int newCapacity = (*((int*)((nint)array + 8)) == 0) ? 1 : *((int*)((nint)array + 4)) * 2;
                // 536870911 is the largest count whose 4-byte slots, 2147483644 bytes, still fit
                // in 32 bits. A negative value means the doubling overflowed int.
                if (newCapacity < 0 || (uint)newCapacity > 536870911) {
                    return 0;
                }
                CMyDeviceItem** data = (CMyDeviceItem**)Module1._recalloc((void*)(*((int*)array)), (uint)newCapacity, 4);
                if (data == null) {
                    return 0;
                }
                *((int*)((nint)array + 8)) = newCapacity;
                *((int*)array) = (int)data;
            }
            // The new pointer goes into slot count, and count is raised only after the slot has
            // been written.
            Module1.ConstructDeviceItemAt(array, *((int*)((nint)array + 4)), element);
            *((int*)((nint)array + 4)) = *((int*)((nint)array + 4)) + 1;
            return 1;
        }
        
        /// <summary>
        /// An index below 0 or at or past the count raises a system exception before any element is
        /// read.
        /// </summary>
        internal static unsafe CMyDeviceItem** GetDeviceItemAt(ATL.CDeviceItemAtlArray* array, int nIndex) {
            if (nIndex < 0 || nIndex >= *((int*)((nint)array + 4))) {
                Module1.RaiseSystemException(3221225612u, 1);
            }
            return (CMyDeviceItem**)(*((int*)array) + nIndex * 4);
        }
        
        internal static unsafe ATL.CWideStringAtlArray* ConstructWideStringAtlArray(ATL.CWideStringAtlArray* array) {
            *((int*)array) = 0;
            *((int*)((nint)array + 4)) = 0;
            *((int*)((nint)array + 8)) = 0;
            return array;
        }
        
        /// <summary>
        /// Same growth scheme and limits as AddDeviceItem, for CWideString pointers.
        /// </summary>
        internal static unsafe int AddWideString(ATL.CWideStringAtlArray* array, CWideString** element) {
            if (*((int*)((nint)array + 4)) == *((int*)((nint)array + 8))) {
                bool outside = (nuint)element < (uint)(*((int*)array)) || (nuint)element >= (uint)(*((int*)array) + *((int*)((nint)array + 8)) * 4);
                if (!outside) {
                    Module1.AtlThrow(-2147467259);
                }
                int newCapacity = (*((int*)((nint)array + 8)) == 0) ? 1 : *((int*)((nint)array + 4)) * 2;
                if (newCapacity < 0 || (uint)newCapacity > 536870911) {
                    return 0;
                }
                CWideString** data = (CWideString**)Module1._recalloc((void*)(*((int*)array)), (uint)newCapacity, 4);
                if (data == null) {
                    return 0;
                }
                *((int*)((nint)array + 8)) = newCapacity;
                *((int*)array) = (int)data;
            }
            Module1.ConstructWideStringAt(array, *((int*)((nint)array + 4)), element);
            *((int*)((nint)array + 4)) = *((int*)((nint)array + 4)) + 1;
            return 1;
        }
        
        /// <summary>
        /// Linear scan comparing pointer values through DeviceItemEquals. It returns the first
        /// matching index, or -1 when the item is absent.
        /// </summary>
        internal static unsafe int FindDeviceItem(ATL.CDeviceItemAtlArray* array, CMyDeviceItem** element) {
            for (int index = 0; index < *((int*)((nint)array + 4)); index++) {
                if (Module1.DeviceItemEquals((CMyDeviceItem**)(*((int*)array) + index * 4), element)) {
                    return index;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Destroys the native string in place. Bit 0 of flags then decides whether its memory is
        /// also released, so objects that live inside another block pass 0.
        /// </summary>
        internal static unsafe void* DeleteWideString(CWideString* str, uint flags) {
            Module1.WideStringDestruct(str);
            if ((flags & 1) != 0) {
                Module1.delete(str);
            }
            return str;
        }
        
        /// <summary>
        /// Identity test: two slots are equal only when they hold the same item pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool DeviceItemEquals(CMyDeviceItem** item1, CMyDeviceItem** item2) {
            return *((int*)item1) == *((int*)item2);
        }
        
        internal static unsafe ATL.CDeviceItemAtlArray.Wrapper* ConstructDeviceItemWrapper(ATL.CDeviceItemAtlArray.Wrapper* wrapper, CMyDeviceItem** _t) {
            *((int*)wrapper) = *((int*)_t);
            return wrapper;
        }
        
        internal static unsafe ATL.CWideStringAtlArray.Wrapper* ConstructWideStringWrapper(ATL.CWideStringAtlArray.Wrapper* wrapper, CWideString** _t) {
            *((int*)wrapper) = *((int*)_t);
            return wrapper;
        }
        
        internal static unsafe void DestructDeviceItemArray(ATL.CDeviceItemAtlArray* array) {
            Module1.RemoveAllDeviceItems(array);
        }
        
        internal static unsafe void DestructWideStringArray(ATL.CWideStringAtlArray* array) {
            Module1.RemoveAllWideStrings(array);
        }
        
        /// <summary>
        /// Placement forms: the returned address is the one passed in and nothing is allocated. The
        /// matching delete releases nothing.
        /// </summary>
        internal static unsafe void* PlacementNewDeviceItem(uint size, CMyDeviceItem** where) {
            return where;
        }
        
        internal static unsafe void PlacementDeleteDeviceItem(void* block, CMyDeviceItem** where) {
        }
        
        internal static unsafe void* PlacementNewWideString(uint size, CWideString** where) {
            return where;
        }
        
        internal static unsafe void PlacementDeleteWideString(void* block, CWideString** where) {
        }
        
        /// <summary>
        /// Releases only the pointer storage, not the items it points to, then zeroes count and
        /// capacity so the next add starts at capacity 1.
        /// </summary>
        internal static unsafe void RemoveAllDeviceItems(ATL.CDeviceItemAtlArray* array) {
            if (*((int*)array) != 0) {
                Module1.free((void*)(*((int*)array)));
                *((int*)array) = 0;
            }
            *((int*)((nint)array + 4)) = 0;
            *((int*)((nint)array + 8)) = 0;
        }
        
        internal static unsafe void RemoveAllWideStrings(ATL.CWideStringAtlArray* array) {
            if (*((int*)array) != 0) {
                Module1.free((void*)(*((int*)array)));
                *((int*)array) = 0;
            }
            *((int*)((nint)array + 4)) = 0;
            *((int*)((nint)array + 8)) = 0;
        }
        
        /// <summary>
        /// Forwards to the native wcsrchr. It returns the last occurrence of _Ch in _Str, or null
        /// when there is none.
        /// </summary>
        internal static unsafe char* wcsrchr(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch) {
            return Module1.FindLastChar(_Str, _Ch);
        }
        
        /// <summary>
        /// Values that are 0 or negative as int pass through unchanged, so 0 stays success and an
        /// existing HRESULT is not wrapped again. A positive code keeps its low 16 bits and gains
        /// 0x80070000. Example: 5 becomes 0x80070005, that is -2147024891.
        /// </summary>
        internal static int HRESULT_FROM_WIN32(uint x) {
            uint result;
            if (((int)(x) <= 0)) {
                result = x;
            }
            else {
                result = (((x & 65535) | 458752) | 2147483648);
            }
            return (int)result;
        }
        
        /// <summary>
        /// Multiplies in 64 bits and rejects products above 32 bits. Example: 65536 * 65536 =
        /// 4294967296 fails with HRESULT_FROM_WIN32(534) and leaves *piResult untouched, while 1000
        /// * 3 stores 3000 and returns 0.
        /// </summary>
        internal static unsafe int MultiplyChecked(uint* piResult, uint iLeft, uint iRight) {
            ulong product = ((ulong)iLeft) * ((ulong)iRight);
            if (product > 4294967295) {
                return Module1.HRESULT_FROM_WIN32(534);
            }
            *piResult = (uint)product;
            return 0;
        }
        
        /// <summary>
        /// Only zeroes the 24 bytes. InitCriticalSection must run before LockCriticalSection or
        /// UnlockCriticalSection is used.
        /// </summary>
        internal static unsafe ATL.CComCriticalSection* ConstructCriticalSection(ATL.CComCriticalSection* section) {
            Module1.memset(section, 0, 24);
            return section;
        }
        
        internal static unsafe void DestructCriticalSection(ATL.CComCriticalSection* section) {
        }
        
        internal static unsafe int LockCriticalSection(ATL.CComCriticalSection* section) {
            Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)section);
            return 0;
        }
        
        internal static unsafe int UnlockCriticalSection(ATL.CComCriticalSection* section) {
            Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)section);
            return 0;
        }
        
        /// <summary>
        /// Uses a spin count of 0. A failure is returned as an HRESULT built from GetLastError, and
        /// success gives 0.
        /// </summary>
        internal static unsafe int InitCriticalSection(ATL.CComCriticalSection* section) {
            int hr = 0;
            if (Module1.InitializeCriticalSectionAndSpinCount((_RTL_CRITICAL_SECTION*)section, 0) == 0) {
                hr = Module1.HRESULT_FROM_WIN32(Module1.GetLastError());
            }
            return hr;
        }
        
        internal static unsafe void* @new(uint size, void* _Where) {
            return _Where;
        }
        
        internal static unsafe void delete(void* block, void* where) {
        }
        
        /// <summary>
        /// A plex begins with a 4-byte link to the next plex. Its payload starts right after that
        /// link.
        /// </summary>
        internal static unsafe void* GetPlexData(ATL.CAtlPlex* plex) {
            return (void*)((nint)plex + 4);
        }
        
        /// <summary>
        /// Walks the chain through the link stored at the start of each plex, reading it before
        /// free releases the block.
        /// </summary>
        internal static unsafe void FreePlexChain(ATL.CAtlPlex* plex) {
            ATL.CAtlPlex* current = plex;
            while (current != null) {
                ATL.CAtlPlex* next = (ATL.CAtlPlex*)(*((int*)current));
                Module1.free(current);
                current = next;
            }
        }
        
        /// <summary>
        /// A leaf begins with its CWideString name, so the leaf pointer doubles as the name
        /// pointer. The device item pointer follows at +4.
        /// </summary>
        internal static unsafe CWideString* GetLeafName(CSASLeaf* leaf) {
            return (CWideString*)leaf;
        }
        
        internal static unsafe CDeviceItem* GetLeafDeviceItem(CSASLeaf* leaf) {
            return (CDeviceItem*)(*((int*)((nint)leaf + 4)));
        }
        
        /// <summary>
        /// The device item is attached only when setting the name succeeded. On failure the leaf
        /// keeps its previous item and the error is returned.
        /// </summary>
        internal static unsafe int CreateLeaf(CSASLeaf* leaf, char* szName, CDeviceItem* pDItem) {
            int hr = Module1.WideStringSetString((CWideString*)leaf, szName);
            if (hr >= 0) {
                *((int*)((nint)leaf + 4)) = (int)pDItem;
            }
            return hr;
        }
        
        /// <summary>
        /// Same pattern as DeleteWideString: destroy in place, and release the memory only when bit
        /// 0 of flags is set.
        /// </summary>
        internal static unsafe void* DeleteBranch(CSASBranch* branch, uint flags) {
            Module1.DestructBranch(branch);
            if ((flags & 1) != 0) {
                Module1.delete(branch);
            }
            return branch;
        }
        
        internal static unsafe void* DeleteLeaf(CSASLeaf* leaf, uint flags) {
            Module1.DestructLeaf(leaf);
            if ((flags & 1) != 0) {
                Module1.delete(leaf);
            }
            return leaf;
        }
        
        /// <summary>
        /// Passes null for the second argument of BrowseBranchLeafs and forwards every filter
        /// unchanged.
        /// </summary>
        internal static unsafe int BrowseLeafs(CSASBranch* branch, char* szFilterCriteria, ushort vtDataTypeFilter, uint dwAccessRightsFilter, uint* pdwNumOfLeafs, char*** ppszLeafs) {
            return Module1.BrowseBranchLeafs(branch, null, szFilterCriteria, vtDataTypeFilter, dwAccessRightsFilter, pdwNumOfLeafs, ppszLeafs);
        }
        
        /// <summary>
        /// An empty filter, whose first character is 0, matches everything and returns 1. Otherwise
        /// MatchPattern is called with case sensitivity 0. The filter pointer must not be null,
        /// since its first character is read.
        /// </summary>
        internal static unsafe int MatchFilter(CSASBranch* branch, char* szName, char* szFilterCriteria, int fFilterBranch) {
            if (*((ushort*)szFilterCriteria) != 0) {
                return Module1.MatchPattern(szName, szFilterCriteria, 0);
            }
            return 1;
        }
        
        /// <summary>
        /// Allocates sizeNew bytes and copies sizeOld bytes from the old block, so callers must
        /// keep sizeOld at or below sizeNew. If allocation fails, null is returned and the old
        /// block stays valid. A null memblock just yields a new block.
        /// </summary>
        internal static unsafe void* ReallocBuffer(CSASBranch* branch, void* memblock, uint sizeOld, uint sizeNew) {
            void* block = Module1.NewBuffer(sizeNew);
            if (block != null && memblock != null) {
                Module1.memcpy(block, memblock, sizeOld);
                Module1.DeleteBuffer(memblock);
            }
            return block;
        }
        
        /// <summary>
        /// Rejects the sum when it would pass uint.MaxValue. Example: 4294967290 + 10 fails, since
        /// only 5 is left, while 4294967290 + 5 stores 4294967295.
        /// </summary>
        internal static unsafe int AddChecked(uint* ptResult, uint tLeft, uint tRight) {
            if ((uint.MaxValue - tLeft) < tRight) {
                return Module1.HRESULT_FROM_WIN32(534);
            }
            *ptResult = tLeft + tRight;
            return 0;
        }
        
        /// <summary>
        /// Map layout: +0 bin array (0 until the first insert), +4 element count, +8 bin count,
        /// +12, +16 and +20 the optimal, low and high load factors, +24 upper count bound, +28
        /// lower count bound, +32 rehash-lock depth, +36 nodes per block, +40 head of the block
        /// chain, +44 head of the free-node list. The -1 at +24 is replaced at once when
        /// SetBranchMapOptimalLoad computes both bounds.
        /// </summary>
        internal static unsafe ATL.CBranchMap* ConstructBranchMap(ATL.CBranchMap* map, uint nBins, float fOptimalLoad, float fLoThreshold, float fHiThreshold, uint nBlockSize) {
            *((int*)map) = 0;
            *((int*)((nint)map + 4)) = 0;
            *((int*)((nint)map + 8)) = (int)nBins;
            *((float*)((nint)map + 12)) = fOptimalLoad;
            *((float*)((nint)map + 16)) = fLoThreshold;
            *((float*)((nint)map + 20)) = fHiThreshold;
            *((int*)((nint)map + 24)) = -1;
            *((int*)((nint)map + 28)) = 0;
            *((int*)((nint)map + 32)) = 0;
            *((int*)((nint)map + 36)) = (int)nBlockSize;
            *((int*)((nint)map + 40)) = 0;
            *((int*)((nint)map + 44)) = 0;
            // bRehashNow is false because the map has no bins yet. Only the count bounds are
            // computed.
            Module1.SetBranchMapOptimalLoad(map, fOptimalLoad, fLoThreshold, fHiThreshold, false);
            return map;
        }
        
        internal static unsafe uint GetBranchMapCount(ATL.CBranchMap* map) {
            return (uint)(*((int*)((nint)map + 4)));
        }

        /// <summary>
        /// pos holds the current node and must not be null, because a null position is refused
        /// through AtlThrow. The position moves to the next node before the value slot at node+4 is
        /// handed back.
        /// </summary>
        internal static unsafe CSASBranch** GetNextBranch(ATL.CBranchMap* map, __POSITION** pos) {
            if (*((int*)pos) == 0) {
                Module1.AtlThrow(-2147467259);
            }
            ATL.CBranchMap.CNode* node = (ATL.CBranchMap.CNode*)(*((int*)pos));
            *((int*)pos) = (int)Module1.FindNextBranchNode(map, node);
            return (CSASBranch**)((nint)node + 4);
        }
        
        /// <summary>
        /// Same layout and set-up as ConstructBranchMap, for leaves.
        /// </summary>
        internal static unsafe ATL.CLeafMap* ConstructLeafMap(ATL.CLeafMap* map, uint nBins, float fOptimalLoad, float fLoThreshold, float fHiThreshold, uint nBlockSize) {
            *((int*)map) = 0;
            *((int*)((nint)map + 4)) = 0;
            *((int*)((nint)map + 8)) = (int)nBins;
            *((float*)((nint)map + 12)) = fOptimalLoad;
            *((float*)((nint)map + 16)) = fLoThreshold;
            *((float*)((nint)map + 20)) = fHiThreshold;
            *((int*)((nint)map + 24)) = -1;
            *((int*)((nint)map + 28)) = 0;
            *((int*)((nint)map + 32)) = 0;
            *((int*)((nint)map + 36)) = (int)nBlockSize;
            *((int*)((nint)map + 40)) = 0;
            *((int*)((nint)map + 44)) = 0;
            Module1.SetLeafMapOptimalLoad(map, fOptimalLoad, fLoThreshold, fHiThreshold, false);
            return map;
        }
        
        internal static unsafe uint GetLeafMapCount(ATL.CLeafMap* map) {
            return (uint)(*((int*)((nint)map + 4)));
        }
        
        internal static unsafe CSASLeaf** GetNextLeaf(ATL.CLeafMap* map, __POSITION** pos) {
            if (*((int*)pos) == 0) {
                Module1.AtlThrow(-2147467259);
            }
            ATL.CLeafMap.CNode* node = (ATL.CLeafMap.CNode*)(*((int*)pos));
            *((int*)pos) = (int)Module1.FindNextLeafNode(map, node);
            return (CSASLeaf**)((nint)node + 4);
        }
        
        /// <summary>
        /// Each node keeps its hash at +12, so rehashing can place it without hashing the key
        /// again.
        /// </summary>
        internal static unsafe uint GetLeafNodeHash(ATL.CLeafMap.CNode* node) {
            return (uint)(*((int*)((nint)node + 12)));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsBranchMapEmpty(ATL.CBranchMap* map) {
            return *((int*)((nint)map + 4)) == 0;
        }

        /// <summary>
        /// The lock at +32 is a depth counter. Disable and Enable calls nest, and rehashing stays
        /// blocked until every Disable has been matched.
        /// </summary>
        internal static unsafe void EnableBranchMapRehash(ATL.CBranchMap* map) {
            *((int*)((nint)map + 32)) = *((int*)((nint)map + 32)) - 1;
        }
        
        internal static unsafe void DisableBranchMapRehash(ATL.CBranchMap* map) {
            *((int*)((nint)map + 32)) = *((int*)((nint)map + 32)) + 1;
        }

        /// <summary>
        /// Stores the three load factors and recomputes the count bounds. When asked, it rehashes
        /// at once if the current count is already outside those bounds, to the size
        /// PickBranchMapSize chooses.
        /// </summary>
        internal static unsafe void SetBranchMapOptimalLoad(ATL.CBranchMap* map, float fOptimalLoad, float fLoThreshold, float fHiThreshold, [MarshalAs(UnmanagedType.U1)] bool bRehashNow) {
            *((float*)((nint)map + 12)) = fOptimalLoad;
            *((float*)((nint)map + 16)) = fLoThreshold;
            *((float*)((nint)map + 20)) = fHiThreshold;
            Module1.UpdateBranchMapThresholds(map);
            if (bRehashNow) {
                uint count = (uint)(*((int*)((nint)map + 4)));
                if (count > (uint)(*((int*)((nint)map + 24))) || count < (uint)(*((int*)((nint)map + 28)))) {
                    Module1.RehashBranchMap(map, Module1.PickBranchMapSize(map, count));
                }
            }
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsBranchMapLocked(ATL.CBranchMap* map) {
            return *((int*)((nint)map + 32)) != 0;
        }
        
        /// <summary>
        /// The freed node is pushed onto the free list through its link at +8 and the count drops
        /// by one. A count below the lower bound shrinks the bins unless rehashing is disabled.
        /// When the count reaches 0, all node blocks are released.
        /// </summary>
        internal static unsafe void FreeBranchNode(ATL.CBranchMap* map, ATL.CBranchMap.CNode* pNode) {
            if (pNode == null) {
                Module1.AtlThrow(-2147467259);
            }
            *((int*)((nint)pNode + 8)) = *((int*)((nint)map + 44));
            *((int*)((nint)map + 44)) = (int)pNode;
            *((int*)((nint)map + 4)) = *((int*)((nint)map + 4)) - 1;
            if ((uint)(*((int*)((nint)map + 4))) < (uint)(*((int*)((nint)map + 28))) && !Module1.IsBranchMapLocked(map)) {
                Module1.RehashBranchMap(map, Module1.PickBranchMapSize(map, (uint)(*((int*)((nint)map + 4)))));
            }
            if (*((int*)((nint)map + 4)) == 0) {
                Module1.FreeBranchPlexes(map);
            }
        }
        
        /// <summary>
        /// Clears the free list and releases the whole block chain. The count is not touched, so
        /// this belongs where the count has already reached 0, as in FreeBranchNode.
        /// </summary>
        internal static unsafe void FreeBranchPlexes(ATL.CBranchMap* map) {
            *((int*)((nint)map + 44)) = 0;
            if (*((int*)((nint)map + 40)) != 0) {
                Module1.FreePlexChain((ATL.CAtlPlex*)(*((int*)((nint)map + 40))));
                *((int*)((nint)map + 40)) = 0;
            }
        }
        
        internal static unsafe ATL.CBranchMap.CNode* NewBranchNode(ATL.CBranchMap* map, char** key, uint iBin, uint nHash) {
            // Bins are allocated on the first insert. A failed allocation calls AtlThrow instead of
            // returning null.
            if (*((int*)map) == 0) {
                if (!Module1.InitBranchMapHashTable(map, (uint)(*((int*)((nint)map + 8))), true)) {
                    Module1.AtlThrow(-2147024882);
                }
            }
            return Module1.AllocBranchNode(map, key, iBin, nHash);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsLeafMapEmpty(ATL.CLeafMap* map) {
            return *((int*)((nint)map + 4)) == 0;
        }
        
        internal static unsafe void EnableLeafMapRehash(ATL.CLeafMap* map) {
            *((int*)((nint)map + 32)) = *((int*)((nint)map + 32)) - 1;
        }
        
        internal static unsafe void DisableLeafMapRehash(ATL.CLeafMap* map) {
            *((int*)((nint)map + 32)) = *((int*)((nint)map + 32)) + 1;
        }

        internal static unsafe void SetLeafMapOptimalLoad(ATL.CLeafMap* map, float fOptimalLoad, float fLoThreshold, float fHiThreshold, [MarshalAs(UnmanagedType.U1)] bool bRehashNow) {
            *((float*)((nint)map + 12)) = fOptimalLoad;
            *((float*)((nint)map + 16)) = fLoThreshold;
            *((float*)((nint)map + 20)) = fHiThreshold;
            Module1.UpdateLeafMapThresholds(map);
            if (bRehashNow) {
                uint count = (uint)(*((int*)((nint)map + 4)));
                if (count > (uint)(*((int*)((nint)map + 24))) || count < (uint)(*((int*)((nint)map + 28)))) {
                    Module1.RehashLeafMap(map, Module1.PickLeafMapSize(map, count));
                }
            }
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsLeafMapLocked(ATL.CLeafMap* map) {
            return *((int*)((nint)map + 32)) != 0;
        }
        
        internal static unsafe void FreeLeafNode(ATL.CLeafMap* map, ATL.CLeafMap.CNode* pNode) {
            if (pNode == null) {
                Module1.AtlThrow(-2147467259);
            }
            *((int*)((nint)pNode + 8)) = *((int*)((nint)map + 44));
            *((int*)((nint)map + 44)) = (int)pNode;
            *((int*)((nint)map + 4)) = *((int*)((nint)map + 4)) - 1;
            if ((uint)(*((int*)((nint)map + 4))) < (uint)(*((int*)((nint)map + 28))) && !Module1.IsLeafMapLocked(map)) {
                Module1.RehashLeafMap(map, Module1.PickLeafMapSize(map, (uint)(*((int*)((nint)map + 4)))));
            }
            if (*((int*)((nint)map + 4)) == 0) {
                Module1.FreeLeafPlexes(map);
            }
        }
        
        /// <summary>
        /// Leaf-map form of FreeBranchPlexes: free list cleared, block chain released, count
        /// untouched.
        /// </summary>
        internal static unsafe void FreeLeafPlexes(ATL.CLeafMap* map) {
            *((int*)((nint)map + 44)) = 0;
            if (*((int*)((nint)map + 40)) != 0) {
                Module1.FreePlexChain((ATL.CAtlPlex*)(*((int*)((nint)map + 40))));
                *((int*)((nint)map + 40)) = 0;
            }
        }
        
        internal static unsafe ATL.CLeafMap.CNode* NewLeafNode(ATL.CLeafMap* map, char** key, uint iBin, uint nHash) {
            if (*((int*)map) == 0) {
                if (!Module1.InitLeafMapHashTable(map, (uint)(*((int*)((nint)map + 8))), true)) {
                    Module1.AtlThrow(-2147024882);
                }
            }
            return Module1.AllocLeafNode(map, key, iBin, nHash);
        }
        
        /// <summary>
        /// Multiply-by-33-and-add hash over the wide characters, wrapping modulo 2^32. Example:
        /// "AB" gives 0*33+65 = 65, then 65*33+66 = 2211.
        /// </summary>
        internal static unsafe uint HashString(char** str) {
            char* current = (char*)(*((int*)str));
            // A null key is refused through AtlThrow rather than hashed.
            if (current == null) {
                Module1.AtlThrow(-2147467259);
            }
            uint hash = 0;
            while (*((ushort*)current) != 0) {
                hash = (hash << 5) + hash + *((ushort*)current);
                current++;
            }
            return hash;
        }
        
        /// <summary>
        /// Compares key contents case-sensitively, not key pointers, so two separate copies of one
        /// name are the same key.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool StringKeyEquals(char** element1, char** element2) {
            return Module1.wcscmp((char*)(*((int*)element1)), (char*)(*((int*)element2))) == 0;
        }
        
        internal static unsafe uint GetBranchNodeHash(ATL.CBranchMap.CNode* node) {
            return (uint)(*((int*)((nint)node + 12)));
        }

        /// <summary>
        /// Upper bound = high factor × bin count, lower bound = low factor × bin count, both
        /// truncated. A lower bound under 17 becomes 0, which turns off shrinking. Example: 17 bins
        /// with factors 2.0 and 0.25 give 34 and 4, and 4 drops to 0.
        /// </summary>
        internal static unsafe void UpdateBranchMapThresholds(ATL.CBranchMap* map) {
            *((uint*)((nint)map + 24)) = (uint)((double)(*((float*)((nint)map + 20))) * (double)(float)(uint)(*((int*)((nint)map + 8))));
            *((uint*)((nint)map + 28)) = (uint)((double)(*((float*)((nint)map + 16))) * (double)(float)(uint)(*((int*)((nint)map + 8))));
            if ((uint)(*((int*)((nint)map + 28))) < 17) {
                *((int*)((nint)map + 28)) = 0;
            }
        }
        
        /// <summary>
        /// Same bound computation as for branch maps.
        /// </summary>
        internal static unsafe void UpdateLeafMapThresholds(ATL.CLeafMap* map) {
            *((uint*)((nint)map + 24)) = (uint)((double)(*((float*)((nint)map + 20))) * (double)(float)(uint)(*((int*)((nint)map + 8))));
            *((uint*)((nint)map + 28)) = (uint)((double)(*((float*)((nint)map + 16))) * (double)(float)(uint)(*((int*)((nint)map + 8))));
            if ((uint)(*((int*)((nint)map + 28))) < 17) {
                *((int*)((nint)map + 28)) = 0;
            }
        }
        
        /// <summary>
        /// The key pair takes the key pointer itself, not a copy of the string, so the name must
        /// outlive the node. The precomputed hash goes to +12.
        /// </summary>
        internal static unsafe ATL.CBranchMap.CNode* ConstructBranchNode(ATL.CBranchMap.CNode* node, char** key, uint nHash) {
            Module1.ConstructBranchPair((ATL.CBranchMap.CPair*)node, key);
            *((int*)((nint)node + 12)) = (int)nHash;
            return node;
        }
        
        internal static unsafe ATL.CLeafMap.CNode* ConstructLeafNode(ATL.CLeafMap.CNode* node, char** key, uint nHash) {
            Module1.ConstructLeafPair((ATL.CLeafMap.CPair*)node, key);
            *((int*)((nint)node + 12)) = (int)nHash;
            return node;
        }
        
        internal static unsafe ATL.CBranchMap.CPair* ConstructBranchPair(ATL.CBranchMap.CPair* pair, char** key) {
            *((int*)pair) = *((int*)key);
            return pair;
        }
        
        internal static unsafe ATL.CLeafMap.CPair* ConstructLeafPair(ATL.CLeafMap.CPair* pair, char** key) {
            *((int*)pair) = *((int*)key);
            return pair;
        }
        
        /// <summary>
        /// The native attach runs first. GenericServerAPI.OnAddItems is told only on an item's
        /// first attach, when the attach count is 1, and only if gUseOnAddItems is set. Its result
        /// is ignored, and a failed handle allocation skips the notice, so the return value is
        /// always DeviceItemAttach's.
        /// </summary>
        internal static unsafe int AttachDeviceItem(CMyDeviceItem* item) {
            int hr = Module1.DeviceItemAttach((CDeviceItem*)item);
            if (Module1.gUseOnAddItems) {
                if (Module1.DeviceItemAttachCount((CDeviceItem*)item) > 1) {
                    return hr;
                }
                int* handle = (int*)Module1.NewBuffer(4);
                if (handle == null) {
                    return hr;
                }
                *handle = *((int*)((nint)item + 152));
                GenericServerAPI.OnAddItems(1, handle);
                Module1.DeleteBuffer(handle);
            }
            return hr;
        }
        
        /// <summary>
        /// Counterpart of AttachDeviceItem. OnRemoveItems is sent only when the detach brings the
        /// attach count to 0 and gUseOnRemoveItems is set, and the result is always
        /// DeviceItemDetach's.
        /// </summary>
        internal static unsafe int DetachDeviceItem(CMyDeviceItem* item) {
            int hr = Module1.DeviceItemDetach((CDeviceItem*)item);
            if (Module1.gUseOnRemoveItems && Module1.DeviceItemAttachCount((CDeviceItem*)item) == 0) {
                int* handle = (int*)Module1.NewBuffer(4);
                if (handle == null) {
                    return hr;
                }
                *handle = *((int*)((nint)item + 152));
                GenericServerAPI.OnRemoveItems(1, handle);
                Module1.DeleteBuffer(handle);
            }
            return hr;
        }
        
        internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments) {
            return Module1.FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
        }
        
        internal static unsafe int MessageBox(HWND__* hWnd, char* lpText, char* lpCaption, uint uType) {
            return Module1.MessageBoxW(hWnd, lpText, lpCaption, uType);
        }
        
        internal static unsafe char* W2T(char* lp) {
            return lp;
        }
        
        /// <summary>
        /// Layout: +0 open key handle (0 when closed), +4 an int cleared together with it, +8 the
        /// transaction manager pointer, kept as given.
        /// </summary>
        internal static unsafe ATL.CRegKey* ConstructRegKey(ATL.CRegKey* key, ATL.CAtlTransactionManager* pTM) {
            *((int*)key) = 0;
            *((int*)((nint)key + 4)) = 0;
            *((int*)((nint)key + 8)) = (int)pTM;
            return key;
        }
        
        internal static unsafe void DestructRegKey(ATL.CRegKey* key) {
            Module1.CloseRegKey(key);
        }
        
        /// <summary>
        /// Returns RegCloseKey's result, or 0 when no key is open. Both fields are cleared either
        /// way, so a second close returns 0.
        /// </summary>
        internal static unsafe int CloseRegKey(ATL.CRegKey* key) {
            int result = 0;
            if (*((int*)key) != 0) {
                result = Module1.RegCloseKey((HKEY__*)(*((int*)key)));
                *((int*)key) = 0;
            }
            *((int*)((nint)key + 4)) = 0;
            return result;
        }
        
        /// <summary>
        /// Returns 13 without touching the registry when the value is null. Otherwise the byte size
        /// includes the terminator: "abc" gives (3+1)*2 = 8 bytes.
        /// </summary>
        internal static unsafe int SetRegStringValue(ATL.CRegKey* key, char* pszValueName, char* pszValue, uint dwType) {
            if (pszValue == null) {
                return 13;
            }
            return Module1.RegSetValueExW((HKEY__*)(*((int*)key)), pszValueName, 0, dwType, (byte*)pszValue, (uint)((Module1.lstrlenW(pszValue) + 1) * 2));
        }
        
        /// <summary>
        /// A COpcText begins with its COpcString, so the same address serves as both.
        /// </summary>
        internal static unsafe COpcString* AsString(COpcText* text) {
            return (COpcString*)text;
        }
        
        internal static unsafe void SetEofDelim(COpcText* text, [MarshalAs(UnmanagedType.U1)] bool bEofDelim) {
            *((bool*)((nint)text + 27)) = bEofDelim;
        }

        /// <summary>
        /// Same destroy-then-maybe-release pattern as the other Delete helpers, keyed on bit 0 of
        /// flags.
        /// </summary>
        internal static unsafe void* DeleteDataServer(CMyDataServer* server, uint flags) {
            Module1.DestructDataServer(server);
            if ((flags & 1) != 0) {
                Module1.delete(server);
            }
            return server;
        }
        
        /// <summary>
        /// The class ID is not read. Every request gets the one global data server.
        /// </summary>
        internal static unsafe CServerClassHandler* OnGetServerHandler(char* szServerClassID) {
            return (CServerClassHandler*)Module1.gpDataServer;
        }
        
        internal static unsafe int Log(int level, sbyte* message) {
            return GenericServerAPI.OnLog(level, message);
        }
        
        internal static int LogEnable([MarshalAs(UnmanagedType.U1)] bool enable) {
            return GenericServerAPI.OnLogEnable(enable);
        }

        /// <summary>
        /// wcscat_s counts wide characters including the terminator, so a name buffer holds at most
        /// 69 characters and a path buffer 511.
        /// </summary>
        internal static unsafe int AppendToName(NameBuffer* _Dest, char* _Source) {
            return Module1.wcscat_s((char*)_Dest, 70, _Source);
        }
        
        internal static unsafe int AppendToPath(PathBuffer* _Dest, char* _Source) {
            return Module1.wcscat_s((char*)_Dest, 512, _Source);
        }

        /// <summary>
        /// The event at +212 signals the worker to stop. The thread handle at +208 is waited on for
        /// up to 30000 ms, and a wait result of 258 leads to TerminateThread with exit code 1. Both
        /// handles are closed and zeroed, so a repeat call returns at once. Without an event
        /// nothing is done, even if a thread handle is stored. The result is 0 on every path.
        /// </summary>
        internal static unsafe int StopWorkerThread(CMyDataServer* server) {
            if (*((int*)((nint)server + 212)) == 0) {
                return 0;
            }
            Module1.SetEvent((void*)(*((int*)((nint)server + 212))));
            if (*((int*)((nint)server + 208)) != 0) {
                void* thread = (void*)(*((int*)((nint)server + 208)));
                if (Module1.WaitForSingleObject(thread, 30000) == 258) {
                    Module1.TerminateThread(thread, 1);
                }
                Module1.CloseHandle(thread);
                *((int*)((nint)server + 208)) = 0;
            }
            Module1.CloseHandle((void*)(*((int*)((nint)server + 212))));
            *((int*)((nint)server + 212)) = 0;
            return 0;
        }
        
        /// <summary>
        /// True when the DLL-main reason is uint.MaxValue, or when the other reason is anything but
        /// uint.MaxValue. Failing both, it is true only when the DLL-main reason is neither 1 nor
        /// 0.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool CanRunInitializers() {
            if (Module1.__native_dllmain_reason == uint.MaxValue) {
                return true;
            }
            if (Module1.__native_vcclrit_reason != uint.MaxValue) {
                return true;
            }
            return Module1.__native_dllmain_reason != 1 && Module1.__native_dllmain_reason != 0;
        }
        
        /// <summary>
        /// Wraps both the exception that made loading fail and the one raised while cleaning up
        /// after it, so neither is lost.
        /// </summary>
        internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException) {
            throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
        }
        
        /// <summary>
        /// Reads the 16-byte structure as one 32-bit field, two 16-bit fields and eight single
        /// bytes, the same order the Guid constructor takes.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe Guid ToGuid(_GUID* guid) {
            return new Guid((uint)(*((int*)guid)), *((ushort*)((nint)guid + 4)), *((ushort*)((nint)guid + 6)), *((byte*)((nint)guid + 8)), *((byte*)((nint)guid + 9)), *((byte*)((nint)guid + 10)), *((byte*)((nint)guid + 11)), *((byte*)((nint)guid + 12)), *((byte*)((nint)guid + 13)), *((byte*)((nint)guid + 14)), *((byte*)((nint)guid + 15)));
        }
        
        [SecuritySafeCritical]
        internal static unsafe int EmptyDomainCallback(void* cookie) {
            GC.KeepAlive(int.MaxValue);
            return 0;
        }
        
        /// <summary>
        /// True when a per-process stage exists but has not run, or when a native stage exists, has
        /// not run, and native start-up is still __uninitialized.
        /// </summary>
        [SecuritySafeCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool NeedsNativeInitialization() {
            return Module1.HasPerProcessStage() && !Module1.perProcessInitialized || Module1.HasNativeStage() && !Module1.nativeInitialized && Module1.__native_startup_state == __enative_startup_state.__uninitialized;
        }
        
        /// <summary>
        /// These Reset helpers put one start-up or unload flag back to its initial value. None of
        /// them touches the other flags.
        /// </summary>
        internal static void ResetInitialized() {
            Module1.initialized = 0;
        }
        
        internal static void ResetUnloadStarted() {
            Module1.unloadStarted = 0;
        }
        
        internal static void ResetIsDefaultDomain() {
            Module1.isDefaultDomain = false;
        }
        
        internal static void ResetProcessInitState() {
            Module1.processInitState = b.Progress.State.NotStarted;
        }
        
        internal static void ResetNativeInitState() {
            Module1.nativeInitState = b.Progress.State.NotStarted;
        }
        
        internal static void ResetDomainInitState() {
            Module1.domainInitState = b.Progress.State.NotStarted;
        }
        
        internal static void ResetVtableInitState() {
            Module1.vtableInitState = b.Progress.State.NotStarted;
        }
        
        /// <summary>
        /// The message is set before the stages run, so a failure there is reported as a failure of
        /// default-domain set-up.
        /// </summary>
        [SecurityCritical]
        internal static unsafe void InitializeDefaultDomain(LanguageSupport* support) {
            Module1.SetMessage((MessageHolder*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
            Module1.RunProcessStages();
        }
        
        /// <summary>
        /// Names this step in the failure message, then hooks OnDomainUnload into the module
        /// uninitializer's unload events.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe void RegisterUnloadEvents(LanguageSupport* support) {
            Module1.SetMessage((MessageHolder*)support, "The C++ module failed to load during registration for the unload events.\n");
            EventHandler handler = new System.EventHandler(Module1.OnDomainUnload);
            b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }
        
        [SecurityCritical]
        internal static void RunAppExitCallbacks() {
            Module1._app_exit_callback();
        }
        
        /// <summary>
        /// Runs the exit callbacks, then clears the per-process flag. The native runtime is shut
        /// down with _cexit, and its start-up state reset, only when this module started it.
        /// Native-initialized is cleared last, and the result is always 0.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int DefaultDomainExitCallback(void* cookie) {
            Module1._exit_callback();
            Module1.perProcessInitialized = false;
            if (Module1.startedRuntime) {
                Module1._cexit();
                Module1.__native_startup_state = __enative_startup_state.__uninitialized;
                Module1.startedRuntime = false;
            }
            Module1.nativeInitialized = false;
            return 0;
        }
        
        /// <summary>
        /// Runs through the handler that RegisterUnloadEvents adds. Nothing happens while
        /// initialized is 0. Interlocked.Exchange lets only the first call through, so a repeated
        /// unload notice neither runs the callbacks again nor lowers moduleCount twice.
        /// </summary>
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [PrePrepareMethod]
        internal static void OnDomainUnload(object source, System.EventArgs arguments) {
            if (Module1.initialized != 0 && Interlocked.Exchange(ref Module1.unloadStarted, 1) == 0) {
                // The count is read before the callbacks run, so exactly one module, the last one,
                // reaches ExitLastModule.
                bool lastModule = Interlocked.Decrement(ref Module1.moduleCount) == 0;
                Module1._app_exit_callback();
                if (lastModule) {
                    Module1.ExitLastModule();
                }
            }
        }
        
        /// <summary>
        /// Called from InitializeLanguageSupport's failure paths. An exception thrown by the exit
        /// work is rethrown through ThrowNestedModuleLoadException together with the original load
        /// failure. The second catch does the same for any other thrown object.
        /// </summary>
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [DebuggerStepThrough]
        internal static unsafe void Cleanup(LanguageSupport* support, Exception innerException) {
            try {
                // This decrement pairs with the increment in InitializeLanguageSupport. Only the
                // caller that brings moduleCount to zero runs ExitLastModule.
                bool lastModule = Interlocked.Decrement(ref Module1.moduleCount) == 0;
                Module1.RunAppExitCallbacks();
                if (lastModule) {
                    Module1.ExitLastModule();
                }
            }
            catch (Exception nestedException) {
                Module1.ThrowNestedModuleLoadException(innerException, nestedException);
            }
            catch {
                Module1.ThrowNestedModuleLoadException(innerException, null);
            }
        }
        
        /// <summary>
        /// Only creates the message holder's GCHandle. The message text itself is set later by each
        /// start-up step.
        /// </summary>
        [SecurityCritical]
        internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* support) {
            Module1.AllocMessageHandle((MessageHolder*)support);
            return support;
        }
        
        [SecurityCritical]
        internal static unsafe void DestructLanguageSupport(LanguageSupport* support) {
            Module1.FreeMessageHandle((MessageHolder*)support);
        }
        
        /// <summary>
        /// Stages such as InitializeDefaultDomain and RegisterUnloadEvents replace the message with
        /// SetMessage before their own work. A throw from RunStartStages therefore becomes a
        /// ModuleLoadException carrying the text of the step that failed, or this generic text if
        /// no step changed it.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static unsafe void InitializeLanguageSupport(LanguageSupport* support) {
            bool counted = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                Module1.SetMessage((MessageHolder*)support, "The C++ module failed to load.\n");
                RuntimeHelpers.PrepareConstrainedRegions();
                // The increment sits in the finally block of a constrained region. This way a
                // thread abort cannot land between incrementing moduleCount and setting counted.
                try {
                }
                finally {
                    Interlocked.Increment(ref Module1.moduleCount);
                    counted = true;
                }
                Module1.RunStartStages(support);
            }
            catch (Exception exception) {
                // Cleanup decrements moduleCount, so it runs only when the increment above
                // happened. Otherwise the count would drop below the number of loaded modules.
                if (counted) {
                    Module1.Cleanup(support, exception);
                }
                throw new ModuleLoadException(Module1.GetMessage((MessageHolder*)support), exception);
            }
            catch {
                if (counted) {
                    Module1.Cleanup(support, null);
                }
                throw new ModuleLoadException(Module1.GetMessage((MessageHolder*)support), null);
            }
        }
        
        /// <summary>
        /// The holder stores a GCHandle to a null target as a 32-bit int. SetMessage and GetMessage
        /// reach the string through that handle.
        /// </summary>
        [DebuggerStepThrough]
        [SecuritySafeCritical]
        internal static unsafe MessageHolder* AllocMessageHandle(MessageHolder* holder) {
            IntPtr handle = (IntPtr)GCHandle.Alloc(null);
            *((int*)holder) = handle.ToInt32();
            return holder;
        }
        
        /// <summary>
        /// Frees the handle and zeroes the slot. After this, SetMessage and GetMessage must not be
        /// called on the holder.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe void FreeMessageHandle(MessageHolder* holder) {
            IntPtr handle = new IntPtr(*((int*)holder));
            GCHandle gcHandle = (GCHandle)handle;
            gcHandle.Free();
            *((int*)holder) = 0;
        }
        
        /// <summary>
        /// Replaces the handle's target. The holder keeps only the latest message.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe MessageHolder* SetMessage(MessageHolder* holder, string message) {
            IntPtr handle = new IntPtr(*((int*)holder));
            GCHandle gcHandle = (GCHandle)handle;
            gcHandle.Target = message;
            return holder;
        }
        
        [SecuritySafeCritical]
        internal static unsafe string GetMessage(MessageHolder* holder) {
            IntPtr handle = new IntPtr(*((int*)holder));
            GCHandle gcHandle = (GCHandle)handle;
            return (string)gcHandle.Target;
        }
        
        /// <summary>
        /// Returns the handle boxed as a GCHandle, or null when no lock handle has been stored.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe ValueType GetLockHandle() {
            if (Module1.lockHandle != null) {
                IntPtr handle = new IntPtr(Module1.lockHandle);
                return GCHandle.FromIntPtr(handle);
            }
            return null;
        }
        
        [SecuritySafeCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsLockCreated() {
            return Module1.GetLockObject() != null;
        }
        
        /// <summary>
        /// The first reference creates a fresh lock object and resets the count to 0 before adding
        /// one, so the first InitializeLock leaves lockCount at 1.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void AddLockRef() {
            if (!Module1.IsLockCreated()) {
                Module1.lockHandle = null;
                Module1.SetLockObject(new object());
                Module1.lockCount = 0;
            }
            Module1.lockCount = Module1.lockCount + 1;
        }
        
        /// <summary>
        /// Returns false without blocking when no lock exists. Callers use that result to decide
        /// whether ExitLock is owed, as _atexit_helper does.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool EnterLock() {
            bool entered = false;
            if (Module1.IsLockCreated()) {
                Monitor.Enter(Module1.GetLockObject());
                entered = true;
            }
            return entered;
        }
        
        /// <summary>
        /// Releases the monitor only if the lock still exists. The result tells whether
        /// Monitor.Exit ran.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool ExitLock() {
            bool exited = false;
            if (Module1.IsLockCreated()) {
                Monitor.Exit(Module1.GetLockObject());
                exited = true;
            }
            return exited;
        }
        
        /// <summary>
        /// Adds a lock reference and reports whether a lock object now exists. Each true result
        /// must later be balanced by ReleaseLock.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool InitializeLock() {
            Module1.AddLockRef();
            return Module1.IsLockCreated();
        }
        
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static void ReleaseLock() {
            // Every InitializeLock must be matched by one ReleaseLock. The call that brings
            // lockCount to zero runs FreeLockHandle.
            Module1.lockCount = Module1.lockCount - 1;
            if (Module1.lockCount == 0) {
                Module1.FreeLockHandle();
            }
        }
        
        /// <summary>
        /// Appends func to an exit list whose begin and end are kept encoded, working under the
        /// shared lock. Returns 0 when the entry was stored. It returns -1 for a null func, when
        /// the lock does not exist, or when memory ran out even for the smaller growth.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e) {
            delegate*<void> registered = null;
            if (func == null) {
                return -1;
            }
            if (Module1.EnterLock()) {
                try {
                    try {
                        delegate*<void>* begin = (delegate*<void>*)Module1.DecodePointer((void*)(*((int*)__ponexitbegin_e)));
                        delegate*<void>* end = (delegate*<void>*)Module1.DecodePointer((void*)(*((int*)__ponexitend_e)));
                        int usedBytes = (int)((nint)end - (nint)begin);
                        // Growth check: the list is full when the used entries exceed capacity
                        // minus one. Example: capacity 32 with 128 bytes used holds 32 entries,
                        // and 31 < 32 triggers growth.
                        if ((uint)(*((int*)__pexit_list_size) - 1) < ((uint)usedBytes >> 2)) {
                            try {
                                uint sizeBytes = (uint)(*((int*)__pexit_list_size) * 4);
                                // The block grows by its current size, but by at most 2048 bytes
                                // at a time, and the entry count follows. Example: 32 entries (128
                                // bytes) become 256 bytes and 64 entries. 1024 entries (4096
                                // bytes) become 6144 bytes and 1536 entries.
                                uint growBytes = (sizeBytes < 2048) ? sizeBytes : 2048;
                                IntPtr block = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(sizeBytes + growBytes)));
                                end = (delegate*<void>*)((nint)block.ToPointer() + usedBytes);
                                begin = (delegate*<void>*)block.ToPointer();
                                uint size = (uint)(*((int*)__pexit_list_size));
                                uint grow = (512u < size) ? 512u : size;
                                *((int*)__pexit_list_size) = (int)(size + grow);
                            }
                            catch (OutOfMemoryException) {
                                // If the larger block cannot be had, a smaller reallocation of
                                // four more entries is tried so the registration can still go
                                // through.
                                IntPtr block = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr(*((int*)__pexit_list_size) * 4 + 16));
                                end = (delegate*<void>*)((nint)block.ToPointer() - (nint)begin + (nint)end);
                                begin = (delegate*<void>*)block.ToPointer();
                                *((int*)__pexit_list_size) = *((int*)__pexit_list_size) + 4;
                            }
                        }
                        *((int*)end) = (int)(void*)func;
                        // end moves one 4-byte slot past the pointer just stored, and both bounds
                        // are encoded again before being written back. Any OutOfMemoryException in
                        // this block, including one from the smaller fallback growth, is swallowed
                        // and leaves registered null, so the method reports -1.
                        end = (delegate*<void>*)((nint)end + 4);
                        registered = func;
                        *((int*)__ponexitbegin_e) = (int)Module1.EncodePointer(begin);
                        *((int*)__ponexitend_e) = (int)Module1.EncodePointer(end);
                    }
                    catch (OutOfMemoryException) {
                    }
                }
                finally {
                    Module1.ExitLock();
                }
                if (registered != null) {
                    return 0;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Allocates 128 bytes, room for 32 four-byte entries. It stores begin and end as the same
        /// encoded pointer, so the list starts empty. It returns 1 only when the lock could be set
        /// up, and 0 without allocating otherwise.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe int _initatexit_m() {
            int result = 0;
            if (Module1.InitializeLock()) {
                IntPtr block = Marshal.AllocHGlobal(128);
                Module1.__onexitbegin = (delegate*<void>*)Module1.EncodePointer(block.ToPointer());
                Module1.__onexitend = Module1.__onexitbegin;
                Module1.__exit_list_size = 32;
                result = 1;
            }
            return result;
        }
        
        /// <summary>
        /// Domain-level counterpart of _initatexit_m with the same 128-byte, 32-entry start. It
        /// returns 1 even when the lock could not be set up and nothing was allocated.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe int _initatexit_app_domain() {
            if (Module1.InitializeLock()) {
                IntPtr block = Marshal.AllocHGlobal(128);
                Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(block.ToPointer());
                Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
                Module1.__exit_list_size_app_domain = 32;
            }
            return 1;
        }
        
        /// <summary>
        /// Resolves the module through the ThisModule type, so tokens are looked up in the module
        /// that holds this code.
        /// </summary>
        [DebuggerStepThrough]
        internal static ModuleHandle GetCurrentModuleHandle() {
            return typeof(ThisModule).Module.ModuleHandle;
        }
        
        /// <summary>
        /// The argument is read as a metadata token, not called. ResolveMethodHandle finds the
        /// method in this module, and GetFunctionPointer supplies the entry that is returned.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
            ModuleHandle module = Module1.GetCurrentModuleHandle();
            RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
            IntPtr pointer = method.GetFunctionPointer();
            return (delegate*<void*>)pointer.ToPointer();
        }
    }
}
