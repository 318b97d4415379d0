// Stand-in for DirectShowLib's device list and helpers, and for the cameras that DirectShow
// finds: each picture file (bmp, png, jpg) in the folder that CAMERA_PICTURES names is a camera.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public class DsDevice
    {
        private static readonly string[] PictureExtensions = { ".bmp", ".png", ".jpg" };

        private DsDevice(string path)
        {
            Name = Path.GetFileNameWithoutExtension(path);
            DevicePath = path;
            Mon = path;
        }

        public string Name { get; private set; }

        public string DevicePath { get; private set; }

        /// <summary>
        /// What IFilterGraph2.AddSourceFilterForMoniker needs to make this camera's capture filter.
        /// </summary>
        public string Mon { get; private set; }

        /// <summary>
        /// One video input device for each picture in the folder that CAMERA_PICTURES names, read
        /// at each call; none when it is unset.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid FilterCategory)
        {
            string folder = Environment.GetEnvironmentVariable("CAMERA_PICTURES");
            if (FilterCategory != DirectShowLib.FilterCategory.VideoInputDevice || String.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new DsDevice[0];
            }
            return Directory.GetFiles(Path.GetFullPath(folder))
                .Where(f => PictureExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new DsDevice(f))
                .ToArray();
        }
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
            }
        }
    }
}
