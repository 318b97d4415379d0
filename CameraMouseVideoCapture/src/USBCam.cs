/*
 * Wraps one DirectShow video capture device, chosen by device path, in a filter graph that sends
 * RGB24 frames through a sample grabber to this object's BufferCB callback. Callers list devices
 * with FindCameraNames, construct with a chosen DevPath, call Initialize to build the graph and
 * size the frame buffer, and then call Snapshot. Snapshot runs the graph, waits for BufferCB to
 * copy one frame into unmanaged memory, and rotates that frame by 180 degrees in place. The
 * WantOne flag and the _pictureReady event pass each request between the caller's thread and the
 * streaming thread, and most shared fields are accessed under lock(this). Dispose releases the
 * graph, the event and the frame buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace CameraMouse.VideoCapture
{
    using DirectShowLib;

    public class USBCam : ISampleGrabberCB, IDisposable
    {
        /// <summary>
        /// RtlMoveMemory copies raw bytes between unmanaged addresses and tolerates overlapping
        /// ranges; every frame copy and pixel swap below goes through it.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);

        /// <summary>
        /// 0x8001 is WM_APP + 1, a message number in the application-private range.
        /// </summary>
        public const int WM_GRAPHNOTIFY = 0x8001;

        private IFilterGraph2 _filterGraph = null;
        private IMediaControl _mediaCtrl = null;
        private IAMVideoControl _vidControl = null;
        private IPin _pinStill = null;
        private IVideoWindow videoWindow = null;
        private ISampleGrabber _sampGrabber = null;
        private IBaseFilter _capFilter = null;
        private IPin _captureOut = null;
        private IPin _sampleIn = null;
        private IPin _renderIn = null;

        private string _devicePath = "";
        private ManualResetEvent _pictureReady = null;

        private int _videoWidth;
        private int _videoHeight;
        private int _stride;
        /// <summary>
        /// Frame buffer of _stride * _videoHeight bytes from the COM task allocator, sized in
        /// Initialize; BufferCB fills it and Snapshot rotates it in place and returns it. This
        /// object owns it, so callers must not free it.
        /// </summary>
        private IntPtr _imgPtr = IntPtr.Zero;
        /// <summary>
        /// Set to request one frame: BufferCB copies a frame only while this is true and clears it
        /// after copying.
        /// </summary>
        private bool _wantOne = false;
        private ulong _imgNum;
        private int _dropped;
        /// <summary>
        /// Starts as Init, so the first Start call always tries to run the graph.
        /// </summary>
        private PlayState _playState = PlayState.Init;

        public struct CameraDef
        {
            public string Name;
            public string DevPath;
        }

        /// <summary>
        /// Carries a frame bitmap together with its sequence number.
        /// </summary>
        public class NewFrameEventArgs : EventArgs
        {
            private Bitmap _bmp;
            private ulong _imageNum;

            public NewFrameEventArgs(Bitmap bmp, ulong num)
            {
                _bmp = bmp;
                _imageNum = num;
            }

            public Bitmap Bitmap
            {
                get { return _bmp; }
            }

            public ulong ImageNum
            {
                get { return _imageNum; }
            }
        }

        public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs e);

        /// <summary>
        /// The path must equal a DevPath from FindCameraNames; it is looked up again in Initialize
        /// and in DisplayPropertyPage. The event starts unsignalled.
        /// </summary>
        public USBCam(string path)
        {
            _devicePath = path;
            _pictureReady = new ManualResetEvent(false);
        }


        /// <summary>
        /// Locked accessors because BufferCB reads and clears this flag on the DirectShow streaming
        /// thread while Snapshot sets it on the caller's thread.
        /// </summary>
        private bool WantOne
        {
            get
            {
                bool rc;
                lock (this)
                {
                    rc = _wantOne;
                }
                return rc;
            }
            set
            {
                 lock (this)
                 {
                     _wantOne = value;
                 }
             }
        }

        private PlayState State
        {
            get 
            {
                PlayState rc = PlayState.Init;
                lock(this)
                {
                    rc = _playState;
                }
                return rc;
            }
            set
            {
                lock (this)
                {
                    _playState = value;
                }
            }
        }

        private ulong ImageNumber
        {
            get
            {
                ulong num = 0;
                lock (this)
                {
                    num = _imgNum;
                }
                return num;
            }
            set
            {
                lock (this)
                {
                    _imgNum = value;
                }
            }
        }

        /// <summary>
        /// Width and height are read under a single lock so the pair always comes from the same
        /// Initialize call.
        /// </summary>
        public System.Drawing.Size VideoSize
        {
            get
            {
                Size rc;
                lock (this)
                {
                    rc = new Size(_videoWidth, _videoHeight);
                }
                return rc;
            }
        }

        /// <summary>
        /// Bytes per row, width times bytes per pixel: for example, 640 pixels at 24 bits give 640
        /// * 3 = 1920. Unlike VideoSize, it is read without a lock.
        /// </summary>
        public int Stride
        {
            get
            {
                return _stride;
            }
        }

        /// <summary>
        /// Builds the graph in a fixed order: graph builder, device source filter, sample grabber
        /// set to RGB24 with its callback, then the capture pin connected to the grabber. Only
        /// after the connection exists can the negotiated size be read and the buffer allocated.
        /// Any failure, including an unknown device path, returns false instead of throwing.
        /// </summary>
        public bool Initialize()
        {
            int hr;

            ISampleGrabber sampGrabber = null;
            IBaseFilter capFilter = null;
            ICaptureGraphBuilder2 capGraph = null;

       
            lock (this)
            {
                // The graph and its IMediaControl are kept in fields because Start, Stop,
                // ConfigVideoWindow and DisplayPropertyPage use them later.
                _filterGraph = (IFilterGraph2)new FilterGraph();
                _mediaCtrl = _filterGraph as IMediaControl;

                try
                {
                    // Get the graphbuilder object
                    capGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                    sampGrabber = (ISampleGrabber)new SampleGrabber();

                    hr = capGraph.SetFiltergraph(_filterGraph);
                    DsError.ThrowExceptionForHR(hr);

                    // Find the video capture device
                    DsDevice dev = FindDevice(_devicePath);

                    // Bind Device Filter.  We know the device because the first call to FindCameraNames()
                    hr = _filterGraph.AddSourceFilterForMoniker(dev.Mon, null, "Video input", out capFilter);
                    DsError.ThrowExceptionForHR(hr);

                    IBaseFilter baseGrabFlt = (IBaseFilter)sampGrabber;

                    // Configure the sample grabber
                    AMMediaType mediaType = new AMMediaType();
                    mediaType.majorType = MediaType.Video;
                    // Requesting RGB24 fixes three bytes per pixel, which the horizontal pixel
                    // swap in Snapshot depends on.
                    mediaType.subType = MediaSubType.RGB24;
                    mediaType.formatType = FormatType.VideoInfo;
                    hr = sampGrabber.SetMediaType(mediaType);
                    DsError.ThrowExceptionForHR(hr);

                    DsUtils.FreeAMMediaType(mediaType);
                    mediaType = null;

                    // Set the callback function
                    hr = sampGrabber.SetCallback(this, 1);
                    DsError.ThrowExceptionForHR(hr);

                    // Add Sample Grabber to FilterGraph
                    hr = _filterGraph.AddFilter(baseGrabFlt, "Ds.NET Grabber");
                    DsError.ThrowExceptionForHR(hr);

                    // Connect the Filter Graph
                    hr = capGraph.RenderStream(PinCategory.Capture,MediaType.Video,capFilter,null,baseGrabFlt);
                    DsError.ThrowExceptionForHR(hr);
                    // Get video size
                    mediaType = new AMMediaType();
                    // The size is read from the type agreed during connection, because the
                    // requested type gave only the major type, subtype and format type.
                    hr = sampGrabber.GetConnectedMediaType(mediaType);
                    DsError.ThrowExceptionForHR(hr);

                    if ((mediaType.formatType != FormatType.VideoInfo) || (mediaType.formatPtr == IntPtr.Zero))
                    {
                        throw new System.NotSupportedException("Unknown Grabber Media Format");
                    }

                    // Grab the size info
                    VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
                    _videoWidth = videoInfoHeader.BmiHeader.Width;
                    _videoHeight = videoInfoHeader.BmiHeader.Height;
                    // BitCount / 8 turns bits per pixel into bytes; 24 bits gives 3.
                    _stride = _videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);
                    DsUtils.FreeAMMediaType(mediaType);
                    mediaType = null;

                    // Frees any buffer from an earlier Initialize before allocating one for the
                    // current size.
                    FreeImgPtr();
                    _imgPtr = Marshal.AllocCoTaskMem(_stride * _videoHeight);
                 }
                catch (Exception e)
                {
                    return false;
                }
                finally
                {
                    // Only the local wrappers are released here; filters already added to the
                    // graph are held by the graph itself.
                    if (capFilter != null)
                    {
                        if (Marshal.IsComObject(capFilter)) Marshal.ReleaseComObject(capFilter);
                        capFilter = null;
                    }
                            
                    if (sampGrabber != null)
                    {
                        if (Marshal.IsComObject(sampGrabber)) Marshal.ReleaseComObject(sampGrabber);
                        sampGrabber = null;
                    }

                    if (capGraph != null)
                    {
                        if (Marshal.IsComObject(capGraph)) Marshal.ReleaseComObject(capGraph);
                        capGraph = null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same RGB24 media type and buffer-callback mode that Initialize sets on its
        /// grabber; it must run before the grabber is connected.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            int hr;

            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber callback
            hr = sampGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Reads the connected media type and stores width, height and stride, the same derivation
        /// as in Initialize. It throws NotSupportedException unless the format is VideoInfo with a
        /// format block.
        /// </summary>
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            int hr;
            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            hr = sampGrabber.GetConnectedMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            _videoWidth = videoInfoHeader.BmiHeader.Width;
            _videoHeight = videoInfoHeader.BmiHeader.Height;
            _stride = _videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);
            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        /// <summary>
        /// Requires Initialize to have set _filterGraph. Makes the graph's video window a child of
        /// the control, sends its messages to the control and sizes it to fill the control's client
        /// area. Any failing HRESULT is thrown as an exception.
        /// </summary>
        public void ConfigVideoWindow(System.Windows.Forms.Control control)
        {
            int hr;
            IVideoWindow videoWindow;

            lock (this)
            {
                //Get video window
                videoWindow = _filterGraph as IVideoWindow;

                // Set the video window to be a child of the main window
                hr = videoWindow.put_Owner(control.Handle);
                DsError.ThrowExceptionForHR(hr);

                // We want to receive all window messages
                hr = videoWindow.put_MessageDrain(control.Handle);
                DsError.ThrowExceptionForHR(hr);

                hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
                DsError.ThrowExceptionForHR(hr);

                hr = videoWindow.put_Visible(OABool.True);
                DsError.ThrowExceptionForHR(hr);

                Rectangle rc = control.ClientRectangle;
                hr = videoWindow.SetWindowPosition(0, 0, rc.Right, rc.Bottom);
                DsError.ThrowExceptionForHR(hr);
            }
        }



        /// <summary>
        /// Inserts a Smart Tee after the device's first capture pin and keeps the tee's Preview
        /// output in _pinStill and its Capture output in _captureOut. It needs _capFilter and
        /// _filterGraph to be set first.
        /// </summary>
        private void CreateSplitter()
        {
            IPin pinOut0 = null, pinIn0 = null;
            _vidControl = null;

            IBaseFilter iSmartT = (IBaseFilter)new SmartTee();
            try
            {
                int hr = _filterGraph.AddFilter(iSmartT, "SmartTee");
                DsError.ThrowExceptionForHR(hr);


                pinOut0 = DsFindPin.ByCategory(_capFilter, PinCategory.Capture, 0);
                pinIn0 = DsFindPin.ByDirection(iSmartT, PinDirection.Input, 0);

                hr = _filterGraph.Connect(pinOut0, pinIn0);
                DsError.ThrowExceptionForHR(hr);
                _pinStill = DsFindPin.ByName(iSmartT, "Preview");
                _captureOut = DsFindPin.ByName(iSmartT, "Capture");
            }
            finally
            {
                if (pinOut0 != null)
                {
                    Marshal.ReleaseComObject(pinOut0);
                }

                if (pinOut0 != pinIn0)
                {
                    Marshal.ReleaseComObject(pinIn0);
                }

                if (pinOut0 != iSmartT)
                {
                    Marshal.ReleaseComObject(iSmartT);
                }
            }
        }

        /// <summary>
        /// Matches the stored path exactly against the current video input devices and throws if
        /// none match, which makes Initialize return false.
        /// </summary>
        private static DsDevice FindDevice(string path)
        {
            DsDevice[] devs = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            foreach (DsDevice d in devs)
            {
                if (d.DevicePath == path)
                {
                    return d;
                }
            }
            throw new Exception("Can't find camera ");
        }

        /// <summary>
        /// Returns an empty list when no usable video input device is present.
        /// </summary>
        public static List<CameraDef> FindCameraNames()
        {
            DsDevice[] devs = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            List<CameraDef> arr = new List<CameraDef>();

            foreach (DsDevice d in devs)
            {
                if (d.Name.Contains("LEAD Screen Capture"))
                    // these don't show a valid capture stream so we can discard this
                    continue;
                CameraDef c = new CameraDef();
                c.Name = d.Name;
                c.DevPath = d.DevicePath;
                arr.Add(c);
            }
            return arr;
        }


        /// <summary>
        /// Only an S_OK return from Run counts as success. Any other code, including S_FALSE for a
        /// transition still in progress, leaves State unchanged and returns false, and a later call
        /// will try Run again.
        /// </summary>
        public bool Start()
        {
            bool rc = false;
            if (State != PlayState.Running)
            {
                if (_mediaCtrl.Run() == 0)
                {
                    State = PlayState.Running;
                    rc = true;
                }
            }
            return rc;
        }

        /// <summary>
        /// Calls Stop whatever the current state is, and marks Stopped only on S_OK.
        /// </summary>
        public bool Stop()
        {
            bool rc = false;
            if ((_mediaCtrl.Stop() == 0))
            {
                State = PlayState.Stopped;
                rc = true;
            }
            return rc;
        }

        /// <summary>
        /// Errors while stopping are ignored so the release steps still run.
        /// </summary>
        private void CloseInterfaces()
        {
            try
            {
                if (_filterGraph != null)
                {
                    IMediaControl mc = _filterGraph as IMediaControl;
                    mc.StopWhenReady();
                }
            }
            catch (Exception e)
            {
            }

            if (_filterGraph != null)
            {
                if (Marshal.IsComObject(_filterGraph)) Marshal.ReleaseComObject(_filterGraph);
                _filterGraph = null;
            }

            if (_vidControl != null)
            {
                if (Marshal.IsComObject(_vidControl)) Marshal.ReleaseComObject(_vidControl);
                _vidControl = null;
            }

            if (_pinStill != null)
            {
                if (Marshal.IsComObject(_pinStill)) Marshal.ReleaseComObject(_pinStill);
                _pinStill = null;
            }
        }


        private void FreeImgPtr()
        {
            if (_imgPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(_imgPtr);
                _imgPtr = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Reset must come before WantOne is set, or a signal left from an earlier frame would end
        /// the wait at once. WantOne must be set before Start so the first frame delivered after
        /// running is taken. The wait is limited to 6000 ms. On success the graph keeps running,
        /// and the returned pointer is this object's own buffer, which the next Snapshot
        /// overwrites.
        /// </summary>
        public IntPtr Snapshot()
        {
            try
            {
                _pictureReady.Reset();
                WantOne = true;
                Start();
                if (!_pictureReady.WaitOne(6000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }

                // Flip the bitmap as it seems to be upside down
                int w = VideoSize.Width;
                int h = VideoSize.Height;
                // Integer halves: with an odd height the middle row is left in place, and with an
                // odd width the middle pixel of each row stays where it is.
                int halfheight = h / 2;
                int halfwidth = w / 2;
                IntPtr lineTemp = Marshal.AllocCoTaskMem(_stride);

                // Vertical mirror
                IntPtr topLine = _imgPtr;
                for (int line = 1; line <= halfheight; line++)
                {
                    USBCam.CopyMemory(lineTemp, topLine, _stride);   // copy _imgPtr topline to lineTemp
                    IntPtr ptr = (IntPtr)(_imgPtr.ToInt64() + (h - line) * _stride);
                    // swap buffer lines horizontally
                    USBCam.CopyMemory(topLine, ptr, _stride);
                    USBCam.CopyMemory(ptr, lineTemp, _stride);
                    topLine = (IntPtr)(_imgPtr.ToInt64() + line * _stride);
                }

                // mirrors all pixels horizontally
                for (int line = 1; line <= h; line++)
                {
                    for (int col = 1; col <= halfwidth; col++)
                    {
                        int startLine = (line - 1) * _stride;
                        int offset = (col - 1) * 3;
                        topLine = (IntPtr)(_imgPtr.ToInt64() + startLine + offset);
                        USBCam.CopyMemory(lineTemp, topLine, 3);
                        offset = line * _stride - col * 3;
                        IntPtr ptr = (IntPtr)(_imgPtr.ToInt64() + offset);
                        USBCam.CopyMemory(topLine, ptr, 3);
                        USBCam.CopyMemory(ptr, lineTemp, 3);
                    }
                }
                Marshal.FreeCoTaskMem(lineTemp);
            }
            catch (Exception e)
            {
                // On any failure the request is withdrawn and the graph stopped, so a late frame
                // does not write into the buffer after the caller has it, and no picture is returned.
                LogMsg(e.Message);
                WantOne = false;
                Stop();
                return IntPtr.Zero;
            }
            return _imgPtr;
        }


        /// <summary>
        /// The caller's method name and the time are taken from the stack frame one level above
        /// this method.
        /// </summary>
        private void LogMsg(string s)
        {
            StackTrace callStack = new StackTrace();
            StackFrame frame = callStack.GetFrame(1);
            string n = frame.GetMethod().Name;
            string datestr = DateTime.Now.ToString("HH:mm:ss:ffff");
        }

        /// <summary>
        /// Shows a modal property sheet for the given objects and pages and returns an HRESULT,
        /// which the caller checks.
        /// </summary>
        [DllImport("oleaut32.dll")]
        public static extern int OleCreatePropertyFrame(
        IntPtr hwndOwner,                   // Parent window
                                            int x,                              // x (Reserved)
                                            int y,                              // y (Reserved)
                                            [MarshalAs(UnmanagedType.LPWStr)]
        string lpszCaption,                 // Caption for the dialog box
                                            int cObjects,                       // Number of objets (just 1)
                                            [MarshalAs(UnmanagedType.Interface)]
        ref object ppUnk,                   // Array of object pointers. 
        int cPages,                         // Number of property pages
        IntPtr lpPageClsID,                 // Array of CLSIDs for property pages
        int lcid,                           // Locale ID for property pages
        int dwReserved,                     // Reserved
        IntPtr lpvReserved                  // Reserved
        );


        /// <summary>
        /// Adds a second source filter for the same device to the graph just to show its settings,
        /// then always removes and releases it in the finally block. It does nothing before
        /// Initialize, and errors are caught so no dialog failure reaches the caller.
        /// </summary>
        public void DisplayPropertyPage(IntPtr winHandle)
        {
            IBaseFilter filter = null;
            try
            {
                if (_filterGraph == null)
                {
                    return;
                }

                DsDevice dev = FindDevice(_devicePath);
                int hr = _filterGraph.AddSourceFilterForMoniker(dev.Mon, null, "Video input", out filter);
                DsError.ThrowExceptionForHR(hr);
                ISpecifyPropertyPages sp = filter as ISpecifyPropertyPages;
                if (sp == null)
                {
                    // No property pages: fall back to the filter's configuration dialog, if any
                    IAMVfwCompressDialogs dialog = filter as IAMVfwCompressDialogs;
                    if (dialog != null)
                    {
                        hr = dialog.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                        DsError.ThrowExceptionForHR(hr);
                    }
                }
                else
                {
                    // Get to the filters properties pages
                    FilterInfo filterInfo;
                    hr = filter.QueryFilterInfo(out filterInfo);
                    DsError.ThrowExceptionForHR(hr);

                    DsCAUUID caGUID;
                    // GetPages allocates the page CLSID array with the COM task allocator, so it
                    // is freed with FreeCoTaskMem once the frame closes.
                    hr = sp.GetPages(out caGUID);
                    DsError.ThrowExceptionForHR(hr);

                    // Create and display the OlePropertyFrame
                    Object filterObj = filter;
                    hr = OleCreatePropertyFrame(winHandle, 0, 0, filterInfo.achName, 1, ref filterObj,
                    caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
                    DsError.ThrowExceptionForHR(hr);
                    
                    // Release COM objects
                    Marshal.FreeCoTaskMem(caGUID.pElems);
                    Marshal.ReleaseComObject(sp);
                    // QueryFilterInfo returns a counted reference to the graph, which is released
                    // here.
                    if (filterInfo.pGraph != null)
                    {
                        Marshal.ReleaseComObject(filterInfo.pGraph);
                    }
                    
                }
            }

            catch (Exception e)
            {
            }
            finally
            {
                if (filter != null)
                {
                    _filterGraph.RemoveFilter(filter);
                    if (Marshal.IsComObject(filter)) Marshal.ReleaseComObject(filter);
                    filter = null;
                }
            }
        }


        #region ISampleGrabberCB Members

        /// <summary>
        /// Releases the sample's wrapper and returns 0 so streaming continues.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        /// <summary>
        /// Runs on the DirectShow streaming thread for every frame, but copies only when a snapshot
        /// is pending. WantOne is cleared before the event is set, so each request gets exactly one
        /// copy. Errors are logged and 0 is still returned so the graph keeps streaming.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            try { 
                if (WantOne)
                {
                    if (BufferLen <= (_stride * _videoHeight))
                    {
                        CopyMemory(_imgPtr, pBuffer, (_stride * _videoHeight));
                    }
                    else
                    {
                        throw new Exception("Buffer is wrong size");
                    }
                    WantOne = false;
                    _pictureReady.Set();
                }

            }
            catch (Exception e)
            {
                LogMsg("ERROR " + e.Message);
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Releases the graph before freeing the buffer, so BufferCB is less likely to be writing
        /// into memory that is being freed.
        /// </summary>
        public void Dispose()
        {
            CloseInterfaces();
            if (_pictureReady != null)
            {
                _pictureReady.Close();
            }
            if (_imgPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(_imgPtr);
                _imgPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Init is only the starting value; Start sets Running and Stop sets Stopped.
        /// </summary>
        public enum PlayState
        {
            Stopped,
            Paused,
            Running,
            Init
        }

    }
}
