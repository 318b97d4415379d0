using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using CameraMouse.VideoCapture;
using Xunit;

namespace CameraMouse.Tests
{
    /// <summary>
    /// USBCam on the stand-in cameras: pictures that each test makes in a folder of its own.
    /// </summary>
    public class VideoCaptureTests : IDisposable
    {
        private readonly TemporaryFolder _pictures = new TemporaryFolder("CAMERA_PICTURES");

        public void Dispose()
        {
            _pictures.Dispose();
        }

        /// <summary>
        /// A picture whose pixels all differ.
        /// </summary>
        private static Color PixelAt(int x, int y)
        {
            // Red depends only on x and green only on y, so no two pixels are equal; for example,
            // pixel (2, 3) is R 20, G 60, B 20, and with x up to 5 and y up to 3 no channel passes
            // 60.
            return Color.FromArgb(10 * x, 20 * y, x + 6 * y);
        }

        private string AddCamera(string name)
        {
            return AddCamera(_pictures.FullPath, name);
        }

        /// <summary>
        /// A stand-in camera: a 6 by 4 picture in the folder.
        /// </summary>
        internal static string AddCamera(string folder, string name)
        {
            string path = Path.Combine(folder, name + ".png");
            using (Bitmap picture = new Bitmap(6, 4))
            {
                for (int y = 0; y < picture.Height; y++)
                {
                    for (int x = 0; x < picture.Width; x++)
                    {
                        picture.SetPixel(x, y, PixelAt(x, y));
                    }
                }
                picture.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void FindCameraNamesListsEachPictureButLeadScreenCapture()
        {
            string path = AddCamera("front");
            AddCamera("LEAD Screen Capture");

            USBCam.CameraDef camera = Assert.Single(USBCam.FindCameraNames());

            Assert.Equal("front", camera.Name);
            Assert.Equal(path, camera.DevPath);
        }

        [Fact]
        public void InitializeGivesThePictureSizeAndStride()
        {
            using (USBCam camera = new USBCam(AddCamera("front")))
            using (USBCam missing = new USBCam(Path.Combine(_pictures.FullPath, "none.png")))
            {
                Assert.True(camera.Initialize());
                Assert.Equal(new Size(6, 4), camera.VideoSize);
                // 18 is 6 pixels times 3 bytes of RGB24.
                Assert.Equal(18, camera.Stride);

                Assert.False(missing.Initialize());
                // A failed Initialize is expected to leave VideoSize empty.
                Assert.Equal(Size.Empty, missing.VideoSize);
            }
        }

        [Fact]
        public void SnapshotIsUprightAndMirroredAndNoneOnceTheCameraIsGone()
        {
            string path = AddCamera("front");
            using (USBCam camera = new USBCam(path))
            {
                camera.Initialize();
                byte[] image = new byte[camera.Stride * 4];
                Marshal.Copy(camera.Snapshot(), image, 0, image.Length);

                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 6; c++)
                    {
                        Color expected = PixelAt(5 - c, r);
                        int i = r * camera.Stride + c * 3;
                        Assert.Equal(new[] { expected.B, expected.G, expected.R }, new[] { image[i], image[i + 1], image[i + 2] });
                    }
                }

                // Once the camera is stopped and its picture deleted, a new Initialize finds no
                // camera and Snapshot is expected to return IntPtr.Zero.
                camera.Stop();
                File.Delete(path);
                Assert.False(camera.Initialize());
                Assert.Equal(IntPtr.Zero, camera.Snapshot());
            }
        }

        [Fact]
        public void StartRunsOnceUntilStop()
        {
            using (USBCam camera = new USBCam(AddCamera("front")))
            {
                camera.Initialize();
                Assert.True(camera.Start());
                // A second Start on a running camera is expected to return false.
                Assert.False(camera.Start());
                Assert.True(camera.Stop());
            }
        }

        [Fact]
        public void DisplayPropertyPageShowsTheCamerasDialogOnceInitialized()
        {
            using (USBCam camera = new USBCam(AddCamera("front")))
            using (DialogCloser closer = new DialogCloser())
            {
                // Before Initialize, no form is expected to appear.
                camera.DisplayPropertyPage(IntPtr.Zero);
                Assert.Empty(closer.Shown);

                camera.Initialize();
                camera.DisplayPropertyPage(IntPtr.Zero);
                Assert.Equal("front", Assert.Single(closer.Shown));
            }
        }

        [Fact]
        public void DisposeAfterSnapshotReturns()
        {
            // The test only needs Dispose to return, with no Stop between the snapshot and
            // Dispose.
            USBCam camera = new USBCam(AddCamera("front"));
            camera.Initialize();
            camera.Snapshot();

            camera.Dispose();
        }
    }
}
