// Stand-in for the DirectShowLib interop library: the interfaces, enums, structures and GUIDs
// that USBCam names. Only the members that USBCam calls are declared.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public interface IBaseFilter
    {
        int QueryFilterInfo(out FilterInfo pInfo);
    }

    public interface IFilterGraph2
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int AddSourceFilterForMoniker(string pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
        int RemoveFilter(IBaseFilter pFilter);
        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
        int StopWhenReady();
    }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr Owner);
        int put_MessageDrain(IntPtr Drain);
        int put_WindowStyle(WindowStyle WindowStyle);
        int put_Visible(OABool Visible);
        int SetWindowPosition(int Left, int Top, int Width, int Height);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IFilterGraph2 pfg);
        int RenderStream(Guid PinCategory, Guid MediaType, IBaseFilter pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface IAMVfwCompressDialogs
    {
        int ShowDialog(VfwCompressDialogs iDialog, IntPtr hwnd);
    }

    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pPages);
    }

    public interface IPin { }

    public interface IMediaSample { }

    public interface IAMVideoControl { }

    [Flags]
    public enum WindowStyle
    {
        Child = 0x40000000,
        ClipSiblings = 0x04000000,
        ClipChildren = 0x02000000
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    public enum VfwCompressDialogs
    {
        Config = 1
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    public struct FilterInfo
    {
        public string achName;
        public IFilterGraph2 pGraph;
    }

    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// Holds only Width, Height and BitCount, so its layout and size differ from Windows'
    /// BITMAPINFOHEADER, which begins with a size field and has more fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    /// <summary>
    /// Has only BmiHeader, whereas DirectShowLib's VideoInfoHeader puts the source and target
    /// rectangles, bit rates and frame time ahead of it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    /// <summary>
    /// Only the unused CreateSplitter of USBCam names it; the stand-in camera has no splitter.
    /// </summary>
    public class SmartTee { }

    /// <summary>
    /// Only the unused CreateSplitter of USBCam calls it; the stand-in camera's filters have no pins.
    /// </summary>
    public static class DsFindPin
    {
        /// <summary>
        /// Each method throws here, whereas DirectShowLib's DsFindPin searches the filter's pins
        /// and returns null when none matches.
        /// </summary>
        public static IPin ByCategory(IBaseFilter vSource, Guid PinCategory, int iIndex) { throw new NotSupportedException(); }
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex) { throw new NotSupportedException(); }
        public static IPin ByName(IBaseFilter vSource, string vPinName) { throw new NotSupportedException(); }
    }
}
