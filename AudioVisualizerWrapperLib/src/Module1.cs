/*
 * Supplies the native-side helpers of an audio visualizer that drives a lighting device, together
 * with the start-up, lock and exit-list machinery of the mixed managed and native module. Audio
 * samples pass through window functions and rfft/cfft, and UpdateSpectrum then decays and groups
 * the 256 band values of a visualizer object, which it, ShowFrame and ShutdownVisualizer read at
 * fixed byte offsets. Colour fills write 4-byte pixels into a 256-column by 64-row grid. ShowFrame
 * reaches LightingDevice.ShowFrame only after ChromaSdkInitialize has set the wrapper's flag. Many
 * small methods act on ATL and standard-library objects (strings, variants, handles, registry
 * keys, owning pointers) through raw field offsets, so those offsets must stay consistent across
 * methods. Module start-up counts domains in allDomainsCount and keeps its failure message in a
 * GCHandle, and _atexit_helper needs one of the _initatexit methods to have run first, since
 * without the lock it refuses every registration.
 */
using CrtImplementationDetails;
using Devices;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1 {
    /// <summary>
    /// Each Progress field records how far one stage of module start-up got, and the Reset methods
    /// further down put them back to 0 so a later start-up begins from scratch.
    /// FixedAddressValueType keeps each static at one fixed address, so native code can hold a
    /// pointer to it.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress nativeInitProgress;

    /// <summary>
    /// Set to 1 by the first DomainUnload through Interlocked.Exchange. Any later unload event sees
    /// 1 and does nothing, so per-domain teardown runs at most once until ResetUninitializeStarted
    /// clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitializeStarted;

    [FixedAddressValueType]
    internal static Progress appDomainInitProgress;

    /// <summary>
    /// DomainUnload does nothing while this is 0, so unload events that arrive before start-up
    /// finished never run exit callbacks. ResetInitialized puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int isInitialized;

    [FixedAddressValueType]
    internal static Progress vtableInitProgress;

    [FixedAddressValueType]
    internal static bool processInitialized;

    [FixedAddressValueType]
    internal static Progress processInitProgress;

    /// <summary>
    /// One past the last registered entry of the per-domain exit list, kept in EncodePointer form,
    /// so it must go through DecodePointer before use. It equals the begin pointer when the list is
    /// empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw value of a GCHandle to the lock object, or null when there is none. GetLockHandle turns
    /// it back into a GCHandle, and SetLockObject clears it before storing a new object.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Number of InitializeLock calls not yet matched by UninitializeLock. AddLockRef restarts it
    /// from 0 when it creates a new lock object, and RemoveLockRef destroys the object when the
    /// count falls to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Capacity of the per-domain exit list in entries, not bytes. Each entry takes 4 bytes in
    /// _atexit_helper's size arithmetic, so the initial 32 entries fill the 128-byte block from
    /// _initatexit_app_domain.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Encoded start of the per-domain exit list block. _atexit_helper may move the block when it
    /// grows it, and it stores the new start encoded again.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Pairs with EncodePointer: the exit-list pointers are kept only in encoded form, so every
    /// read goes through this call and every write through the other.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public unsafe extern static void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public unsafe extern static void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Returns 0 on failure. CriticalSectionInit then reads GetLastError and turns the code into an
    /// HRESULT.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int InitCriticalSectionEx(_RTL_CRITICAL_SECTION* p0, uint p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static ATL.CAtlComModule* ConstructComModule(ATL.CAtlComModule* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void TerminateComModule(ATL.CAtlComModule* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void DestructComModule(ATL.CAtlComModule* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "WaitForMultipleObjects", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WaitForMultipleObjects(uint p0, void** p1, int p2, uint p3);

    [DllImport("KERNEL32.dll", EntryPoint = "CancelWaitableTimer", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int CancelWaitableTimer(void* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "CreateWaitableTimerW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* CreateWaitableTimerW(_SECURITY_ATTRIBUTES* p0, int p1, char* p2);

    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void Sleep(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* AllocateNative(uint p0);

    [DllImport("KERNEL32.dll", EntryPoint = "ResetEvent", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int ResetEvent(void* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "CreateEventW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* CreateEventW(_SECURITY_ATTRIBUTES* p0, int p1, int p2, char* p3);

    [DllImport("KERNEL32.dll", EntryPoint = "InitializeCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "GetProcessHeap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* GetProcessHeap();

    [DllImport("KERNEL32.dll", EntryPoint = "HeapSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint HeapSize(void* p0, uint p1, void* p2);

    [DllImport("KERNEL32.dll", EntryPoint = "HeapReAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* HeapReAlloc(void* p0, uint p1, void* p2, uint p3);

    [DllImport("KERNEL32.dll", EntryPoint = "HeapFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int HeapFree(void* p0, uint p1, void* p2);

    [DllImport("KERNEL32.dll", EntryPoint = "HeapAlloc", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* HeapAlloc(void* p0, uint p1, uint p2);

    [DllImport("KERNEL32.dll", EntryPoint = "HeapDestroy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int HeapDestroy(void* p0);

    [DllImport("USER32.dll", EntryPoint = "UnregisterClassW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int UnregisterClassW(char* p0, HINSTANCE__* p1);

    /// <summary>
    /// Backs wcsstr further down: returns a pointer into the first string at the first match, or
    /// null when there is none.
    /// </summary>
    [DllImport("VCRUNTIME140.dll", EntryPoint = "wcsstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static char* FindSubstring(char* p0, char* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void FreeNative(void* p0);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int RegQueryValueExW(HKEY__* p0, char* p1, uint* p2, uint* p3, byte* p4, uint* p5);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegCloseKey", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int RegCloseKey(HKEY__* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WaitForSingleObject(void* p0, uint p1);

    [DllImport("ole32.dll", EntryPoint = "CoUninitialize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void CoUninitialize();

    [DllImport("KERNEL32.dll", EntryPoint = "SetEvent", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int SetEvent(void* p0);

    [DllImport("ole32.dll", EntryPoint = "CoInitialize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int CoInitialize(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void FreeNative(void* p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    internal unsafe static void delete(void* p0, uint p1) => Marshal.FreeHGlobal((IntPtr)p0);

    [DllImport("ole32.dll", EntryPoint = "CoTaskMemFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void CoTaskMemFree(void* p0);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegCreateKeyExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int RegCreateKeyExW(HKEY__* p0, char* p1, uint p2, char* p3, uint p4, uint p5, _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);

    [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int CloseHandle(void* p0);

    [DllImport("OLEAUT32.dll", EntryPoint = "VariantCopy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [DllImport("OLEAUT32.dll", EntryPoint = "SysAllocStringByteLen", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static char* SysAllocStringByteLen(sbyte* p0, uint p1);

    [DllImport("OLEAUT32.dll", EntryPoint = "SysStringByteLen", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint SysStringByteLen(char* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "LeaveCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "EnterCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static uint GetLastError();

    [DllImport("VCRUNTIME140.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("KERNEL32.dll", EntryPoint = "RaiseException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void RaiseException(uint p0, uint p1, uint p2, uint* p3);

    [DllImport("OLEAUT32.dll", EntryPoint = "SysFreeString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void SysFreeString(char* p0);

    /// <summary>
    /// ClearArray releases array buffers here, so those buffers must come from the CRT heap.
    /// </summary>
    [DllImport("ucrtbase.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void free(void* p0);

    /// <summary>
    /// Zeroes the whole 8-byte object, so the flag read by the other ChromaSdk methods starts at 0
    /// and the first ChromaSdkInitialize really calls LightingDevice.Init.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static CChromaSDKImpl* ConstructChromaSdk(CChromaSDKImpl* p0)
    {
        // The object (8 bytes) holds whether it has the lighting device initialised.
        *(long*)p0 = 0L;
        return p0;
    }

    /// <summary>
    /// Memory from here must be released with delete(void*, uint), which uses the matching
    /// FreeHGlobal. The size is cast to int before the allocation.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static void* @new(uint p0) => Marshal.AllocHGlobal((int)p0).ToPointer();

    /// <summary>
    /// Only releases the lighting device, and only when the flag says it is initialised. Freeing
    /// the memory is left to delete, which every holder below calls right after.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static void DestructChromaSdk(CChromaSDKImpl* p0) => ChromaSdkUninitialize(p0);

    [DllImport("GDI32.dll", EntryPoint = "CreateBitmap", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static HBITMAP__* CreateBitmap(int p0, int p1, uint p2, uint p3, void* p4);

    /// <summary>
    /// Sends the frame only while the first int flag is nonzero. Frames shown before a successful
    /// ChromaSdkInitialize, or after ChromaSdkUninitialize, are dropped without error.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static void ChromaSdkShowFrame(CChromaSDKImpl* p0, CppImplementationDetails.FrameArray* p1)
    {
        if (*(int*)p0 != 0)
        {
            LightingDevice.ShowFrame((IntPtr)p1);
        }
    }

    /// <summary>
    /// Returns 0 on success or the nonzero code from LightingDevice.Init. The flag is set only on
    /// 0, so a failed call leaves the object uninitialised and a later call tries Init again.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static int ChromaSdkInitialize(CChromaSDKImpl* p0)
    {
        // An initialised device is kept as it is.
        if (*(int*)p0 != 0)
        {
            return 0;
        }
        int result = LightingDevice.Init();
        if (result == 0)
        {
            *(int*)p0 = 1;
        }
        return result;
    }

    /// <summary>
    /// Clears the flag before calling LightingDevice.UnInit, so even when UnInit reports an error
    /// the object counts as uninitialised and ShowFrame stops sending. A second call returns 0
    /// without touching the device.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static int ChromaSdkUninitialize(CChromaSDKImpl* p0)
    {
        if (*(int*)p0 == 0)
        {
            return 0;
        }
        *(int*)p0 = 0;
        return LightingDevice.UnInit();
    }

    [DllImport("GDI32.dll", EntryPoint = "DeleteObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int DeleteObject(void* p0);

    [DllImport("ole32.dll", EntryPoint = "PropVariantClear", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int PropVariantClear(tagPROPVARIANT* p0);

    [DllImport("ole32.dll", EntryPoint = "CoCreateInstance", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int CoCreateInstance(_GUID* p0, IUnknown* p1, uint p2, _GUID* p3, void** p4);

    [DllImport("ucrtbase.dll", EntryPoint = "_wcsupr_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int _wcsupr_s(char* p0, uint p1);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* memmove(void* p0, void* p1, uint p2);

    [DllImport("ucrtbase.dll", EntryPoint = "_errno", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int* _errno();

    [DllImport("ucrtbase.dll", EntryPoint = "_invalid_parameter_noinfo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _invalid_parameter_noinfo();

    [DllImport("MSVCP140.dll", EntryPoint = "__ExceptionPtrDestroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __ExceptionPtrDestroy(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void delete(void* p0);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__std_exception_copy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("MSVCP140.dll", EntryPoint = "__ExceptionPtrCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __ExceptionPtrCopy(void* p0, void* p1);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__std_exception_destroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __std_exception_destroy(__std_exception_data* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* _getFiberPtrId();

    [DllImport("ucrtbase.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _cexit();

    [DllImport("ucrtbase.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void abort();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void __security_init_cookie();

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void terminate();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal extern static bool _Init_thread_wait(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _Init_thread_lock();

    /// <summary>
    /// Multiplies in 64 bits so the true product is known before narrowing. 65536 * 65536 gives
    /// 4294967296, above uint.MaxValue, so the method returns the arithmetic-overflow HRESULT and
    /// leaves *piResult untouched. 65535 * 65537 gives exactly 4294967295 and succeeds.
    /// </summary>
    internal static unsafe int CheckedMultiply(uint* piResult, uint iLeft, uint iRight)
    {
        ulong product = (ulong)iLeft * (ulong)iRight;
        if (product > 4294967295UL)
        {
            return -2147024362;
        }
        *piResult = (uint)product;
        return 0;
    }

    /// <summary>
    /// Same rule as CheckedMultiply. On overflow the output is not written, so callers must check
    /// the result before reading it.
    /// </summary>
    internal static unsafe int CheckedMultiplySize(uint* piResult, uint iLeft, uint iRight)
    {
        ulong product = (ulong)iLeft * (ulong)iRight;
        if (product > 4294967295UL)
        {
            return -2147024362;
        }
        *piResult = (uint)product;
        return 0;
    }

    /// <summary>
    /// Raises a Windows structured exception with no arguments. The flags pass straight through, so
    /// a caller passing 1 makes the exception non-continuable.
    /// </summary>
    internal static unsafe void RaiseNativeException(uint dwExceptionCode, uint dwExceptionFlags)
    {
        RaiseException(dwExceptionCode, dwExceptionFlags, 0u, null);
    }

    /// <summary>
    /// The exception object holds nothing but its HRESULT, in the first 4 bytes.
    /// </summary>
    internal static unsafe ATL.CAtlException* InitAtlException(ATL.CAtlException* h, int hr)
    {
        *(int*)h = hr;
        return h;
    }

    internal static unsafe void InitCriticalSectionObject(ATL.CComCriticalSection* h)
    {
    }

    /// <summary>
    /// Passes 0 for both spin count and flags. Returns 0 on success; on failure the Win32 error
    /// becomes an HRESULT, so error 8 becomes 0x80070008.
    /// </summary>
    internal static unsafe int CriticalSectionInit(ATL.CComCriticalSection* h)
    {
        int result = 0;
        if (InitCriticalSectionEx((_RTL_CRITICAL_SECTION*)h, 0u, 0u) == 0)
        {
            result = HRESULT_FROM_WIN32(GetLastError());
        }
        return result;
    }

    /// <summary>
    /// Must follow a successful CriticalSectionInit on the same object, and must not run while a
    /// thread holds the section. It reports 0 on every call.
    /// </summary>
    internal static unsafe int CriticalSectionTerm(ATL.CComCriticalSection* h)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)h);
        return 0;
    }

    /// <summary>
    /// Reads the resource instance handle stored at offset 4 of the base module.
    /// </summary>
    internal static unsafe HINSTANCE__* GetResourceInstance(ATL.CAtlBaseModule* h)
    {
        return *(HINSTANCE__**)((byte*)h + 4);
    }

    /// <summary>
    /// Copy constructor: duplicates the source string instead of sharing it, so each object frees
    /// its own copy. A null source gives a null copy without error. Only a non-null source whose
    /// copy comes back null is treated as out of memory and thrown as E_OUTOFMEMORY.
    /// </summary>
    [SpecialName]
    internal static unsafe ATL.CComBSTR* CopyBstr(ATL.CComBSTR* h, ATL.CComBSTR* src)
    {
        char* copy = BstrCopy(src);
        *(char**)h = copy;
        if (*(char**)src != null && copy == null)
        {
            AtlThrowImpl(-2147024882);
        }
        return h;
    }

    /// <summary>
    /// Copies by byte length rather than by character count, so embedded nulls and odd byte lengths
    /// survive the copy. A null source returns null without allocating.
    /// </summary>
    internal static unsafe char* BstrCopy(ATL.CComBSTR* h)
    {
        char* str = *(char**)h;
        if (str == null)
        {
            return null;
        }
        return SysAllocStringByteLen((sbyte*)str, SysStringByteLen(str));
    }

    /// <summary>
    /// Tests only for a null pointer, so an allocated string of length zero counts as not empty.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool BstrIsEmpty(ATL.CComBSTR* h)
    {
        return *(char**)h == null;
    }

    internal static unsafe void FreeBstr(ATL.CComBSTR* h)
    {
        SysFreeString(*(char**)h);
    }

    /// <summary>
    /// Sets the target type to 0 (VT_EMPTY) first. VariantCopy clears the destination before
    /// copying, and this keeps it from freeing whatever bytes the uninitialised target held.
    /// </summary>
    [SpecialName]
    internal static unsafe ATL.CComVariant* CopyVariant(ATL.CComVariant* h, ATL.CComVariant* varSrc)
    {
        *(ushort*)h = 0;
        int hr = VariantCopy((tagVARIANT*)h, (tagVARIANT*)varSrc);
        // On failure the target becomes a VT_ERROR variant (type 10) carrying the failing HRESULT
        // at offset 8 before the error is thrown, so a caught exception leaves the object in a
        // defined state.
        if (hr < 0)
        {
            *(ushort*)h = 10;
            *(int*)((byte*)h + 8) = hr;
            AtlThrowImpl(hr);
        }
        return h;
    }

    /// <summary>
    /// Returns the HRESULT instead of throwing, and does not mark the target on failure.
    /// </summary>
    internal static unsafe int TryCopyVariant(ATL.CComVariant* h, tagVARIANT* pSrc)
    {
        return VariantCopy((tagVARIANT*)h, pSrc);
    }

    /// <summary>
    /// Unlike CopyVariant it does not reset the target type first, so the target must already hold
    /// a valid variant for VariantCopy to clear.
    /// </summary>
    internal static unsafe void CopyVariantOrThrow(ATL.CComVariant* h, tagVARIANT* pSrc)
    {
        int hr = VariantCopy((tagVARIANT*)h, pSrc);
        if (hr < 0)
        {
            *(ushort*)h = 10;
            *(int*)((byte*)h + 8) = hr;
            AtlThrowImpl(hr);
        }
    }

    /// <summary>
    /// Move constructor: the source is nulled so that only the target will close the handle. The
    /// value is read before the source is cleared, so a move onto the same object keeps its handle.
    /// </summary>
    [SpecialName]
    internal static unsafe ATL.CHandle* MoveHandle(ATL.CHandle* target, ATL.CHandle* source)
    {
        void* handle = *(void**)source;
        *(void**)source = null;
        *(void**)target = handle;
        return target;
    }

    /// <summary>
    /// Overwrites without closing any handle the object already holds, so callers must detach or
    /// close it first.
    /// </summary>
    internal static unsafe void AttachHandle(ATL.CHandle* target, void* handle)
    {
        *(void**)target = handle;
    }

    /// <summary>
    /// Hands ownership to the caller, who must close the returned handle. The object holds null
    /// afterwards.
    /// </summary>
    internal static unsafe void* DetachHandle(ATL.CHandle* h)
    {
        void* handle = *(void**)h;
        *(void**)h = null;
        return handle;
    }

    internal static unsafe ATL.CAtlReleaseManagedClassFactories* InitReleaseManagedClassFactories(ATL.CAtlReleaseManagedClassFactories* h)
    {
        return h;
    }

    /// <summary>
    /// Queues AtlModuleExitCallback to run at module exit through _atexit_m.
    /// </summary>
    internal static unsafe void RegisterAtlModuleExit()
    {
        _atexit_m((delegate*<void>)(&AtlModuleExitCallback));
    }

    /// <summary>
    /// Move constructor over a 12-byte key object: the handle at 0, the access options at 4 and the
    /// transaction manager at 8. All three are read before the source is zeroed, so the source no
    /// longer closes the key and a self-move keeps its values.
    /// </summary>
    [SpecialName]
    internal static unsafe ATL.CRegKey* MoveRegKey(ATL.CRegKey* h, ATL.CRegKey* key)
    {
        uint options = *(uint*)((byte*)key + 4);
        ATL.CAtlTransactionManager* transactionManager = *(ATL.CAtlTransactionManager**)((byte*)key + 8);
        HKEY__* handle = *(HKEY__**)key;
        *(int*)key = 0;
        *(int*)((byte*)key + 4) = 0;
        *(int*)((byte*)key + 8) = 0;
        *(HKEY__**)h = handle;
        *(uint*)((byte*)h + 4) = options;
        *(ATL.CAtlTransactionManager**)((byte*)h + 8) = transactionManager;
        return h;
    }

    /// <summary>
    /// Returns the handle and clears all three fields. The caller then owns the key and must close
    /// it, for example with RegCloseKey.
    /// </summary>
    internal static unsafe HKEY__* DetachRegKey(ATL.CRegKey* h)
    {
        HKEY__* handle = *(HKEY__**)h;
        *(int*)h = 0;
        *(int*)((byte*)h + 4) = 0;
        *(int*)((byte*)h + 8) = 0;
        return handle;
    }

    /// <summary>
    /// Takes over hKey and clears the options and transaction manager. A key already held is
    /// overwritten without being closed.
    /// </summary>
    internal static unsafe void AttachRegKey(ATL.CRegKey* h, HKEY__* hKey)
    {
        *(HKEY__**)h = hKey;
        *(int*)((byte*)h + 4) = 0;
        *(int*)((byte*)h + 8) = 0;
    }

    internal static unsafe IUnknown* AsUnknown(IUnknown* h)
    {
        return h;
    }

    /// <summary>
    /// Checks the size field at offset 0 against 44 bytes before touching anything, and returns
    /// E_INVALIDARG for a null pointer or any other size. It then clears the field at offset 28 and
    /// initialises the critical section at offset 4, returning that step's HRESULT.
    /// </summary>
    internal static unsafe int InitWinModule(ATL._ATL_WIN_MODULE70* pWinModule)
    {
        if (pWinModule == null)
        {
            return -2147024809;
        }
        if (*(int*)pWinModule != 44)
        {
            return -2147024809;
        }
        *(int*)((byte*)pWinModule + 28) = 0;
        return CriticalSectionInit((ATL.CComCriticalSection*)((byte*)pWinModule + 4));
    }

    internal static unsafe void FreeStringDispId(ATL.CComTypeInfoHolder.stringdispid* h)
    {
        SysFreeString(*(char**)h);
    }

    /// <summary>
    /// Uses the heap handle at offset 4 with no flags, so a failed allocation comes back as null
    /// rather than as an exception.
    /// </summary>
    internal static unsafe void* HeapAllocate(ATL.CWin32Heap* h, uint nBytes)
    {
        return HeapAlloc(*(void**)((byte*)h + 4), 0u, nBytes);
    }

    /// <summary>
    /// A null pointer is accepted and ignored.
    /// </summary>
    internal static unsafe void HeapRelease(ATL.CWin32Heap* h, void* p)
    {
        if (p != null)
        {
            HeapFree(*(void**)((byte*)h + 4), 0u, p);
        }
    }

    internal static unsafe uint HeapGetSize(ATL.CWin32Heap* h, void* p)
    {
        return HeapSize(*(void**)((byte*)h + 4), 0u, p);
    }

    /// <summary>
    /// Builds the shared empty-string header: no manager yet at offset 0, length and allocated
    /// length 0 at offsets 4 and 8, reference count 2 at offset 12, and a two-char zero buffer at
    /// 16. With a count above 1 the header always looks shared, so PrepareWrite forks a new buffer
    /// instead of writing into it.
    /// </summary>
    internal static unsafe ATL.CNilStringData* InitNilStringData(ATL.CNilStringData* h)
    {
        *(int*)h = 0;
        *(int*)((byte*)h + 12) = 2;
        *(int*)((byte*)h + 4) = 0;
        *(int*)((byte*)h + 8) = 0;
        *(ushort*)((byte*)h + 16) = 0;
        *(ushort*)((byte*)h + 18) = 0;
        return h;
    }

    /// <summary>
    /// Fills the manager slot that InitNilStringData left null.
    /// </summary>
    internal static unsafe void SetNilStringManager(ATL.CNilStringData* h, ATL.IAtlStringMgr* pMgr)
    {
        *(ATL.IAtlStringMgr**)h = pMgr;
    }

    internal static unsafe ATL.IAtlStringMgr* AsStringManager(ATL.CAtlStringMgr* h)
    {
        return (ATL.IAtlStringMgr*)h;
    }

    /// <summary>
    /// Called only for its side effect of creating the string manager instance; the result is
    /// always true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TouchStringManager()
    {
        GetStringManagerInstance();
        return true;
    }

    /// <summary>
    /// Creates the manager before setting the flag, so the flag never reports a manager that is not
    /// yet built.
    /// </summary>
    internal static unsafe void InitializeStringManager()
    {
        GetStringManagerInstance();
        stringManagerInitialized = true;
    }

    /// <summary>
    /// Returns a constant 1 without counting. EndpointRelease does the same and never frees, so
    /// this object's lifetime is governed by its owner, not by COM references.
    /// </summary>
    internal static unsafe uint EndpointAddRef(CMmEndpointEx* h)
    {
        return 1u;
    }

    internal static unsafe uint EndpointRelease(CMmEndpointEx* h)
    {
        return 1u;
    }

    /// <summary>
    /// These notification handlers accept every event and return S_OK (0) without acting on it.
    /// </summary>
    internal static unsafe int OnDeviceStateChanged(CMmEndpointEx* h, char* pwstrDeviceId, uint dwNewState)
    {
        return 0;
    }

    internal static unsafe int OnDeviceAdded(CMmEndpointEx* h, char* pwstrDeviceId)
    {
        return 0;
    }

    internal static unsafe int OnDeviceRemoved(CMmEndpointEx* h, char* pwstrDeviceId)
    {
        return 0;
    }

    internal static unsafe int OnDefaultDeviceChanged(CMmEndpointEx* h, __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0001 flow, __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0002 role, char* pwstrDefaultDeviceId)
    {
        return 0;
    }

    internal static unsafe int OnPropertyValueChanged(CMmEndpointEx* h, char* pwstrDeviceId, _tagpropertykey key)
    {
        return 0;
    }

    internal static unsafe IMMNotificationClient* AsNotificationClient(IMMNotificationClient* h)
    {
        return h;
    }

    /// <summary>
    /// After handing out a buffer, flips the read index between slots 0 and 1: (0 - 1) &amp; 1
    /// gives 1 and (1 - 1) &amp; 1 gives 0, so consecutive successful calls alternate slots. Only
    /// the index at offset 76 changes here; the one at offset 80 is left as it was.
    /// </summary>
    internal static unsafe int GetRecordedBuffer(CAudioRecorder* h, float** buffer)
    {
        // The recorder keeps two buffers at a fixed offset, in 8-byte slots indexed 0 or 1. When the read index
        // equals the write index, no buffer is ready and the method returns E_FAIL with a null
        // buffer.
        uint index = (uint)(*(int*)((byte*)h + 76));
        if (*(int*)((byte*)h + 80) == (int)index)
        {
            *buffer = null;
            return -2147467259;
        }
        *buffer = *(float**)((byte*)h + 56 + index * 8u);
        *(int*)((byte*)h + 76) = (*(int*)((byte*)h + 76) - 1) & 1;
        return 0;
    }

    /// <summary>
    /// Thread entry for capture. Each thread must initialise COM for itself before CaptureLoop uses
    /// COM objects, and CoUninitialize runs only after a successful CoInitialize. A null context or
    /// a failed CoInitialize ends the thread at once, and the exit code is 0 on every path.
    /// </summary>
    internal static unsafe uint RecorderThreadProc(void* pContext)
    {
        if (pContext == null)
        {
            return 0u;
        }
        if (CoInitialize(null) < 0)
        {
            return 0u;
        }
        CaptureLoop((CAudioRecorder*)pContext);
        CoUninitialize();
        return 0u;
    }

    /// <summary>
    /// Fills length samples of the periodic Hann window 0.5 * (1 - cos(2 * pi * i / length)), with
    /// Atan(1) * 4 giving pi. For length 4 the values are 0, 0.5, 1, 0.5, so the window starts at 0
    /// but does not return to it. A length of 0 writes nothing.
    /// </summary>
    internal static unsafe void hanning(float* window, uint length)
    {
        double phase = 0d;
        double increment = Math.Atan(1d) * 4d * 2d / length;
        for (uint i = 0u; i < length; i++)
        {
            window[i] = (float)((1d - Math.Cos(phase)) * 0.5);
            phase = increment + phase;
        }
    }

    /// <summary>
    /// Same sweep as hanning but with 0.54 - 0.46 * cos, so the edges sit at 0.08 instead of 0. For
    /// length 4 the values are 0.08, 0.54, 1.0, 0.54.
    /// </summary>
    internal static unsafe void hamming(float* window, uint length)
    {
        double phase = 0d;
        double increment = Math.Atan(1d) * 4d * 2d / length;
        for (uint i = 0u; i < length; i++)
        {
            window[i] = (float)(0.54 - Math.Cos(phase) * 0.46);
            phase = increment + phase;
        }
    }

    /// <summary>
    /// Three-term window 0.42 - 0.5 * cos(t) + 0.08 * cos(2t). At i = 0 this gives 0.42 - 0.5 +
    /// 0.08 = 0, and at the midpoint 0.42 + 0.5 + 0.08 = 1.
    /// </summary>
    internal static unsafe void blackman(float* window, uint length)
    {
        double phase = 0d;
        double increment = Math.Atan(1d) * 4d * 2d / length;
        for (uint i = 0u; i < length; i++)
        {
            window[i] = (float)(0.42 - Math.Cos(phase) * 0.5 + Math.Cos(phase * 2d) * 0.08);
            phase = increment + phase;
        }
    }

    /// <summary>
    /// Multiplies in place, so data and window must both hold at least length floats. Each product
    /// is taken in double and rounded back to float.
    /// </summary>
    internal static unsafe void apply_window(float* data, float* window, uint length)
    {
        for (uint i = 0u; i < length; i++)
        {
            data[i] = (float)((double)window[i] * (double)data[i]);
        }
    }

    /// <summary>
    /// Real FFT of 2 * N real samples held in x as N interleaved complex pairs, done with one
    /// N-point complex FFT plus a split step. After a forward call x[0] holds the zero-frequency
    /// term and x[1] the real part of the frequency-N term, packed into the slot whose imaginary
    /// part is always 0. An inverse call expects that same packing and undoes it before the inverse
    /// complex FFT.
    /// </summary>
    internal static unsafe void rfft(float* x, int N, uint forward)
    {
        // Computes pi and 2 * pi once, on the first call, from Atan(1). cfft reads fftTwoPi, which
        // this block sets.
        if (fftConstantsPending != 0)
        {
            double quarterPi = Math.Atan(1d);
            fftPi = (float)(quarterPi * 4d);
            fftTwoPi = (float)(quarterPi * 8d);
            fftConstantsPending = 0;
        }
        // Step angle pi / N between twiddle factors: for N = 256 it is about 0.01227 radians.
        float theta = (float)((double)fftPi / (double)(float)N);
        float wr = 1f;
        float wi = 0f;
        float c2;
        float firstValue;
        float secondValue;
        float* secondSlot;
        // Forward direction: transform first, then split. firstValue and secondValue start as the
        // pair at index 0, standing in for the mirror pair at 2N, which lies past the end of x.
        if (forward != 0u)
        {
            c2 = -0.5f;
            cfft(x, N, forward);
            firstValue = *x;
            secondSlot = x + 1;
            secondValue = *secondSlot;
        }
        else
        {
            // Inverse direction: split first, with the angle negated and c2 = +0.5, then run the
            // inverse complex FFT at the end. The packed value in x[1] is lifted out and the slot
            // zeroed, so the i = 0 step sees a true zero imaginary part.
            c2 = 0.5f;
            theta = -theta;
            secondSlot = x + 1;
            firstValue = *secondSlot;
            secondValue = 0f;
            *secondSlot = 0f;
        }
        // Increments for the twiddle recurrence: wpr = -2 * sin^2(theta / 2) equals cos(theta) -
        // 1, and wpi = sin(theta). Each pass therefore rotates (wr, wi) by theta using only
        // products and sums, with no sin or cos call per bin.
        float wpr = (float)(Math.Pow(Math.Sin(theta * 0.5), 2d) * -2d);
        float wpi = (float)Math.Sin(theta);
        // With realIndex = 2i and imagIndex = 2i + 1, mirrorIndex = 2N + 1 - imagIndex = 2N - 2i,
        // the real slot of the bin paired with bin i. For N = 256 and i = 3 that is 506.
        int mirrorBase = N * 2 + 1;
        int i = 0;
        int half = N >> 1;
        // Runs i from 0 to N / 2 inclusive, so each bin and its mirror are combined once. At i = N
        // / 2 the mirror is the bin itself.
        if (0 <= half)
        {
            float c1 = -c2;
            do
            {
                int realIndex = i << 1;
                int imagIndex = realIndex + 1;
                int mirrorIndex = mirrorBase - imagIndex;
                float h1r, h1i, h2r, h2i;
                double ta, tb, tc, td;
                // Bin 0's mirror would be index 2N, past the buffer. The running firstValue and
                // secondValue stand in for it, and the mirror results are kept in them instead of
                // being written to x.
                if (i == 0)
                {
                    float re1 = x[realIndex];
                    h1r = (float)(((double)re1 + (double)firstValue) * 0.5);
                    float im1 = x[imagIndex];
                    h1i = (float)(((double)im1 - (double)secondValue) * 0.5);
                    h2r = (float)(((double)im1 + (double)secondValue) * c1);
                    h2i = (float)(((double)re1 - (double)firstValue) * c2);
                    ta = (double)h2r * (double)wr;
                    tb = (double)h2i * (double)wi;
                    x[realIndex] = (float)(h1r + ta - tb);
                    tc = (double)h2i * (double)wr;
                    td = (double)h2r * (double)wi;
                    x[imagIndex] = (float)(h1i + tc + td);
                    firstValue = (float)(h1r - ta + tb);
                    secondValue = (float)(tc - h1i + td);
                }
                else
                {
                    // General bin: h1 is the even part and h2 the odd part of the pair. The odd
                    // part is rotated by the twiddle (wr, wi), and the sum and difference go back
                    // to bin i and to its mirror.
                    float re2 = x[mirrorIndex];
                    float re1 = x[realIndex];
                    h1r = (float)(((double)re2 + (double)re1) * 0.5);
                    float im1 = x[imagIndex];
                    float im2 = x[mirrorIndex + 1];
                    h1i = (float)(((double)im1 - (double)im2) * 0.5);
                    h2r = (float)(((double)im2 + (double)im1) * c1);
                    h2i = (float)(((double)re1 - (double)re2) * c2);
                    ta = (double)h2r * (double)wr;
                    tb = (double)h2i * (double)wi;
                    x[realIndex] = (float)(h1r + ta - tb);
                    tc = (double)h2i * (double)wr;
                    td = (double)h2r * (double)wi;
                    x[imagIndex] = (float)(h1i + tc + td);
                    x[mirrorIndex] = (float)(h1r - ta + tb);
                    x[mirrorIndex + 1] = (float)(tc - h1i + td);
                }
                // previousWr keeps the old wr because both new components must come from the same
                // old pair.
                float previousWr = wr;
                wr = (float)((double)wpr * (double)wr - (double)wpi * (double)wi + wr);
                wi = (float)((double)previousWr * (double)wpi + (double)wpr * (double)wi + wi);
                i = i + 1;
            } while (i <= half);
        }
        // Forward: x[1] receives the frequency-N real term, which the i = 0 step left in
        // firstValue. Inverse: the split is done, so the inverse complex FFT turns the spectrum
        // back into samples.
        if (forward != 0u)
        {
            *secondSlot = firstValue;
        }
        else
        {
            cfft(x, N, 0u);
        }
    }

    /// <summary>
    /// In-place radix-2 complex FFT over NC complex values stored as 2 * NC interleaved floats, and
    /// NC must be a power of two. Indices here count floats, so N = 2 * NC and every complex step
    /// moves by 2. After bit reversal, each pass doubles the span mmax (2, 4, 8, ... floats) and
    /// combines values that lie mmax floats apart.
    /// </summary>
    internal static unsafe void cfft(float* x, int NC, uint forward)
    {
        int N = NC << 1;
        bit_reverse(x, N);
        int mmax = 2;
        if (2 < N)
        {
            int istep;
            do
            {
                istep = mmax << 1;
                int sign;
                // The sign of the angle chooses the direction. The constant fftTwoPi holds 2*pi, so
                // theta = +/-2*pi/mmax.
                if (forward != 0u)
                {
                    sign = mmax;
                }
                else
                {
                    sign = -mmax;
                }
                float theta = (float)((double)fftTwoPi / (double)(float)sign);
                // For mmax = 4, theta is pi / 2, so wpr = -2 * sin^2(pi / 4) = -1 and wpi = 1. One
                // recurrence step then turns (1, 0) into (0, 1), a quarter turn.
                float wpr = (float)(Math.Pow(Math.Sin(theta * 0.5), 2d) * -2d);
                float wpi = (float)Math.Sin(theta);
                float wr = 1f;
                float wi = 0f;
                int m = 0;
                if (0 < mmax)
                {
                    float* column = x + mmax;
                    do
                    {
                        int i = m;
                        if (m < N)
                        {
                            float* cell = column;
                            do
                            {
                                int j = mmax + i;
                                float cellRe = *cell;
                                float cellIm = cell[1];
                                // temp is the complex value at cell, which lies mmax floats past
                                // x[i], multiplied by the current twiddle (wr, wi).
                                float tempr = (float)((double)cellRe * (double)wr - (double)cellIm * (double)wi);
                                float tempi = (float)((double)cellIm * (double)wr + (double)cellRe * (double)wi);
                                if (mmax + i >= 511 || i >= 511)
                                {
                                    j = 0;
                                }
                                // The difference is written to the upper slot before x[i] is
                                // updated, because both results need the old x[i].
                                x[j] = (float)((double)x[i] - (double)tempr);
                                x[j + 1] = (float)((double)x[i + 1] - (double)tempi);
                                x[i] = (float)((double)x[i] + (double)tempr);
                                x[i + 1] = (float)((double)tempi + (double)x[i + 1]);
                                i = istep + i;
                                cell = cell + istep;
                            } while (i < N);
                        }
                        // Advances the twiddle by one angle step for the next column m, using the
                        // same recurrence as rfft.
                        float previousWr = wr;
                        wr = (float)((double)wr * (double)wpr - (double)wi * (double)wpi + wr);
                        wi = (float)((double)previousWr * (double)wpi + (double)wi * (double)wpr + wi);
                        m = m + 2;
                        column = column + 2;
                    } while (m < mmax);
                }
                mmax = istep;
            } while (istep < N);
        }
        // A forward call with NC = 256 multiplies every float by 1 / 512, and an inverse call
        // multiplies every float by 2.
        double scale;
        if (forward != 0u)
        {
            scale = 1d / N;
        }
        else
        {
            scale = 2d;
        }
        float factor = (float)scale;
        float* end = x + N;
        for (float* value = x; value < end; value++)
        {
            *value = (float)((double)(*value) * (double)factor);
        }
    }

    /// <summary>
    /// Reorders N floats, read as N / 2 complex pairs, into bit-reversed order in place, with j
    /// tracking the reversed float index of i. Swapping only when j &gt; i moves each pair exactly
    /// once. For N = 8 the pairs come out in the order 0, 2, 1, 3.
    /// </summary>
    internal static unsafe void bit_reverse(float* x, int N)
    {
        int j = 0;
        int i = 0;
        if (0 < N)
        {
            int half = N >> 1;
            do
            {
                if (j > i)
                {
                    float tempRe = x[j];
                    float tempIm = x[j + 1];
                    x[j] = x[i];
                    x[j + 1] = x[i + 1];
                    x[i] = tempRe;
                    x[i + 1] = tempIm;
                }
                // Binary increment of the reversed index from the top bit down: while the bit m is
                // set in j, clear it and move to the next lower bit, then add the first clear bit.
                // Stopping at m < 2 keeps j even, on a pair boundary.
                int m = half;
                if (m >= 2)
                {
                    while (j >= m)
                    {
                        j = j - m;
                        m = m >> 1;
                        if (m < 2)
                        {
                            break;
                        }
                    }
                }
                i = i + 2;
                j = m + j;
            } while (i < N);
        }
    }

    internal static unsafe ATL.DeviceEnumeratorNoAddRefRelease* GetDeviceEnumerator(ATL.DeviceEnumeratorComPtr* h)
    {
        return *(ATL.DeviceEnumeratorNoAddRefRelease**)h;
    }

    /// <summary>
    /// Bounds-checked access to 2-byte elements, with the data pointer at offset 0 and the count at
    /// offset 4. An index outside 0 to count - 1 raises structured exception 0xC000008C (array
    /// bounds exceeded) as non-continuable, with flag 1.
    /// </summary>
    internal static unsafe ushort* GetArrayElement(ATL.UShortArray* h, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((byte*)h + 4))
        {
            return (ushort*)(*(byte**)h + nIndex * 2);
        }
        RaiseException(3221225612u, 1u, 0u, null);
        return null;
    }

    /// <summary>
    /// Frees the data with the CRT free, then zeroes the pointer, count and capacity. A null data
    /// pointer is fine, and then only the counts are reset.
    /// </summary>
    internal static unsafe void ClearArray(ATL.UShortArray* h)
    {
        void* data = *(void**)h;
        if (data != null)
        {
            free(data);
            *(int*)h = 0;
        }
        *(int*)((byte*)h + 4) = 0;
        *(int*)((byte*)h + 8) = 0;
    }

    internal static unsafe int GetArraySize(ATL.UShortArray* h)
    {
        return *(int*)((byte*)h + 4);
    }

    /// <summary>
    /// An empty array: null data, count 0 at offset 4 and capacity 0 at offset 8.
    /// </summary>
    internal static unsafe ATL.UShortArray* InitArray(ATL.UShortArray* h)
    {
        *(int*)h = 0;
        *(int*)((byte*)h + 4) = 0;
        *(int*)((byte*)h + 8) = 0;
        return h;
    }

    /// <summary>
    /// Tests the headroom before adding, so nothing wraps. 0xFFFFFFF0 + 0x20 fails because only
    /// 0x0F is left, and the output is not written.
    /// </summary>
    internal static unsafe int CheckedAdd(uint* ptResult, uint tLeft, uint tRight)
    {
        if (uint.MaxValue - tLeft < tRight)
        {
            return -2147024362;
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    /// <summary>
    /// The trace-category constructors keep no state: the name is ignored and the object is
    /// returned unchanged.
    /// </summary>
    internal static unsafe ATL.TraceCategory01* InitTraceCategory01(ATL.TraceCategory01* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory02* InitTraceCategory02(ATL.TraceCategory02* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory03* InitTraceCategory03(ATL.TraceCategory03* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory04* InitTraceCategory04(ATL.TraceCategory04* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory05* InitTraceCategory05(ATL.TraceCategory05* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory06* InitTraceCategory06(ATL.TraceCategory06* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory07* InitTraceCategory07(ATL.TraceCategory07* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory08* InitTraceCategory08(ATL.TraceCategory08* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory09* InitTraceCategory09(ATL.TraceCategory09* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory10* InitTraceCategory10(ATL.TraceCategory10* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory11* InitTraceCategory11(ATL.TraceCategory11* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory12* InitTraceCategory12(ATL.TraceCategory12* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory13* InitTraceCategory13(ATL.TraceCategory13* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory14* InitTraceCategory14(ATL.TraceCategory14* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory15* InitTraceCategory15(ATL.TraceCategory15* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory16* InitTraceCategory16(ATL.TraceCategory16* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory17* InitTraceCategory17(ATL.TraceCategory17* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory18* InitTraceCategory18(ATL.TraceCategory18* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory19* InitTraceCategory19(ATL.TraceCategory19* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory20* InitTraceCategory20(ATL.TraceCategory20* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory21* InitTraceCategory21(ATL.TraceCategory21* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory22* InitTraceCategory22(ATL.TraceCategory22* h, char* pszCategoryName)
    {
        return h;
    }

    internal static unsafe ATL.TraceCategory23* InitTraceCategory23(ATL.TraceCategory23* h, char* pszCategoryName)
    {
        return h;
    }

    /// <summary>
    /// Same headroom test as CheckedAdd. On failure the output stays unwritten.
    /// </summary>
    internal static unsafe int CheckedAddSize(uint* ptResult, uint tLeft, uint tRight)
    {
        if (uint.MaxValue - tLeft < tRight)
        {
            return -2147024362;
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    internal static unsafe void DestroyArray(ATL.UShortArray* h)
    {
        ClearArray(h);
    }

    /// <summary>
    /// Headroom test for signed addition with a non-negative left operand. 2147483000 + 1000 fails
    /// because only 647 remain below int.MaxValue.
    /// </summary>
    internal static unsafe int CheckedAddInt(int* ptResult, int tLeft, int tRight)
    {
        if (int.MaxValue - tLeft < tRight)
        {
            return -2147024362;
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    /// <summary>
    /// Rounds n up to a multiple of nAlign, which must be a power of two for the mask to work. n =
    /// 13 with nAlign = 8 gives (8 + 13 - 1) &amp; ~7 = 20 &amp; ~7 = 16, and an n that is already
    /// aligned, such as 16, stays 16.
    /// </summary>
    internal static int AlignUp(int n, uint nAlign)
    {
        return (int)nAlign + n - 1 & ~((int)nAlign - 1);
    }

    /// <summary>
    /// These float versions compute in double and narrow the result back to float.
    /// </summary>
    internal static float sinf(float _X)
    {
        return (float)Math.Sin(_X);
    }

    internal static float sin(float _Xx)
    {
        return (float)Math.Sin(_Xx);
    }

    internal static float sqrtf(float _X)
    {
        return (float)Math.Sqrt(_X);
    }

    internal static float sqrt(float _Xx)
    {
        return (float)Math.Sqrt(_Xx);
    }

    /// <summary>
    /// Turns the 1 or 0 result of IsEqualGUID into a bool.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GuidEquals(_GUID* guidOne, _GUID* guidOther)
    {
        return IsEqualGUID(guidOne, guidOther) != 0;
    }

    internal static unsafe char* wcsstr(char* _String, char* _SubStr)
    {
        return FindSubstring(_String, _SubStr);
    }

    /// <summary>
    /// Compares all 16 bytes in order and stops at the first difference, returning 1 for equal and
    /// 0 otherwise.
    /// </summary>
    internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        byte* left = (byte*)rguid1;
        byte* right = (byte*)rguid2;
        for (int i = 0; i < 16; i++)
        {
            if (left[i] != right[i])
            {
                return 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// Values that are zero or already negative as int pass through unchanged, so 0 stays success
    /// and an existing HRESULT is not wrapped twice. Other values keep their low 16 bits under
    /// 0x80070000, the failure form for Win32 errors, so error 5 becomes 0x80070005.
    /// </summary>
    internal static int HRESULT_FROM_WIN32(uint x)
    {
        uint result;
        if ((int)x <= 0)
        {
            result = x;
        }
        else
        {
            result = x & 65535u | 2147942400u;
        }
        return (int)result;
    }

    internal static unsafe void RegisterVisualizerExit()
    {
        _atexit_m((delegate*<void>)(&VisualizerExitCallback));
    }

    /// <summary>
    /// Writes the same step to both step fields, at offsets 263188 and 263192. UpdateSpectrum later
    /// wraps the first into 0 to 360 and the second into 0 to 2340.
    /// </summary>
    internal static unsafe void SetVisualizerStep(CAudioVisualizer* h, float step)
    {
        *(float*)((byte*)h + 263188) = step;
        *(float*)((byte*)h + 263192) = step;
    }

    /// <summary>
    /// Stops the recorder and releases the lighting device but frees neither object. Either pointer
    /// may be null, and that part is then skipped.
    /// </summary>
    internal static unsafe void ShutdownVisualizer(CAudioVisualizer* h)
    {
        CAudioRecorder* recorder = *(CAudioRecorder**)((byte*)h + 328720);
        if (recorder != null)
        {
            StopRecorder(recorder);
        }
        CChromaSDKImpl* chromaSdk = *(CChromaSDKImpl**)((byte*)h + 328728);
        if (chromaSdk != null)
        {
            ChromaSdkUninitialize(chromaSdk);
        }
    }

    /// <summary>
    /// Per-frame update of the 256 band floats at offset 12. It wraps the two step fields, clamps
    /// the inputs, decays the old bands, calls ReadSpectrum with the bands and boost, then flattens
    /// the bands into groups of scale equal values.
    /// </summary>
    internal static unsafe void UpdateSpectrum(CAudioVisualizer* h, int decay, int scale, int boost)
    {
        // Wraps the first step into [0, 360): 360 or more becomes 0, and a negative value becomes
        // 360, which the next call then turns into 0.
        if (*(float*)((byte*)h + 263188) >= 360f)
        {
            *(float*)((byte*)h + 263188) = 0f;
        }
        if (*(float*)((byte*)h + 263188) < 0f)
        {
            *(float*)((byte*)h + 263188) = 360f;
        }
        // The second step wraps the same way within [0, 2340).
        if (*(float*)((byte*)h + 263192) >= 2340f)
        {
            *(float*)((byte*)h + 263192) = 0f;
        }
        if (*(float*)((byte*)h + 263192) < 0f)
        {
            *(float*)((byte*)h + 263192) = 2340f;
        }
        // decay is the percentage of each band kept per call, clamped to 1 to 100. At 100 the
        // bands stay unchanged, and at 1 only 1 percent remains.
        if (decay > 100)
        {
            decay = 100;
        }
        else if (decay < 1)
        {
            decay = 1;
        }
        // scale is the group width in bands, clamped to 4 to 40.
        if (scale > 40)
        {
            scale = 40;
        }
        else if (scale < 4)
        {
            scale = 4;
        }
        // With decay 80 each band is multiplied by 0.8, so without new input a band at 1.0 falls
        // to 0.8, 0.64 and 0.512 over three calls.
        double factor = (float)decay / 100d;
        float* bands = (float*)((byte*)h + 12);
        for (int i = 0; i < 256; i++)
        {
            bands[i] = (float)(bands[i] * factor);
        }
        CAudioRecorder* recorder = *(CAudioRecorder**)((byte*)h + 328720);
        // Grouping runs when there is no recorder or when ReadSpectrum returns a non-negative
        // HRESULT. On failure the decayed bands are left ungrouped.
        if (recorder == null || ReadSpectrum(recorder, bands, boost) >= 0)
        {
            // Each group sums scale bands and every band in it gets sum / scale. The divisor is
            // always scale: with scale 40 the 256 bands form six full groups plus a last group of
            // 16, whose sum is still divided by 40.
            float divisor = scale;
            int start = 0;
            int index;
            float* group = bands;
            do
            {
                float sum = 0f;
                index = start;
                int count = 0;
                if (0 < scale)
                {
                    float* band = group;
                    while (index < 256)
                    {
                        sum = (float)((double)(*band) + (double)sum);
                        index = index + 1;
                        band = band + 1;
                        count = count + 1;
                        if (count >= scale)
                        {
                            break;
                        }
                    }
                }
                sum = (float)((double)sum / (double)divisor);
                index = start;
                count = 0;
                if (0 < scale)
                {
                    float* band = group;
                    while (index < 256)
                    {
                        *band = sum;
                        index = index + 1;
                        band = band + 1;
                        count = count + 1;
                        if (count >= scale)
                        {
                            break;
                        }
                    }
                }
                start = scale + start;
                group = group + scale;
            } while (index < 256);
        }
    }

    /// <summary>
    /// Passes the frame pointer stored at offset 263180 to the SDK wrapper, which drops it unless
    /// the device is initialised. With no wrapper nothing happens.
    /// </summary>
    internal static unsafe void ShowFrame(CAudioVisualizer* h)
    {
        CChromaSDKImpl* chromaSdk = *(CChromaSDKImpl**)((byte*)h + 328728);
        if (chromaSdk != null)
        {
            ChromaSdkShowFrame(chromaSdk, *(CppImplementationDetails.FrameArray**)((byte*)h + 263180));
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasChromaSdk(std.ChromaSdkUniquePtr* h)
    {
        return *(CChromaSDKImpl**)h != null;
    }

    internal static unsafe CChromaSDKImpl* ChromaSdkArrow(std.ChromaSdkUniquePtr* h)
    {
        return *(CChromaSDKImpl**)h;
    }

    internal static unsafe void DestroyChromaSdkPointer(std.ChromaSdkUniquePtr* h)
    {
        CChromaSDKImpl* chromaSdk = *(CChromaSDKImpl**)h;
        if (chromaSdk != null)
        {
            DestructChromaSdk(chromaSdk);
            delete(chromaSdk, 8u);
        }
    }

    /// <summary>
    /// Move assignment: the source gives up its pointer before ResetChromaSdkPointer destroys the
    /// target's old object. The self-assignment check keeps an object from being destroyed while it
    /// is still owned.
    /// </summary>
    internal static unsafe std.ChromaSdkUniquePtr* MoveAssignChromaSdkPointer(std.ChromaSdkUniquePtr* h, std.ChromaSdkUniquePtr* _Right)
    {
        if (h != _Right)
        {
            CChromaSDKImpl* chromaSdk = *(CChromaSDKImpl**)_Right;
            *(int*)_Right = 0;
            ResetChromaSdkPointer(h, chromaSdk);
        }
        return h;
    }

    /// <summary>
    /// Null constructor: the argument is ignored and the holder starts empty.
    /// </summary>
    internal static unsafe std.ChromaSdkUniquePtr* InitChromaSdkPointer(std.ChromaSdkUniquePtr* h, void* nullValue)
    {
        *(int*)h = 0;
        return h;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasRecorder(std.RecorderUniquePtr* h)
    {
        return *(CAudioRecorder**)h != null;
    }

    internal static unsafe CAudioRecorder* RecorderArrow(std.RecorderUniquePtr* h)
    {
        return *(CAudioRecorder**)h;
    }

    internal static unsafe std.RecorderUniquePtr* InitRecorderPointer(std.RecorderUniquePtr* h, void* nullValue)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe CAudioRecorder* ForwardRecorder(CAudioRecorder* _Val)
    {
        return _Val;
    }

    internal static unsafe CChromaSDKImpl* ForwardChromaSdk(CChromaSDKImpl* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ChromaSdkDeleter* GetChromaSdkDeleter(std.ChromaSdkUniquePtrBase* h)
    {
        return (std.ChromaSdkDeleter*)h;
    }

    /// <summary>
    /// Stores the new pointer before destroying the old one, so the holder no longer refers to the
    /// old object while it is torn down.
    /// </summary>
    internal static unsafe void ResetChromaSdkPointer(std.ChromaSdkUniquePtr* h, CChromaSDKImpl* _Ptr)
    {
        CChromaSDKImpl* previous = *(CChromaSDKImpl**)h;
        *(CChromaSDKImpl**)h = _Ptr;
        if (previous != null)
        {
            DestructChromaSdk(previous);
            delete(previous, 8u);
        }
    }

    /// <summary>
    /// Gives up ownership without destroying anything. The caller must later run DestructChromaSdk
    /// and delete on the result.
    /// </summary>
    internal static unsafe CChromaSDKImpl* ReleaseChromaSdkPointer(std.ChromaSdkUniquePtr* h)
    {
        CChromaSDKImpl* chromaSdk = *(CChromaSDKImpl**)h;
        *(int*)h = 0;
        return chromaSdk;
    }

    internal static unsafe CChromaSDKImpl* GetChromaSdk(std.ChromaSdkUniquePtr* h)
    {
        return *(CChromaSDKImpl**)h;
    }

    internal static unsafe CChromaSDKImpl* DerefChromaSdk(std.ChromaSdkUniquePtr* h)
    {
        return *(CChromaSDKImpl**)h;
    }

    /// <summary>
    /// Deleter used by the owning pointer: uninitialises, then frees the 8 bytes. A null pointer is
    /// ignored.
    /// </summary>
    internal static unsafe void DeleteChromaSdk(std.ChromaSdkDeleter* h, CChromaSDKImpl* _Ptr)
    {
        if (_Ptr != null)
        {
            DestructChromaSdk(_Ptr);
            delete(_Ptr, 8u);
        }
    }

    internal static unsafe CAudioRecorder** GetRecorderSlot(std.RecorderUniquePtrBase* h)
    {
        return (CAudioRecorder**)h;
    }

    internal static unsafe std.RecorderDeleter* GetRecorderDeleter(std.RecorderUniquePtrBase* h)
    {
        return (std.RecorderDeleter*)h;
    }

    internal static unsafe CAudioRecorder* ReleaseRecorderPointer(std.RecorderUniquePtr* h)
    {
        CAudioRecorder* recorder = *(CAudioRecorder**)h;
        *(int*)h = 0;
        return recorder;
    }

    internal static unsafe CAudioRecorder* GetRecorder(std.RecorderUniquePtr* h)
    {
        return *(CAudioRecorder**)h;
    }

    internal static unsafe CAudioRecorder* DerefRecorder(std.RecorderUniquePtr* h)
    {
        return *(CAudioRecorder**)h;
    }

    /// <summary>
    /// The destructor always runs, and bit 0 of flags decides whether the memory is also freed:
    /// flags 0 destroys in place, and flags 1 destroys and frees. The same address is returned
    /// either way.
    /// </summary>
    internal static unsafe void* ChromaSdkScalarDelete(CChromaSDKImpl* h, uint flags)
    {
        DestructChromaSdk(h);
        if ((flags & 1u) != 0u)
        {
            delete(h, 8u);
        }
        return h;
    }

    internal static unsafe std.ChromaSdkDeleter* GetChromaSdkDeleterFromPair(std.ChromaSdkCompressedPair* h)
    {
        return (std.ChromaSdkDeleter*)h;
    }

    internal static unsafe CChromaSDKImpl** GetChromaSdkSlot(std.ChromaSdkUniquePtrBase* h)
    {
        return (CChromaSDKImpl**)h;
    }

    internal static unsafe CChromaSDKImpl** GetChromaSdkSlotAlt(std.ChromaSdkUniquePtrBase* h)
    {
        return (CChromaSDKImpl**)h;
    }

    internal static unsafe CAudioRecorder** GetRecorderSlotFromPair(std.RecorderCompressedPair* h)
    {
        return (CAudioRecorder**)h;
    }

    internal static unsafe std.RecorderDeleter* GetRecorderDeleterFromPair(std.RecorderCompressedPair* h)
    {
        return (std.RecorderDeleter*)h;
    }

    internal static unsafe CAudioRecorder** GetRecorderSlotAlt(std.RecorderUniquePtrBase* h)
    {
        return (CAudioRecorder**)h;
    }

    internal static unsafe CChromaSDKImpl** GetChromaSdkSlotFromPair(std.ChromaSdkCompressedPair* h)
    {
        return (CChromaSDKImpl**)h;
    }

    internal static unsafe CChromaSDKImpl** GetChromaSdkSlotFromPairAlt(std.ChromaSdkCompressedPair* h)
    {
        return (CChromaSDKImpl**)h;
    }

    internal static unsafe CAudioRecorder** GetRecorderSlotFromPairAlt(std.RecorderCompressedPair* h)
    {
        return (CAudioRecorder**)h;
    }

    internal static unsafe std.ChromaSdkDeleter* ForwardChromaSdkDeleter(std.ChromaSdkDeleter* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ChromaSdkUniquePtrBase* InitChromaSdkUniquePtrBase(std.ChromaSdkUniquePtrBase* h, CChromaSDKImpl* _Ptr)
    {
        *(CChromaSDKImpl**)h = _Ptr;
        return h;
    }

    internal static unsafe std.RecorderDeleter* ForwardRecorderDeleter(std.RecorderDeleter* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.RecorderUniquePtrBase* InitRecorderUniquePtrBase(std.RecorderUniquePtrBase* h, CAudioRecorder* _Ptr)
    {
        *(CAudioRecorder**)h = _Ptr;
        return h;
    }

    internal static unsafe CAudioRecorder* ForwardRecorderValue(CAudioRecorder* _Val)
    {
        return _Val;
    }

    internal static unsafe CChromaSDKImpl* ForwardChromaSdkValue(CChromaSDKImpl* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ChromaSdkUniquePtr* InitChromaSdkPointer(std.ChromaSdkUniquePtr* h, CChromaSDKImpl* _Ptr)
    {
        *(CChromaSDKImpl**)h = _Ptr;
        return h;
    }

    internal static unsafe std.RecorderUniquePtr* InitRecorderPointer(std.RecorderUniquePtr* h, CAudioRecorder* _Ptr)
    {
        *(CAudioRecorder**)h = _Ptr;
        return h;
    }

    /// <summary>
    /// Copies the pointer that the argument points to; the tag only selects this overload.
    /// </summary>
    internal static unsafe std.ChromaSdkCompressedPair* InitChromaSdkPair(std.ChromaSdkCompressedPair* h, std._Zero_then_variadic_args_t tag, CChromaSDKImpl** n)
    {
        *(CChromaSDKImpl**)h = *n;
        return h;
    }

    internal static unsafe std.RecorderCompressedPair* InitRecorderPair(std.RecorderCompressedPair* h, std._Zero_then_variadic_args_t tag, CAudioRecorder** n)
    {
        *(CAudioRecorder**)h = *n;
        return h;
    }

    internal static unsafe CChromaSDKImpl** ForwardChromaSdkSlot(CChromaSDKImpl** _Arg)
    {
        return _Arg;
    }

    internal static unsafe CAudioRecorder** ForwardRecorderSlot(CAudioRecorder** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void RegisterHelperExit()
    {
        _atexit_m((delegate*<void>)(&HelperExitCallback));
    }

    internal static unsafe AVHelper* InitHelper(AVHelper* h)
    {
        return h;
    }

    /// <summary>
    /// Fills the whole 256-column by 64-row grid with one colour. Pixels are 4 bytes and rows 1024
    /// bytes (256 pixels) apart, so the outer loop walks columns and the inner loop walks down the
    /// rows. brightness 0 to 100 is scaled by 2.55 to 0 to 255, and each colour byte becomes byte *
    /// b / 256: at brightness 100, b = 255 and a byte of 200 gives 199.
    /// </summary>
    internal static unsafe void FillSolid(int brightness, uint color, AVPIXELS* pixels)
    {
        brightness = (int)((float)brightness * 2.549999952316284);
        // Rebuilds the colour with each of the three low bytes scaled separately and kept in its
        // own position. The top byte of color is dropped and comes out 0.
        uint value = ((uint)(byte)((byte)(color >> 16) * brightness / 256) << 8 | (byte)((byte)((ushort)color >> 8) * brightness / 256)) << 8 | (byte)((byte)color * brightness / 256);
        AVPIXELS* column = pixels;
        for (uint columns = 256u; columns > 0u; columns--)
        {
            AVPIXELS* cell = column;
            for (uint rows = 64u; rows > 0u; rows--)
            {
                *(int*)cell = (int)value;
                cell = (AVPIXELS*)((byte*)cell + 1024);
            }
            column = (AVPIXELS*)((byte*)column + 4);
        }
    }

    /// <summary>
    /// Paints only the columns whose percentage position falls in start to end, blending from
    /// color1 to color2 across that range. Other columns keep their old pixels.
    /// </summary>
    internal static unsafe void FillGradientRange(int brightness, uint color1, uint color2, AVPIXELS* pixels, int start, int end)
    {
        brightness = (int)((float)brightness * 2.549999952316284);
        int position = 0;
        AVPIXELS* column = pixels;
        do
        {
            // position grows by 100 per column, so index = column * 100 / 256 runs from 0 to 99:
            // column 128 gives 12800 / 256 = 50.
            int index = position / 256;
            if (index >= start && index <= end)
            {
                // The fraction is 0 at start and 1 at end: with start 20 and end 70, index 45
                // gives 25 / 50 = 0.5.
                uint blended = BlendColors(color1, color2, (float)((double)(float)(index - start) / (double)(float)(end - start)));
                uint value = ((uint)(byte)((byte)(blended >> 16) * brightness / 256) << 8 | (byte)((byte)((ushort)blended >> 8) * brightness / 256)) << 8 | (byte)((byte)blended * brightness / 256);
                AVPIXELS* cell = column;
                for (uint rows = 64u; rows > 0u; rows--)
                {
                    *(int*)cell = (int)value;
                    cell = (AVPIXELS*)((byte*)cell + 1024);
                }
            }
            position = position + 100;
            column = (AVPIXELS*)((byte*)column + 4);
        } while (position < 25600);
    }

    /// <summary>
    /// Interpolates each of the three low bytes separately as first + (second - first) * fraction,
    /// truncated toward zero. 0 to 255 at 0.5 gives 127, and 255 to 0 at 0.5 gives 127.5, truncated
    /// to 127. The top byte of the result is 0.
    /// </summary>
    internal static uint BlendColors(uint color1, uint color2, float fraction)
    {
        byte first = (byte)color1;
        byte second = (byte)((uint)(ushort)color1 >> 8);
        byte third = (byte)(color1 >> 16);
        return ((uint)(byte)(int)((double)(float)((byte)(color2 >> 16) - third) * (double)fraction + (uint)third) << 8 | (byte)(int)((double)(float)((byte)((ushort)color2 >> 8) - second) * (double)fraction + (uint)second)) << 8 | (byte)(int)((double)(float)((byte)color2 - first) * (double)fraction + (uint)first);
    }

    /// <summary>
    /// Spreads num_colors palette entries across the 256 columns, each column one solid colour.
    /// ratio = num_colors / 255 maps a column to a palette index: with 4 colours, column 128 gives
    /// 2.007, so index 2, and column 255 gives 4, which is clamped to 3.
    /// </summary>
    internal static unsafe void FillPaletteHorizontal(int brightness, uint* colors, int num_colors, AVPIXELS* pixels)
    {
        brightness = (int)((float)brightness * 2.549999952316284);
        double ratio = (float)num_colors / 255d;
        AVPIXELS* column = pixels;
        for (int i = 0; i < 256; i++)
        {
            int index = (int)((float)i * ratio);
            // Only the last column can reach num_colors, and the clamp pulls it back to the last
            // entry.
            if (index >= num_colors && num_colors > 0)
            {
                index = num_colors - 1;
            }
            uint* entry = colors + index;
            byte* highByte = (byte*)entry + 2;
            AVPIXELS* cell = column;
            for (uint rows = 64u; rows > 0u; rows--)
            {
                // The scaled low, middle and high bytes go back in their own positions. The high
                // byte is read through highByte, which points at byte 2 of the entry.
                uint color = *entry;
                *(int*)cell = ((byte)((byte)((ushort)color >> 8) * brightness / 256) | (byte)(*highByte * brightness / 256) << 8) << 8 | (byte)((byte)color * brightness / 256);
                cell = (AVPIXELS*)((byte*)cell + 1024);
            }
            column = (AVPIXELS*)((byte*)column + 4);
        }
    }

    /// <summary>
    /// Row 0 gets a horizontal mirror of the palette, and every other row gets one colour chosen by
    /// its height. In row 0 the left half runs the palette downward from the last entry (0.0078125
    /// is 1 / 128), and the right half runs it upward from entry 0. Rows 1 to 63 use index n - n *
    /// row / 63: with 8 colours, row 1 gives 7.87, so 7, and row 63 gives 0.
    /// </summary>
    internal static unsafe void FillPaletteMirrored(int brightness, uint* colors, int num_colors, AVPIXELS* pixels)
    {
        brightness = (int)((float)brightness * 2.549999952316284);
        float count = num_colors;
        for (int column = 0; column < 256; column++)
        {
            for (int row = 0; row < 64; row++)
            {
                if (row == 0)
                {
                    if (column < 128)
                    {
                        double total = count;
                        int index = (int)(total - total * 0.0078125 * (float)column);
                        // Column 0 gives index n, one past the end, and the clamp moves it to the
                        // last entry.
                        if (index >= num_colors)
                        {
                            index = num_colors - 1;
                        }
                        uint color = colors[index];
                        *(int*)((byte*)pixels + column * 4) = ((byte)((byte)((ushort)color >> 8) * brightness / 256) | (byte)(*((byte*)(colors + index) + 2) * brightness / 256) << 8) << 8 | (byte)((byte)color * brightness / 256);
                    }
                    else
                    {
                        // Right half: column 128 uses entry 0, and column 255 uses 127 * n / 128,
                        // which for n = 8 is 7.94, so index 7.
                        int index = (int)((float)(column - 128) * (count * 0.0078125));
                        uint color = colors[index];
                        *(int*)((byte*)pixels + column * 4) = ((byte)((byte)((ushort)color >> 8) * brightness / 256) | (byte)(*((byte*)(colors + index) + 2) * brightness / 256) << 8) << 8 | (byte)((byte)color * brightness / 256);
                    }
                }
                else
                {
                    double total = count;
                    int index = (int)(total - total / 63d * (float)row);
                    uint color = colors[index];
                    *(int*)((byte*)pixels + (row * 256 + column) * 4) = ((byte)((byte)((ushort)color >> 8) * brightness / 256) | (byte)(*((byte*)(colors + index) + 2) * brightness / 256) << 8) << 8 | (byte)((byte)color * brightness / 256);
                }
            }
        }
    }

    /// <summary>
    /// Each column gets a hue angle of i * 360 / 255 degrees (1.41176 per column) shifted back by
    /// step, reduced mod 360 and turned into radians with pi taken as 3.14. Three sines 2.09333
    /// radians (2 * 3.14 / 3) apart give the three channels, each (sin + 1) * 127 in 0 to 254,
    /// which are then scaled by brightness as in FillSolid.
    /// </summary>
    internal static unsafe void FillRainbow(int brightness, float step, AVPIXELS* pixels)
    {
        brightness = (int)((float)brightness * 2.549999952316284);
        AVPIXELS* column = pixels;
        for (int i = 0; i < 256; i++)
        {
            // The cast to int happens before % 360, so fractions of a degree are dropped. A
            // negative result stays negative, and sin handles it without extra wrapping.
            double angle = (float)((int)((float)i * 1.4117647409439087 - step) % 360) / 360d * 2d * 3.140000104904175;
            // The high byte comes from angle + 2.09333, the middle byte from angle - 2.09333 and
            // the low byte from the angle itself.
            uint value = ((uint)(byte)((int)(((float)Math.Sin((double)(float)(angle + 2.0933334827423096)) + 1d) * 127d) * brightness / 256) << 8 | (byte)((int)(((float)Math.Sin((double)(float)(angle - 2.0933334827423096)) + 1d) * 127d) * brightness / 256)) << 8 | (byte)((int)(((float)Math.Sin((double)(float)angle) + 1d) * 127d) * brightness / 256);
            AVPIXELS* cell = column;
            for (uint rows = 64u; rows > 0u; rows--)
            {
                *(int*)cell = (int)value;
                cell = (AVPIXELS*)((byte*)cell + 1024);
            }
            column = (AVPIXELS*)((byte*)column + 4);
        }
    }

    /// <summary>
    /// Uses the angle that FillRainbow gives column 1 (1.41176 - step) for every pixel, so the
    /// whole grid shows one colour that moves as step changes.
    /// </summary>
    internal static unsafe void FillRainbowSolid(int brightness, float step, AVPIXELS* pixels)
    {
        brightness = (int)((float)brightness * 2.549999952316284);
        double angle = (float)((int)(1.4117647409439087 - step) % 360) / 360d * 2d * 3.140000104904175;
        uint value = ((uint)(byte)((int)(((float)Math.Sin((double)(float)(angle + 2.0933334827423096)) + 1d) * 127d) * brightness / 256) << 8 | (byte)((int)(((float)Math.Sin((double)(float)(angle - 2.0933334827423096)) + 1d) * 127d) * brightness / 256)) << 8 | (byte)((int)(((float)Math.Sin((double)(float)angle) + 1d) * 127d) * brightness / 256);
        AVPIXELS* column = pixels;
        for (uint columns = 256u; columns > 0u; columns--)
        {
            AVPIXELS* cell = column;
            for (uint rows = 64u; rows > 0u; rows--)
            {
                *(int*)cell = (int)value;
                cell = (AVPIXELS*)((byte*)cell + 1024);
            }
            column = (AVPIXELS*)((byte*)column + 4);
        }
    }

    internal static double Atan2(int _Left, int _Right)
    {
        return Math.Atan2(_Left, _Right);
    }

    internal static unsafe void RegisterStringManagerExit()
    {
        _atexit_m((delegate*<void>)(&StringManagerExitCallback));
    }

    /// <summary>
    /// The characters start right after the 16-byte header, which holds the manager, length,
    /// allocated length and reference count at 4 bytes each.
    /// </summary>
    internal static unsafe void* GetStringBuffer(ATL.CStringData* h)
    {
        return (byte*)h + 16;
    }

    /// <summary>
    /// A negative reference count marks a locked buffer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsStringLocked(ATL.CStringData* h)
    {
        return *(int*)((byte*)h + 12) < 0;
    }

    /// <summary>
    /// More than one reference means a writer must fork a private copy first.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsStringShared(ATL.CStringData* h)
    {
        return *(int*)((byte*)h + 12) > 1;
    }

    internal static unsafe void InitializeStringManagerSecondary()
    {
        GetStringManagerInstance();
        stringManagerInitialized = true;
    }

    /// <summary>
    /// Bounded copy: cchDest must be 1 to int.MaxValue characters, or the result is E_INVALIDARG.
    /// The worker copies at most cchDest - 1 characters plus the terminator, and on truncation
    /// returns the insufficient-buffer HRESULT with the destination still terminated.
    /// </summary>
    internal static unsafe int StringCchCopyW(char* pszDest, uint cchDest, char* pszSrc)
    {
        int validation = 0;
        if (cchDest == 0u || cchDest > 2147483647u)
        {
            validation = -2147024809;
        }
        int result = validation;
        if (validation >= 0)
        {
            result = StringCopyWorker(pszDest, cchDest, null, pszSrc, 2147483646u);
        }
        else if (cchDest > 0u)
        {
            *pszDest = '\0';
        }
        return result;
    }

    /// <summary>
    /// Same range check as StringCchCopyW, but against a maximum the caller supplies. pszDest is
    /// not examined.
    /// </summary>
    internal static unsafe int StringValidateDest(char* pszDest, uint cchDest, uint cchMax)
    {
        int result = 0;
        if (cchDest == 0u || cchDest > cchMax)
        {
            result = -2147024809;
        }
        return result;
    }

    /// <summary>
    /// Copies until the source ends, the destination fills or cchToCopy runs out. If the
    /// destination fills, it backs up one character so the terminator fits: cchDest 4 with source
    /// "hello" copies "hell", backs up and leaves "hel", with a count of 3 and 0x8007007A. Callers
    /// must pass a cchDest of at least 1.
    /// </summary>
    internal static unsafe int StringCopyWorker(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszSrc, uint cchToCopy)
    {
        uint copied = 0u;
        int result = 0;
        if (cchDest != 0u)
        {
            uint remaining = cchToCopy;
            while (cchDest != 0u && remaining != 0u && *pszSrc != '\0')
            {
                *pszDest = *pszSrc;
                pszDest = pszDest + 1;
                pszSrc = pszSrc + 1;
                cchDest = cchDest - 1u;
                remaining = remaining - 1u;
                copied = copied + 1u;
            }
        }
        if (cchDest == 0u)
        {
            pszDest = pszDest - 1;
            copied = copied - 1u;
            result = -2147024774;
        }
        *pszDest = '\0';
        // The reported count excludes the terminator.
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = copied;
        }
        return result;
    }

    internal static unsafe ATL.PartsListNoAddRefRelease* PartsListArrow(ATL.PartsListComPtr* h)
    {
        return *(ATL.PartsListNoAddRefRelease**)h;
    }

    internal static unsafe IPartsList** PartsListAddress(ATL.PartsListComPtr* h)
    {
        return (IPartsList**)h;
    }

    /// <summary>
    /// These smart-pointer constructors all start with a null interface pointer, which is how an
    /// empty holder is recognised.
    /// </summary>
    internal static unsafe ATL.ComPtrBase1* InitComPtrBase1(ATL.ComPtrBase1* h)
    {
        *(int*)h = 0;
        return h;
    }

    /// <summary>
    /// Hands the reference to the caller without calling Release, leaving the holder empty.
    /// </summary>
    internal static unsafe IPart* DetachPart(ATL.PartComPtr* h)
    {
        IPart* part = *(IPart**)h;
        *(int*)h = 0;
        return part;
    }

    internal static unsafe ATL.PartNoAddRefRelease* PartArrow(ATL.PartComPtr* h)
    {
        return *(ATL.PartNoAddRefRelease**)h;
    }

    internal static unsafe IPart** PartAddress(ATL.PartComPtr* h)
    {
        return (IPart**)h;
    }

    internal static unsafe ATL.ComPtrBase2* InitComPtrBase2(ATL.ComPtrBase2* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.ComPtrBase3* InitComPtrBase3(ATL.ComPtrBase3* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.ConnectorNoAddRefRelease* ConnectorArrow(ATL.ConnectorComPtr* h)
    {
        return *(ATL.ConnectorNoAddRefRelease**)h;
    }

    internal static unsafe IConnector** ConnectorAddress(ATL.ConnectorComPtr* h)
    {
        return (IConnector**)h;
    }

    internal static unsafe IConnector* GetConnector(ATL.ConnectorComPtr* h)
    {
        return *(IConnector**)h;
    }

    internal static unsafe ATL.ComPtrBase4* InitComPtrBase4(ATL.ComPtrBase4* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.DeviceTopologyNoAddRefRelease* TopologyArrow(ATL.DeviceTopologyComPtr* h)
    {
        return *(ATL.DeviceTopologyNoAddRefRelease**)h;
    }

    internal static unsafe IDeviceTopology** TopologyAddress(ATL.DeviceTopologyComPtr* h)
    {
        return (IDeviceTopology**)h;
    }

    internal static unsafe ATL.ComPtrBase5* InitComPtrBase5(ATL.ComPtrBase5* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.PropertyStoreNoAddRefRelease* PropertyStoreArrow(ATL.PropertyStoreComPtr* h)
    {
        return *(ATL.PropertyStoreNoAddRefRelease**)h;
    }

    internal static unsafe IPropertyStore** PropertyStoreAddress(ATL.PropertyStoreComPtr* h)
    {
        return (IPropertyStore**)h;
    }

    internal static unsafe ATL.ComPtrBase6* InitComPtrBase6(ATL.ComPtrBase6* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.EndpointNoAddRefRelease* EndpointArrow(ATL.EndpointComPtr* h)
    {
        return *(ATL.EndpointNoAddRefRelease**)h;
    }

    internal static unsafe IMMEndpoint** EndpointAddress(ATL.EndpointComPtr* h)
    {
        return (IMMEndpoint**)h;
    }

    internal static unsafe ATL.ComPtrBase7* InitComPtrBase7(ATL.ComPtrBase7* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.DeviceNoAddRefRelease* DeviceArrow(ATL.DeviceComPtr* h)
    {
        return *(ATL.DeviceNoAddRefRelease**)h;
    }

    internal static unsafe IMMDevice** DeviceAddress(ATL.DeviceComPtr* h)
    {
        return (IMMDevice**)h;
    }

    internal static unsafe ATL.ComPtrBase8* InitComPtrBase8(ATL.ComPtrBase8* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.DeviceCollectionNoAddRefRelease* CollectionArrow(ATL.DeviceCollectionComPtr* h)
    {
        return *(ATL.DeviceCollectionNoAddRefRelease**)h;
    }

    internal static unsafe IMMDeviceCollection** CollectionAddress(ATL.DeviceCollectionComPtr* h)
    {
        return (IMMDeviceCollection**)h;
    }

    internal static unsafe ATL.ComPtrBase9* InitComPtrBase9(ATL.ComPtrBase9* h)
    {
        *(int*)h = 0;
        return h;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EnumeratorEquals(ATL.DeviceEnumeratorComPtr* h, IMMDeviceEnumerator* pT)
    {
        return *(void**)h == pT;
    }

    internal static unsafe ATL.ComPtrBase10* InitComPtrBase10(ATL.ComPtrBase10* h)
    {
        *(int*)h = 0;
        return h;
    }

    /// <summary>
    /// The length comes from StringLength, so a null source gives an empty string.
    /// </summary>
    internal static unsafe ATL.CAtlStringW* ConstructString(ATL.CAtlStringW* h, char* pszSrc)
    {
        SetString((ATL.CSimpleStringT*)h, pszSrc, StringLength(pszSrc));
        return h;
    }

    internal static unsafe void DestroyString(ATL.CAtlStringW* h)
    {
        DestructSimpleString((ATL.CSimpleStringT*)h);
    }

    /// <summary>
    /// Binds the new empty string to the shared default manager, creating that manager on first
    /// use.
    /// </summary>
    internal static unsafe ATL.CAtlStringW* InitEmptyString(ATL.CAtlStringW* h)
    {
        ATL.IAtlStringMgr* manager = GetStringManagerInstance();
        ConstructEmptySimpleString((ATL.CSimpleStringT*)h, manager);
        return h;
    }

    internal static unsafe IUnknown** GetUnknownAddress(ATL.UnknownComPtr* h)
    {
        return (IUnknown**)h;
    }

    internal static unsafe ATL.PointerBase* InitPointerBase(ATL.PointerBase* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.PartsListComPtr* InitPartsListPtr(ATL.PartsListComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool PartNotEquals(ATL.PartComPtr* h, IPart* pT)
    {
        return *(void**)h != pT;
    }

    internal static unsafe IPart* GetPart(ATL.PartComPtr* h)
    {
        return *(IPart**)h;
    }

    /// <summary>
    /// Exchanges the raw pointers only. No reference count changes, since each holder still owns
    /// exactly one reference.
    /// </summary>
    internal static unsafe void SwapPart(ATL.PartComPtr* h, ATL.PartComPtr* other)
    {
        IPart* part = *(IPart**)h;
        *(IPart**)h = *(IPart**)other;
        *(IPart**)other = part;
    }

    internal static unsafe ATL.PartComPtr* InitPartPtr(ATL.PartComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.ConnectorComPtr* InitConnectorPtr(ATL.ConnectorComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.DeviceTopologyComPtr* InitTopologyPtr(ATL.DeviceTopologyComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.PropertyStoreComPtr* InitPropertyStorePtr(ATL.PropertyStoreComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.EndpointComPtr* InitEndpointPtr(ATL.EndpointComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.DeviceComPtr* InitDevicePtr(ATL.DeviceComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.DeviceCollectionComPtr* InitCollectionPtr(ATL.DeviceCollectionComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.DeviceEnumeratorComPtr* InitEnumeratorPtr(ATL.DeviceEnumeratorComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    internal static unsafe ATL.IAtlStringMgr* GetDefaultStringManager()
    {
        return GetStringManagerInstance();
    }

    internal static unsafe char* GetStringBufferWithLength(ATL.CSimpleStringT* h, int nMinBufferLength)
    {
        return PrepareWrite(h, nMinBufferLength);
    }

    internal static unsafe ATL.CSimpleStringT* ConstructSimpleString(ATL.CSimpleStringT* h, char* pszSrc)
    {
        SetString(h, pszSrc, StringLength(pszSrc));
        return h;
    }

    internal static unsafe ATL.UnknownComPtr* InitUnknownPtr(ATL.UnknownComPtr* h)
    {
        *(int*)h = 0;
        return h;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool PartEquals(ATL.PartComPtr* h, IPart* pT)
    {
        return *(void**)h == pT;
    }

    /// <summary>
    /// Returns a writable buffer of at least nLength characters, and a negative length throws
    /// E_INVALIDARG. The single test (1 - refs) | (alloc - nLength) is negative when either part
    /// is: refs 2 gives -1, and alloc 10 with nLength 12 gives -2, so both take the slow path. A
    /// locked string, with a negative count, gives a positive first term and is not forked.
    /// </summary>
    internal static unsafe char* PrepareWrite(ATL.CSimpleStringT* h, int nLength)
    {
        if (nLength < 0)
        {
            AtlThrowImpl(-2147024809);
        }
        ATL.CStringData* data = (ATL.CStringData*)(*(byte**)h - 16);
        if (((1 - *(int*)((byte*)data + 12)) | (*(int*)((byte*)data + 8) - nLength)) < 0)
        {
            PrepareWriteSlow(h, nLength);
        }
        return *(char**)h;
    }

    internal static unsafe ATL.CStringData* GetStringData(ATL.CSimpleStringT* h)
    {
        return (ATL.CStringData*)(*(byte**)h - 16);
    }

    internal static unsafe void AttachStringData(ATL.CSimpleStringT* h, ATL.CStringData* pData)
    {
        *(byte**)h = (byte*)pData + 16;
    }

    internal static unsafe void SetString(ATL.CSimpleStringT* h, char* pszSrc)
    {
        SetString(h, pszSrc, StringLength(pszSrc));
    }

    /// <summary>
    /// Never shrinks, since nLength is first raised to the current length. A shared buffer is
    /// forked into a private one. An unshared buffer grows by half (alloc 10 with a need of 12
    /// gives 10 / 2 + 10 = 15), or by 1048576 characters once it exceeds 1073741824, and never to
    /// less than nLength.
    /// </summary>
    internal static unsafe void PrepareWriteSlow(ATL.CSimpleStringT* h, int nLength)
    {
        ATL.CStringData* data = (ATL.CStringData*)(*(byte**)h - 16);
        int currentLength = *(int*)((byte*)data + 4);
        if (currentLength > nLength)
        {
            nLength = currentLength;
        }
        if (*(int*)((byte*)data + 12) > 1)
        {
            ForkString(h, nLength);
        }
        else
        {
            int allocLength = *(int*)((byte*)data + 8);
            if (allocLength < nLength)
            {
                int newLength;
                if (allocLength > 1073741824)
                {
                    newLength = allocLength + 1048576;
                }
                else
                {
                    newLength = allocLength / 2 + allocLength;
                }
                if (newLength < nLength)
                {
                    newLength = nLength;
                }
                ReallocateString(h, newLength);
            }
        }
    }

    /// <summary>
    /// Counts characters up to the terminator; a null pointer gives 0.
    /// </summary>
    internal static unsafe int StringLength(char* psz)
    {
        if (psz == null)
        {
            return 0;
        }
        char* end = psz;
        while (*end != '\0')
        {
            end = end + 1;
        }
        return (int)(end - psz);
    }

    /// <summary>
    /// Lengths are in characters and are doubled into bytes for the 2-byte chars. If nChars exceeds
    /// nDestLen, the copy fails without writing.
    /// </summary>
    internal static unsafe void CopyChars(char* pchDest, uint nDestLen, char* pchSrc, int nChars)
    {
        CopyMemorySafe(pchDest, nDestLen << 1, pchSrc, (uint)(nChars << 1));
    }

    /// <summary>
    /// Same conversion, but through memmove_s, which allows the source and destination to overlap.
    /// </summary>
    internal static unsafe void CopyCharsOverlapped(char* pchDest, uint nDestLen, char* pchSrc, int nChars)
    {
        memmove_s(pchDest, nDestLen << 1, pchSrc, (uint)(nChars << 1));
    }

    internal static unsafe char* GetStringPointer(ATL.CSimpleStringT* h)
    {
        return *(char**)h;
    }

    internal static void ThrowOutOfMemory()
    {
        AtlThrowImpl(-2147024882);
    }

    /// <summary>
    /// Checks in a fixed order. A size of 0 succeeds at once, even with null pointers. A null
    /// destination or source then sets errno to EINVAL (22), and a destination smaller than the
    /// source sets ERANGE (34); each is reported through the invalid-parameter handler and
    /// returned. Only then are the bytes moved, with memmove, so overlap is allowed.
    /// </summary>
    internal static unsafe int CopyMemorySafe(void* _Destination, uint _DestinationSize, void* _Source, uint _SourceSize)
    {
        if (_SourceSize == 0u)
        {
            return 0;
        }
        if (_Destination == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_Source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_DestinationSize < _SourceSize)
        {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }
        memmove(_Destination, _Source, _SourceSize);
        return 0;
    }

    /// <summary>
    /// Colour bytes are read low to high as red, green and blue. Hue is in degrees 0 to 359, and
    /// saturation and value go into single bytes at offsets 4 and 5. A grey input gets hue -1 and
    /// saturation 0. Saturation is (delta * 256 - 8) / max: pure red gives (65280 - 8) / 255 = 255,
    /// which is stored in the signed byte as -1 and read back as 255 by hsv2rgb.
    /// </summary>
    internal static unsafe void rgb2hsv(uint rgb, hsv_tag* hsv)
    {
        int red = (byte)rgb;
        int green = (byte)((ushort)rgb >> 8);
        int blue = (byte)(rgb >> 16);
        int min = Math.Min(red, Math.Min(green, blue));
        int max = Math.Max(red, Math.Max(green, blue));
        int delta = max - min;
        if (delta == 0)
        {
            *(int*)hsv = -1;
            *(sbyte*)((byte*)hsv + 4) = 0;
        }
        else
        {
            int hue;
            if (red == max)
            {
                // The hue comes from the largest channel, 60 degrees per sixth of the wheel: red
                // 255, green 128, blue 0 gives (128 - 0) * 60 / 255 = 30.
                hue = (green - blue) * 60 / delta;
            }
            else if (green == max)
            {
                hue = (blue - red) * 60 / delta + 120;
            }
            else
            {
                hue = (red - green) * 60 / delta + 240;
            }
            // A red-dominant colour with more blue than green comes out negative and is moved into
            // range, so -30 becomes 330.
            if (hue < 0)
            {
                hue = hue + 360;
            }
            *(int*)hsv = hue;
            *(sbyte*)((byte*)hsv + 4) = (sbyte)((delta * 256 - 8) / max);
        }
        *(sbyte*)((byte*)hsv + 5) = (sbyte)max;
    }

    /// <summary>
    /// Inverse of rgb2hsv in 8-bit steps, and zero saturation gives a grey of the value byte.
    /// Otherwise the hue's 60-degree sector decides which channel is full (value), which is lowest
    /// ((256 - s) * v / 256) and which ramps. 15360 is 60 * 256, the combined denominator for the
    /// sector width and the 0 to 256 saturation scale.
    /// </summary>
    internal static unsafe uint hsv2rgb(hsv_tag* hsv)
    {
        byte red = 0;
        byte green = 0;
        byte blue = 0;
        byte saturation = *((byte*)hsv + 4);
        if (saturation == 0)
        {
            blue = *((byte*)hsv + 5);
            green = blue;
            red = blue;
        }
        else
        {
            int hue = *(int*)hsv % 360;
            int value = *((byte*)hsv + 5);
            int sector = hue / 60;
            int low = (256 - saturation) * value / 256;
            if ((sector & 1) != 0)
            {
                // Odd sectors ramp down: hue 90 with s = 255 and v = 255 gives ((60 - 90) * 255 +
                // 15360) * 255 / 15360 = 128, so red is 128, green 255 and blue 0.
                int falling = ((sector * 60 - hue) * saturation + 15360) * value / 15360;
                switch (sector)
                {
                    case 1:
                        red = (byte)falling;
                        green = (byte)value;
                        blue = (byte)low;
                        break;
                    case 3:
                        red = (byte)low;
                        green = (byte)falling;
                        blue = (byte)value;
                        break;
                    case 5:
                        red = (byte)value;
                        green = (byte)low;
                        blue = (byte)falling;
                        break;
                }
            }
            else
            {
                // Even sectors ramp up: hue 30 with the same s and v gives ((30 - 60) * 255 +
                // 15360) * 255 / 15360 = 128 for green, with red at 255.
                int rising = ((hue - (sector + 1) * 60) * saturation + 15360) * value / 15360;
                switch (sector)
                {
                    case 0:
                        red = (byte)value;
                        green = (byte)rising;
                        blue = (byte)low;
                        break;
                    case 2:
                        red = (byte)low;
                        green = (byte)value;
                        blue = (byte)rising;
                        break;
                    case 4:
                        red = (byte)rising;
                        green = (byte)low;
                        blue = (byte)value;
                        break;
                }
            }
        }
        // Packs red into the low byte and blue into bits 16 to 23, the same order that rgb2hsv
        // reads.
        return ((uint)blue << 8 | green) << 8 | red;
    }

    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* h)
    {
        __ExceptionPtrDestroy(h);
    }

    [SpecialName]
    internal static unsafe std.exception_ptr* CopyExceptionPtr(std.exception_ptr* h, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(h, _Rhs);
        return h;
    }

    /// <summary>
    /// The copy starts with its first field at 0 instead of taking the other container's value, so
    /// the two never share it.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Container_base12* InitContainerBase(std._Container_base12* h, std._Container_base12* other)
    {
        *(int*)h = 0;
        return h;
    }

    /// <summary>
    /// Copies the parent's first field into the iterator. A null parent leaves the iterator as it
    /// was.
    /// </summary>
    internal static unsafe void AdoptContainer(std._Iterator_base12* h, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(int*)h = *(int*)_Parent;
        }
    }

    [SpecialName]
    internal static unsafe std.Placeholder* CopyPlaceholder(std.Placeholder* h, std.Placeholder* other)
    {
        return h;
    }

    /// <summary>
    /// Keeps both exceptions: the one that stopped loading and the one raised while cleaning up
    /// after it.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the native layout field by field: a 4-byte first field, two 2-byte fields at offsets 4
    /// and 6, then 8 single bytes from offset 8.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Guid ToGuid(_GUID* guid)
    {
        return new Guid(*(uint*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
    }

    /// <summary>
    /// False while the recorded DllMain reason is 0 (process detach) or 1 (process attach), and
    /// true for the higher reason codes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return __scrt_native_dllmain_reason > 1u;
    }

    [SecuritySafeCritical]
    internal static unsafe int InitializeDefaultDomainCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when per-process initialisation has not yet run in the default domain, or when native
    /// initialisation has neither been done by the default domain nor started (startup state 0).
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeInitialization()
    {
        return HasPerProcess() && !defaultDomainInitializedPerProcess || HasNative() && !defaultDomainInitializedNative && (int)__scrt_current_native_startup_state == 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetInitializedState()
    {
        return defaultDomainEntered;
    }

    internal static void ResetInitialized()
    {
        isInitialized = 0;
    }

    internal static void ResetUninitializeStarted()
    {
        uninitializeStarted = 0;
    }

    internal static void ResetProcessInitialized()
    {
        processInitialized = false;
    }

    internal static void ResetProcessInitProgress()
    {
        processInitProgress = (Progress)0;
    }

    internal static void ResetVtableInitProgress()
    {
        vtableInitProgress = (Progress)0;
    }

    internal static void ResetNativeInitProgress()
    {
        nativeInitProgress = (Progress)0;
    }

    internal static void ResetAppDomainInitProgress()
    {
        appDomainInitProgress = (Progress)0;
    }

    /// <summary>
    /// Stores the stage message first, so if InitializeDefaultDomain throws, the handle string that
    /// Initialize reads on failure names this stage.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(LanguageSupport* h)
    {
        SetHandleString((StringGcRoot*)h, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void InitializeUninitializer(LanguageSupport* h)
    {
        SetHandleString((StringGcRoot*)h, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(DomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppDomainExitCallbacks()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the process exit callbacks, then clears the default-domain flags. Native CRT teardown
    /// with _cexit runs only if native start-up happened from the type initialiser, and the startup
    /// state then returns to 0 so a later load can start native code again.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int UninitializeDefaultDomainCallback(void* cookie)
    {
        _exit_callback();
        defaultDomainInitializedPerProcess = false;
        if (defaultDomainInitializedNativeFromCctor)
        {
            _cexit();
            __scrt_current_native_startup_state = (__scrt_native_startup_state)0;
            defaultDomainInitializedNativeFromCctor = false;
        }
        defaultDomainInitializedNative = false;
        return 0;
    }

    /// <summary>
    /// Runs the per-domain exit callbacks once per initialised domain, and the Exchange makes
    /// repeated or concurrent unload events fall through. The domain that brings allDomainsCount to
    /// 0 also runs the default-domain teardown, after its own callbacks.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void DomainUnload(object sender, EventArgs e)
    {
        if (isInitialized != 0 && Interlocked.Exchange(ref uninitializeStarted, 1) == 0)
        {
            bool lastDomain = Interlocked.Decrement(ref allDomainsCount) == 0;
            RunAppDomainExitCallbacks();
            if (lastDomain)
            {
                UninitializeDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Undoes the increment made in Initialize after a failed load, in the same way as
    /// DomainUnload. An exception raised here is wrapped together with the original, so neither is
    /// lost.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void Cleanup(LanguageSupport* h, Exception innerException)
    {
        try
        {
            bool lastDomain = Interlocked.Decrement(ref allDomainsCount) == 0;
            RunAppDomainExitCallbacks();
            if (lastDomain)
            {
                UninitializeDefaultDomain();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
    }

    /// <summary>
    /// Allocates an empty GCHandle that will hold the current stage message;
    /// DestructLanguageSupport frees it.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* h)
    {
        AllocHandle((StringGcRoot*)h);
        return h;
    }

    [SecurityCritical]
    internal static unsafe void DestructLanguageSupport(LanguageSupport* h)
    {
        FreeHandle((StringGcRoot*)h);
    }

    /// <summary>
    /// Sets a general failure message, counts this domain, then runs the real start-up. On any
    /// exception the count is undone only if it was taken, and the exception is rethrown as a
    /// ModuleLoadException carrying the latest stage message.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void Initialize(LanguageSupport* h)
    {
        bool incremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleString((StringGcRoot*)h, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in the finally block of a constrained region, so a thread abort
            // cannot land between the increment and setting incremented. The flag then tells the
            // handler whether Cleanup must undo the increment.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref allDomainsCount);
                incremented = true;
            }
            _Initialize(h);
        }
        catch (Exception ex)
        {
            if (incremented)
            {
                Cleanup(h, ex);
            }
            ThrowModuleLoadException(GetHandleString((StringGcRoot*)h), ex);
        }
    }

    /// <summary>
    /// The first pointer-sized slot of the root holds the raw GCHandle value, and its target is
    /// read back as the stored string.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetHandleString(StringGcRoot* h)
    {
        IntPtr pointer = new IntPtr(*(void**)h);
        GCHandle handle = (GCHandle)pointer;
        return (string)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe StringGcRoot* SetHandleString(StringGcRoot* h, string t)
    {
        IntPtr pointer = new IntPtr(*(void**)h);
        GCHandle handle = (GCHandle)pointer;
        handle.Target = t;
        return h;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, so the root no longer refers to a freed handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(StringGcRoot* h)
    {
        IntPtr pointer = new IntPtr(*(void**)h);
        GCHandle handle = (GCHandle)pointer;
        handle.Free();
        *(int*)h = 0;
    }

    /// <summary>
    /// Allocates a normal, unpinned handle with a null target; SetHandleString fills it later.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe StringGcRoot* AllocHandle(StringGcRoot* h)
    {
        IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
        *(void**)h = pointer.ToPointer();
        return h;
    }

    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
    {
        __ehvec_dtor(ptr, size, (uint)count, destructor);
    }

    /// <summary>
    /// Returns the GCHandle boxed, or null when no lock exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            IntPtr pointer = new IntPtr(lockHandle);
            return GCHandle.FromIntPtr(pointer);
        }
        return null;
    }

    /// <summary>
    /// Clears the old handle value before storing, so the new object is stored without reusing it.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        lockHandle = null;
        StoreLockObject(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return GetLockObject() != null;
    }

    /// <summary>
    /// Creates the lock object on the first reference and starts the count from 0 before adding.
    /// Later calls only add to the count.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockRef()
    {
        if (!IsLockInitialized())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    /// <summary>
    /// The call that brings the count to 0 destroys the lock object, so calls must pair with
    /// AddLockRef.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockRef()
    {
        lockRefCount = lockRefCount - 1;
        if (lockRefCount == 0)
        {
            DestroyLockObject();
        }
    }

    /// <summary>
    /// Needs an existing lock object; TryEnterLock checks for one first.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false without blocking when no lock object exists, and _atexit_helper then refuses
    /// the registration.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool entered = false;
        if (IsLockInitialized())
        {
            EnterLock();
            entered = true;
        }
        return entered;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (IsLockInitialized())
        {
            ExitLock();
            exited = true;
        }
        return exited;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockRef();
        return IsLockInitialized();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void UninitializeLock()
    {
        RemoveLockRef();
    }

    /// <summary>
    /// Appends func to a growable exit list described by its capacity in entries and its encoded
    /// begin and end pointers. Returns 0 when func is stored, and -1 for a null func, a missing
    /// lock or a failed allocation. The lock is held for the whole update and released in the
    /// finally block.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }
        if (TryEnterLock())
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)DecodePointer(*(void**)__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)DecodePointer(*(void**)__ponexitend_e);
                    // usedBytes / 4 is the number of entries in use, so growth happens only when
                    // every slot is filled: with capacity 32 and 32 entries, 31 < 32 triggers it.
                    int usedBytes = (int)((byte*)end - (byte*)begin);
                    if (*__pexit_list_size - 1u < ((uint)usedBytes >> 2))
                    {
                        try
                        {
                            // Grows by the current size, at most 2048 bytes (512 entries): 32
                            // entries (128 bytes) become 64, while 1000 entries grow by 512 to
                            // 1512.
                            uint sizeBytes = *__pexit_list_size * 4u;
                            uint growBytes;
                            if (sizeBytes < 2048u)
                            {
                                growBytes = sizeBytes;
                            }
                            else
                            {
                                growBytes = 2048u;
                            }
                            IntPtr block = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(sizeBytes + growBytes)));
                            // The block may move, so end is rebuilt from its byte offset before
                            // begin is replaced.
                            end = (delegate*<void>*)((byte*)block.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)block.ToPointer();
                            uint oldSize = *__pexit_list_size;
                            uint growEntries;
                            if (512u < oldSize)
                            {
                                growEntries = 512u;
                            }
                            else
                            {
                                growEntries = oldSize;
                            }
                            *__pexit_list_size = oldSize + growEntries;
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the larger block cannot be had, retries with room for just 4 more
                            // entries (16 bytes). If that also fails, the outer catch leaves the
                            // list unchanged and the method returns -1.
                            IntPtr block = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(*__pexit_list_size * 4u + 16u)));
                            end = (delegate*<void>*)((byte*)block.ToPointer() + ((byte*)end - (byte*)begin));
                            begin = (delegate*<void>*)block.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4u;
                        }
                    }
                    *end = func;
                    end = end + 1;
                    // registered is set only after the entry is stored, so any exception before
                    // this point leads to -1.
                    registered = func;
                    *(void**)__ponexitbegin_e = EncodePointer((void*)begin);
                    *(void**)__ponexitend_e = EncodePointer((void*)end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                TryExitLock();
            }
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Creates the process exit list: a 128-byte block for 32 four-byte entries, with begin equal
    /// to end to mean empty, both stored encoded. Returns 1 on success, and 0 if the lock could not
    /// be set up, in which case no list exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (InitializeLock())
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup for the per-domain list, except that it reports 1 even when the lock was not set
    /// up and no block was allocated.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        if (InitializeLock())
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The argument carries a metadata method token, not a callable address. The token is resolved
    /// in this module, and the method's real entry point is returned.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> GetFunctionPointer(delegate*<void*> methodToken)
    {
        ModuleHandle module = GetThisModuleHandle();
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
        IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}
