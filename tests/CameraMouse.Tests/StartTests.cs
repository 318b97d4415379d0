/*
 * Runs Program.Main twice with a temporary profile and picture-backed cameras, expecting the
 * single form shown to carry the product name, the first start to save the only camera's path as
 * the moniker, and a later start to keep that moniker.
 */
using CameraMouse.UserInterface;
using Xunit;

namespace CameraMouse.Tests
{
    public class StartTests
    {
        private static string SavedMoniker()
        {
            CameraMouseConfig config = new CameraMouseConfig();
            Assert.True(config.LoadConfig());
            return config.Moniker;
        }

        [Fact]
        public void MainSavesTheFirstCameraAndKeepsItAtTheNextStart()
        {
            using (TemporaryFolder profile = new TemporaryFolder("USERPROFILE"))
            using (TemporaryFolder pictures = new TemporaryFolder("CAMERA_PICTURES"))
            using (DialogCloser closer = new DialogCloser())
            {
                string first = VideoCaptureTests.AddCamera(pictures.FullPath, "b");

                Program.Main();

                Assert.Equal(StringResource.ProductName, Assert.Single(closer.Shown));
                Assert.Equal(first, SavedMoniker());

                VideoCaptureTests.AddCamera(pictures.FullPath, "a");
                Program.Main();

                Assert.Equal(first, SavedMoniker());
            }
        }
    }
}
