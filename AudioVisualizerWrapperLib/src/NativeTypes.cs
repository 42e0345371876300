// The native types of the module, declared opaque: the module's code reaches them only through pointers
// and raw offsets, or passes them by value, so an empty declaration is all that it needs.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// An empty struct has a size of 1, so sizeof never gives the real block; ConstructVisualizer
/// zeroes it by the explicit count of 328740 bytes.
/// </summary>
internal struct CAudioVisualizer { }
/// <summary>
/// StartRecorder allocates 84 bytes and DestroyRecorder gives the same count to delete, so a field
/// past +80 means changing both counts.
/// </summary>
internal struct CAudioRecorder { }
internal struct CChromaSDKImpl { }
internal struct CMmEndpointEx { }
/// <summary>
/// A pointer of this type is the first pixel of the background (+1036) or the foreground (+66572),
/// which DrawEffect passes to the fill routines.
/// </summary>
internal struct AVPIXELS { }
/// <summary>
/// RenderFrame keeps one in a long local and passes that local's address, so the conversions must
/// touch at most 8 bytes; byte 5 is scaled by the audio level.
/// </summary>
internal struct hsv_tag { }
internal struct AVHelper { }
internal struct LanguageSupport { }
internal struct StringGcRoot { }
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
    internal struct PointerBase { }
    internal struct DeviceEnumeratorComPtr { }
    internal struct DeviceEnumeratorNoAddRefRelease { }
    internal struct UShortArray { }
    internal struct UnknownComPtr { }
    internal struct TraceCategory01 { }
    internal struct TraceCategory02 { }
    internal struct TraceCategory03 { }
    internal struct TraceCategory04 { }
    internal struct TraceCategory05 { }
    internal struct TraceCategory06 { }
    internal struct TraceCategory07 { }
    internal struct TraceCategory08 { }
    internal struct TraceCategory09 { }
    internal struct TraceCategory10 { }
    internal struct TraceCategory11 { }
    internal struct TraceCategory12 { }
    internal struct TraceCategory13 { }
    internal struct TraceCategory14 { }
    internal struct TraceCategory15 { }
    internal struct TraceCategory16 { }
    internal struct TraceCategory17 { }
    internal struct TraceCategory18 { }
    internal struct TraceCategory19 { }
    internal struct TraceCategory20 { }
    internal struct TraceCategory21 { }
    internal struct TraceCategory22 { }
    internal struct TraceCategory23 { }
    internal struct ComPtrBase10 { }
    internal struct ComPtrBase9 { }
    internal struct ComPtrBase8 { }
    internal struct ComPtrBase7 { }
    internal struct ComPtrBase6 { }
    internal struct ComPtrBase5 { }
    internal struct ComPtrBase4 { }
    internal struct ComPtrBase3 { }
    internal struct ComPtrBase2 { }
    internal struct ComPtrBase1 { }
    internal struct PartsListComPtr { }
    internal struct PartsListNoAddRefRelease { }
    internal struct PartComPtr { }
    internal struct PartNoAddRefRelease { }
    internal struct ConnectorComPtr { }
    internal struct ConnectorNoAddRefRelease { }
    internal struct DeviceTopologyComPtr { }
    internal struct DeviceTopologyNoAddRefRelease { }
    internal struct PropertyStoreComPtr { }
    internal struct PropertyStoreNoAddRefRelease { }
    internal struct EndpointComPtr { }
    internal struct EndpointNoAddRefRelease { }
    internal struct DeviceComPtr { }
    internal struct DeviceNoAddRefRelease { }
    internal struct DeviceCollectionComPtr { }
    internal struct DeviceCollectionNoAddRefRelease { }
    internal struct CAtlStringW { }
    internal struct CSimpleStringT { }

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
    /// <summary>
    /// InitChromaSdkPointer fills this slot at +328728 on construction and DestroyChromaSdkPointer
    /// clears it; ChangeAudioDevice reads the raw pointer from its first 8 bytes.
    /// </summary>
    internal struct ChromaSdkUniquePtr { }
    internal struct RecorderUniquePtr { }
    internal struct ChromaSdkUniquePtrBase { }
    internal struct ChromaSdkDeleter { }
    internal struct RecorderUniquePtrBase { }
    internal struct RecorderDeleter { }
    internal struct ChromaSdkCompressedPair { }
    internal struct RecorderCompressedPair { }
    internal struct Placeholder { }
}

namespace CppImplementationDetails
{
    /// <summary>
    /// ConstructVisualizer stores a pointer to the block at +132108 in the slot at +263180;
    /// RenderFrame and PreviewBitmap go through that slot, so changing the current frame means
    /// changing only the pointer.
    /// </summary>
    internal struct FrameArray { }
}

namespace CrtImplementationDetails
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
