// The module's runtime scaffolding (CRT start-up and exit lists, ATL string manager, module lock) that the
// file refers to: native functions declared extern and native globals as fixed-address fields, as in
// Module1.cs. The visualizer never calls them.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1 {
    /// <summary>
    /// A static field marked FixedAddressValueType keeps one address for its whole lifetime, so a
    /// pointer taken to it stays valid while native code holds it.
    /// </summary>
    [FixedAddressValueType]
    internal static bool stringManagerInitialized;

    [FixedAddressValueType]
    internal static uint __scrt_native_dllmain_reason;

    [FixedAddressValueType]
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    [FixedAddressValueType]
    internal static bool defaultDomainInitializedPerProcess;

    [FixedAddressValueType]
    internal static bool defaultDomainInitializedNative;

    [FixedAddressValueType]
    internal static bool defaultDomainEntered;

    [FixedAddressValueType]
    internal static bool defaultDomainInitializedNativeFromCctor;

    /// <summary>
    /// A signed int counter kept at a fixed address like the flags above it.
    /// </summary>
    [FixedAddressValueType]
    internal static int allDomainsCount;

    /// <summary>
    /// __onexitbegin_m and __onexitend_m point to function pointers that take and return nothing,
    /// the same kind that _atexit_m takes. __exit_list_size is a uint kept beside them.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_m;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_m;

    [FixedAddressValueType]
    internal static uint __exit_list_size;

    /// <summary>
    /// Every extern here is marked Unmanaged, so its body is native code, and PreserveSig, so it is
    /// called with the signature as declared and no HRESULT rewriting.
    /// SuppressUnmanagedCodeSecurity skips the runtime's unmanaged-code permission stack walk on
    /// each call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int _atexit_m(delegate*<void> p0);

    /// <summary>
    /// AtlModuleExitCallback and the three callbacks after it take and return nothing, which
    /// matches the delegate*&lt;void&gt; type that _atexit_m takes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void AtlModuleExitCallback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void VisualizerExitCallback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void HelperExitCallback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void StringManagerExitCallback();

    /// <summary>
    /// Returns a raw pointer to an ATL IAtlStringMgr, the type that ConstructEmptySimpleString
    /// takes as its second argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static ATL.IAtlStringMgr* GetStringManagerInstance();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void AtlThrowImpl(int p0);

    /// <summary>
    /// The string functions from here to ReallocateString each take a pointer to an ATL
    /// CSimpleStringT. The char pointer here points to 16-bit UTF-16 units, since that is what C#
    /// char is.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void SetString(ATL.CSimpleStringT* p0, char* p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void DestructSimpleString(ATL.CSimpleStringT* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ConstructEmptySimpleString(ATL.CSimpleStringT* p0, ATL.IAtlStringMgr* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ForkString(ATL.CSimpleStringT* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void ReallocateString(ATL.CSimpleStringT* p0, int p1);

    /// <summary>
    /// This is the C library's bounds-checked memmove_s: it copies p3 bytes from p2 into p0, whose
    /// size is p1, and returns zero on success. The sizes are declared as uint here.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int memmove_s(void* p0, uint p1, void* p2, uint p3);

    /// <summary>
    /// MarshalAs U1 reads the return as a one-byte bool; without it, the default four-byte Win32
    /// BOOL would be assumed.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal extern static bool HasPerProcess();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal extern static bool HasNative();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void InitializeDefaultDomain();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _app_exit_callback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _exit_callback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void UninitializeDefaultDomain();

    /// <summary>
    /// Takes a pointer to a LanguageSupport value.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void _Initialize(LanguageSupport* p0);

    /// <summary>
    /// Takes a pointer, two uints, and a function pointer that takes a void pointer and returns
    /// nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __ehvec_dtor(void* p0, uint p1, uint p2, delegate*<void*, void> p3);

    /// <summary>
    /// StoreLockObject, GetLockObject and DestroyLockObject pass a managed object reference to and
    /// from native code.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void StoreLockObject(object p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static object GetLockObject();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void DestroyLockObject();
}
