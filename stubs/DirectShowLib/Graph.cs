// Stand-in for DirectShow's filter graph and capture graph builder. The graph runs its camera on a
// thread of its own, and its video window is a plain renderer that draws the camera's picture
// into the owner control.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DirectShowLib
{
    public class FilterGraph : IFilterGraph2, IMediaControl, IVideoWindow
    {
        internal const int E_NOTIMPL = unchecked((int)0x80004001);
        internal const int E_FAIL = unchecked((int)0x80004005);
        internal const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        private const int FrameMilliseconds = 33;

        private readonly List<IBaseFilter> _filters = new List<IBaseFilter>();
        private Thread _streaming;
        private volatile bool _running;

        private Control _owner;
        private IntPtr _messageDrain;
        private WindowStyle _windowStyle;
        private bool _visible;
        private Rectangle _position;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            Filter filter = pFilter as Filter;
            if (filter != null)
            {
                filter.Name = pName;
                filter.Graph = this;
            }
            _filters.Add(pFilter);
            return 0;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            return _filters.Remove(pFilter) ? 0 : E_FAIL;
        }

        /// <summary>
        /// The moniker is the path of the camera's picture.
        /// </summary>
        public int AddSourceFilterForMoniker(string pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = null;
            if (!File.Exists(pMoniker))
            {
                return E_FAIL;
            }
            ppFilter = new CaptureFilter(pMoniker);
            return AddFilter(ppFilter, lpcwstrFilterName);
        }

        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            // Always fails with E_NOTIMPL here, whereas DirectShow's Connect joins the two pins
            // and adds filters between them where needed.
            return E_NOTIMPL;
        }

        private SampleGrabber ConnectedGrabber
        {
            get { return _filters.OfType<SampleGrabber>().FirstOrDefault(g => g.Source != null); }
        }

        public int Run()
        {
            if (!_running)
            {
                _running = true;
                _streaming = new Thread(Stream) { IsBackground = true };
                _streaming.Start();
                RepaintOwner();
            }
            return 0;
        }

        public int Stop()
        {
            if (_running)
            {
                _running = false;
                _streaming.Join();
                RepaintOwner();
            }
            return 0;
        }

        public int StopWhenReady()
        {
            // Stops at once here; DirectShow's StopWhenReady first pauses the graph so that
            // filters can cue data, then stops it.
            return Stop();
        }

        /// <summary>
        /// Hands the connected grabber a frame about every 33 ms until the graph stops.
        /// </summary>
        private void Stream()
        {
            SampleGrabber grabber = ConnectedGrabber;
            if (grabber == null)
            {
                return;
            }
            byte[] frame = grabber.Source.Frame;
            IntPtr buffer = Marshal.AllocCoTaskMem(frame.Length);
            Stopwatch clock = Stopwatch.StartNew();
            try
            {
                while (_running)
                {
                    Marshal.Copy(frame, 0, buffer, frame.Length);
                    grabber.Deliver(clock.Elapsed.TotalSeconds, buffer, frame.Length);
                    Thread.Sleep(FrameMilliseconds);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        public int put_Owner(IntPtr Owner)
        {
            _owner = Control.FromHandle(Owner);
            _owner.Paint += PaintVideo;
            return 0;
        }

        public int put_MessageDrain(IntPtr Drain)
        {
            // The drain handle is only kept, whereas DirectShow forwards the video window's mouse
            // and keyboard messages to it.
            _messageDrain = Drain;
            return 0;
        }

        public int put_WindowStyle(WindowStyle WindowStyle)
        {
            // The style is kept but never applied, unlike DirectShow, which sets it on the video
            // window.
            _windowStyle = WindowStyle;
            return 0;
        }

        public int put_Visible(OABool Visible)
        {
            _visible = Visible == OABool.True;
            RepaintOwner();
            return 0;
        }

        public int SetWindowPosition(int Left, int Top, int Width, int Height)
        {
            _position = new Rectangle(Left, Top, Width, Height);
            RepaintOwner();
            return 0;
        }

        private void RepaintOwner()
        {
            if (_owner != null && _owner.IsHandleCreated)
            {
                _owner.BeginInvoke((MethodInvoker)_owner.Invalidate);
            }
        }

        private void PaintVideo(object sender, PaintEventArgs e)
        {
            SampleGrabber grabber = ConnectedGrabber;
            if (_running && _visible && grabber != null)
            {
                e.Graphics.DrawImage(grabber.Source.Picture, _position);
            }
        }
    }

    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        private IFilterGraph2 _graph;

        public int SetFiltergraph(IFilterGraph2 pfg)
        {
            _graph = pfg;
            return 0;
        }

        /// <summary>
        /// Connects a camera's capture stream to a sample grabber.
        /// </summary>
        public int RenderStream(Guid PinCategory, Guid MediaType, IBaseFilter pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            CaptureFilter camera = pSource as CaptureFilter;
            SampleGrabber grabber = pfRenderer as SampleGrabber;
            // pfCompressor is ignored and no filter is added to the graph, whereas DirectShow's
            // RenderStream inserts and connects the filters needed between source and renderer.
            if (_graph == null || camera == null || grabber == null || PinCategory != DirectShowLib.PinCategory.Capture || MediaType != DirectShowLib.MediaType.Video)
            {
                return FilterGraph.E_FAIL;
            }
            grabber.Source = camera;
            return 0;
        }
    }
}
