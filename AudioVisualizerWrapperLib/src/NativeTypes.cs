// The native types of the module, declared opaque: the module's code reaches them only through pointers
// and raw offsets, or passes them by value, so an empty declaration is all that it needs.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal struct CAudioVisualizer { }
internal struct CAudioRecorder { }
internal struct CChromaSDKImpl { }
internal struct CMmEndpointEx { }
internal struct AVPIXELS { }
internal struct hsv_tag { }
internal struct AVHelper { }
internal struct LanguageSupport { }
internal struct nr { }
internal struct HKEY__ { }
internal struct HINSTANCE__ { }
internal struct HBITMAP__ { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct tagVARIANT { }
internal struct tagPROPVARIANT { }
internal struct __std_exception_data { }
internal struct _s__ThrowInfo { }
internal struct IMMNotificationClient { }
internal struct IMMDeviceEnumerator { }
internal struct IMMDeviceCollection { }
internal struct IMMDevice { }
internal struct IMMEndpoint { }
internal struct IPartsList { }
internal struct IPart { }
internal struct IConnector { }
internal struct IDeviceTopology { }
internal struct IPropertyStore { }
internal struct _tagpropertykey { }
internal struct _GUID { }
internal struct IUnknown { }
internal struct _EXCEPTION_POINTERS { }

internal enum Progress { }
internal enum __scrt_native_startup_state { }
internal enum __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0001 { }
internal enum __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0002 { }

namespace ATL
{
    internal struct CAtlBaseModule { }
    internal struct CAtlComModule { }
    internal struct CAtlException { }
    internal struct CAtlReleaseManagedClassFactories { }
    internal struct CAtlStringMgr { }
    internal struct CAtlTransactionManager { }
    internal struct CComBSTR { }
    internal struct CComCriticalSection { }
    internal struct CComVariant { }
    internal struct CHandle { }
    internal struct CNilStringData { }
    internal struct CRegKey { }
    internal struct CStringData { }
    internal struct CWin32Heap { }
    internal struct IAtlStringMgr { }
    internal struct _ATL_WIN_MODULE70 { }
    internal struct bg { }
    internal struct ca { }
    internal struct cb { }
    internal struct dh { }
    internal struct dk { }
    internal struct dq { }
    internal struct ds { }
    internal struct du { }
    internal struct dw { }
    internal struct dy { }
    internal struct ea { }
    internal struct ec { }
    internal struct ee { }
    internal struct eg { }
    internal struct ei { }
    internal struct ek { }
    internal struct em { }
    internal struct eo { }
    internal struct eq { }
    internal struct es { }
    internal struct eu { }
    internal struct ew { }
    internal struct ey { }
    internal struct fa { }
    internal struct fc { }
    internal struct fe { }
    internal struct fg { }
    internal struct fi { }
    internal struct ld { }
    internal struct le { }
    internal struct lf { }
    internal struct lg { }
    internal struct lh { }
    internal struct li { }
    internal struct lj { }
    internal struct lk { }
    internal struct ll { }
    internal struct lm { }
    internal struct ln { }
    internal struct lo { }
    internal struct lq { }
    internal struct lr { }
    internal struct ls { }
    internal struct lt { }
    internal struct lu { }
    internal struct lv { }
    internal struct lw { }
    internal struct lx { }
    internal struct ly { }
    internal struct lz { }
    internal struct ma { }
    internal struct mb { }
    internal struct mc { }
    internal struct md { }
    internal struct me { }
    internal struct mg { }

    internal struct CComTypeInfoHolder
    {
        internal struct stringdispid { }
    }
}

namespace std
{
    internal struct _Container_base12 { }
    internal struct _Iterator_base12 { }
    internal struct _Zero_then_variadic_args_t { }
    internal struct exception_ptr { }
    internal struct kq { }
    internal struct kr { }
    internal struct ku { }
    internal struct kv { }
    internal struct kw { }
    internal struct kx { }
    internal struct ky { }
    internal struct kz { }
    internal struct nh { }
}

namespace a
{
    internal struct lb { }
}

namespace b
{
    internal class ThisModule { }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message) : base(message) { }

        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) { }
    }

    internal class ModuleUninitializer
    {
        internal static ModuleUninitializer _ModuleUninitializer;

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern void AddHandler(EventHandler handler);
    }
}
