/*
 * Checks CameraMouseConfig against a settings file in a temporary profile folder: restoring
 * defaults, a save and load round trip, how load and clone treat some out-of-range values, refusal
 * of a file of another version or one that is not XML, a missing file, and gain snapping. Each
 * test gets a fresh folder that USERPROFILE names while it runs, and NewConfig points the instance
 * at settings.xml inside it. The assembly attribute runs tests one at a time, since they change
 * process-wide environment variables and hook the shared Application.Idle event.
 */
using System;
using System.IO;
using CameraMouse.UserInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraMouse.Tests
{
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own profile
        /// folder, which Dispose deletes.
        /// </summary>
        private readonly TemporaryFolder _profile = new TemporaryFolder("USERPROFILE");

        public void Dispose()
        {
            _profile.Dispose();
        }

        private CameraMouseConfig NewConfig()
        {
            CameraMouseConfig config = new CameraMouseConfig();
            // Sets the path so that save and load both use settings.xml in this test's own folder.
            config.ConfigFilePath = Path.Combine(_profile.FullPath, "settings.xml");
            return config;
        }

        [Fact]
        public void DefaultConfigPutsBackTheDefaults()
        {
            CameraMouseConfig config = NewConfig();
            // Values unlike the defaults, so each assertion below shows that DefaultConfig put one
            // field back.
            config.HorizG = CameraMouseConfig.GainExtreme;
            config.MouseClickDwell = 3f;
            config.Moniker = "camera";
            config.AutoCenterScheme = CameraMouseConfig.AutoCenter.None;
            config.MoveStop = false;

            config.DefaultConfig();

            Assert.Equal(CameraMouseConfig.GainMed, config.HorizG);
            Assert.Equal(1.0f, config.MouseClickDwell);
            Assert.Equal(String.Empty, config.Moniker);
            Assert.Equal(CameraMouseConfig.AutoCenter.BeginControl, config.AutoCenterScheme);
            Assert.True(config.MoveStop);
        }

        [Fact]
        public void SavedSettingsLoadIntoANewInstance()
        {
            CameraMouseConfig saved = NewConfig();
            // Starts from the defaults, so the fields not set below hold known values when saved.
            saved.DefaultConfig();
            saved.HorizG = CameraMouseConfig.GainHigh;
            saved.VertG = CameraMouseConfig.GainLow;
            saved.WLim = 0.1f;
            saved.SLim = 0.25f;
            saved.Moniker = "camera-path";
            saved.TrackingInitialization = CameraMouseConfig.TrackingType.EyeDetect;
            saved.AutoCenterScheme = CameraMouseConfig.AutoCenter.ClickOnFeature;
            saved.StartOnMouseInactivityDelay = 9;

            saved.SaveConfig();

            // The instance that saved is expected to keep ProductName and Version empty after
            // SaveConfig.
            Assert.Equal(String.Empty, saved.ProductName);
            Assert.Equal(String.Empty, saved.Version);
            CameraMouseConfig loaded = NewConfig();
            Assert.True(loaded.LoadConfig());
            Assert.Equal(CameraMouseConfig.GainHigh, loaded.HorizG);
            Assert.Equal(CameraMouseConfig.GainLow, loaded.VertG);
            Assert.Equal(0.1f, loaded.WLim);
            Assert.Equal(0.25f, loaded.SLim);
            Assert.Equal("camera-path", loaded.Moniker);
            Assert.Equal(CameraMouseConfig.TrackingType.EyeDetect, loaded.TrackingInitialization);
            Assert.Equal(CameraMouseConfig.AutoCenter.ClickOnFeature, loaded.AutoCenterScheme);
            Assert.Equal(9, loaded.StartOnMouseInactivityDelay);
        }

        [Fact]
        public void LoadAndCloneDropLimitsAboveFortyPercentAndResetRefract()
        {
            CameraMouseConfig saved = NewConfig();
            saved.DefaultConfig();
            // ELim 0.5 is expected to come back as 0 from both load and clone, while NLim 0.3
            // survives, and a refract of 7 comes back as 2.
            saved.ELim = 0.5f;
            saved.NLim = 0.3f;
            saved.MouseClickRefract = 7f;
            saved.SaveConfig();

            CameraMouseConfig loaded = NewConfig();
            Assert.True(loaded.LoadConfig());
            // The clone is made from the saving instance, which still holds 0.5 and 7, so it must
            // apply the same rules as LoadConfig.
            CameraMouseConfig clone = saved.Clone();

            foreach (CameraMouseConfig config in new[] { loaded, clone })
            {
                Assert.Equal(0f, config.ELim);
                Assert.Equal(0.3f, config.NLim);
                Assert.Equal(2f, config.MouseClickRefract);
            }
        }

        [Fact]
        public void LoadRefusesAFileOfAnotherVersion()
        {
            CameraMouseConfig saved = NewConfig();
            saved.DefaultConfig();
            saved.SaveConfig();
            string file = saved.ConfigFilePath;
            // Rewrites the saved Version element from the current ProductVersion to 2.0; the
            // trailing '<' makes the match cover the whole element text.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Version>" + StringResource.ProductVersion + "<", "<Version>2.0<"));
            CameraMouseConfig loaded = NewConfig();
            // A value that must survive the refused load, showing that LoadConfig changes nothing
            // on a version mismatch.
            loaded.Moniker = "kept";

            // LoadConfig is expected to show exactly one form, which the closer shuts once the
            // message loop goes idle.
            using (DialogCloser closer = new DialogCloser())
            {
                Assert.False(loaded.LoadConfig());
                Assert.Single(closer.Shown);
            }
            Assert.Equal("kept", loaded.Moniker);
        }

        [Fact]
        public void LoadRefusesAFileThatIsNotXmlAndLetsTheDefaultsBeSaved()
        {
            CameraMouseConfig config = NewConfig();
            // Text that is not XML at all, so reading fails before any version check.
            File.WriteAllText(config.ConfigFilePath, "not a settings file");

            using (DialogCloser closer = new DialogCloser())
            {
                Assert.False(config.LoadConfig());
                // After the refused load, the defaults are saved over the bad file and a second
                // load succeeds; only the first load shows the error form.
                config.DefaultConfig();
                config.SaveConfig();
                Assert.True(config.LoadConfig());
                Assert.Equal("Error Reading Saved Settings", Assert.Single(closer.Shown));
            }
        }

        [Fact]
        public void LoadOfAMissingFileIsFalse()
        {
            // The fresh folder holds no settings file, so LoadConfig is expected to return false.
            Assert.False(NewConfig().LoadConfig());
        }

        /// <summary>
        /// The setters do the snapping themselves: each input is read back from the same property
        /// it was written to, for example 5 gives GainMed and 13 gives GainVeryHigh.
        /// </summary>
        [Theory]
        [InlineData(0f, CameraMouseConfig.GainVeryLow)]
        [InlineData(5f, CameraMouseConfig.GainMed)]
        [InlineData(13f, CameraMouseConfig.GainVeryHigh)]
        [InlineData(100f, CameraMouseConfig.GainExtreme)]
        public void GainsSnapUpToTheNearestPreset(float gain, float preset)
        {
            CameraMouseConfig config = NewConfig();
            config.HorizG = gain;
            config.VertG = gain;
            Assert.Equal(preset, config.HorizG);
            Assert.Equal(preset, config.VertG);
        }
    }
}
