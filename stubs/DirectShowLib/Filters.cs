// Stand-in for DirectShow's filters: a camera's capture filter, which films its picture, and the
// sample grabber, which hands each frame of the camera to a callback.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DirectShowLib
{
    /// <summary>
    /// What every filter of the stand-in graph knows: its name and the graph that holds it.
    /// </summary>
    public abstract class Filter : IBaseFilter
    {
        internal string Name { get; set; }

        internal IFilterGraph2 Graph { get; set; }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = Name, pGraph = Graph };
            return 0;
        }
    }

    /// <summary>
    /// The capture filter of a stand-in camera. Its view is the picture that it was made from;
    /// it has no property pages, only a configuration dialog.
    /// </summary>
    internal class CaptureFilter : Filter, IAMVfwCompressDialogs
    {
        private readonly string _cameraName;

        public CaptureFilter(string picturePath)
        {
            _cameraName = System.IO.Path.GetFileNameWithoutExtension(picturePath);
            using (Image image = Image.FromFile(picturePath))
            {
                Picture = new Bitmap(image);
            }
            int w = Picture.Width;
            int h = Picture.Height;
            // A camera's RGB24 sample: rows bottom-up, 3 bytes a pixel in the order B, G, R.
            Frame = new byte[w * h * 3];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color c = Picture.GetPixel(x, y);
                    int i = ((h - 1 - y) * w + x) * 3;
                    Frame[i] = c.B;
                    Frame[i + 1] = c.G;
                    Frame[i + 2] = c.R;
                }
            }
        }

        public Bitmap Picture { get; private set; }

        public byte[] Frame { get; private set; }

        public int ShowDialog(VfwCompressDialogs iDialog, IntPtr hwnd)
        {
            if (iDialog != VfwCompressDialogs.Config)
            {
                return FilterGraph.E_NOTIMPL;
            }
            using (Form dialog = new Form())
            {
                dialog.Text = _cameraName;
                dialog.Controls.Add(new Label { Text = "Camera " + _cameraName + ", " + Picture.Width + " x " + Picture.Height, AutoSize = true });
                dialog.ShowDialog(Control.FromHandle(hwnd));
            }
            return 0;
        }
    }

    public class SampleGrabber : Filter, ISampleGrabber
    {
        private ISampleGrabberCB _callback;
        private int _whichMethod;

        /// <summary>
        /// The camera that RenderStream connected to this grabber, or null.
        /// </summary>
        internal CaptureFilter Source { get; set; }

        /// <summary>
        /// The stand-in camera gives RGB24 video only, which is what USBCam asks for.
        /// </summary>
        public int SetMediaType(AMMediaType pmt)
        {
            return 0;
        }

        public int GetConnectedMediaType(AMMediaType pmt)
        {
            if (Source == null)
            {
                return FilterGraph.VFW_E_NOT_CONNECTED;
            }
            VideoInfoHeader header = new VideoInfoHeader();
            header.BmiHeader.Width = Source.Picture.Width;
            header.BmiHeader.Height = Source.Picture.Height;
            header.BmiHeader.BitCount = 24;
            pmt.majorType = MediaType.Video;
            pmt.subType = MediaSubType.RGB24;
            pmt.formatType = FormatType.VideoInfo;
            pmt.formatPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VideoInfoHeader)));
            Marshal.StructureToPtr(header, pmt.formatPtr, false);
            return 0;
        }

        /// <summary>
        /// WhichMethodToCallback 1 asks for BufferCB, which is the one the stand-in calls.
        /// </summary>
        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            _callback = pCallback;
            _whichMethod = WhichMethodToCallback;
            return 0;
        }

        internal void Deliver(double sampleTime, IntPtr buffer, int length)
        {
            if (_callback != null && _whichMethod == 1)
            {
                _callback.BufferCB(sampleTime, buffer, length);
            }
        }
    }
}
