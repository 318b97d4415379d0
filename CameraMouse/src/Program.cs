/*
 * Loads the saved settings or falls back to defaults, picks the first attached camera when none is
 * named, saves the settings, then shows that camera's live video in a window until the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CameraMouse.UserInterface;
using CameraMouse.VideoCapture;

namespace CameraMouse
{
    /// <summary>
    /// The program's start: loads the user's settings, opens the camera that they name and shows
    /// its video.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            CameraMouseConfig config = new CameraMouseConfig();
            if (!config.LoadConfig())
            {
                config.DefaultConfig();
            }
            if (String.IsNullOrEmpty(config.Moniker))
            {
                // If no camera is found, the moniker stays empty and is saved that way.
                List<USBCam.CameraDef> cameras = USBCam.FindCameraNames();
                if (cameras.Count > 0)
                {
                    config.Moniker = cameras[0].DevPath;
                }
            }
            config.SaveConfig();

            // Application.Run blocks until the form closes, so the camera is disposed only after
            // the window is gone.
            using (USBCam camera = new USBCam(config.Moniker))
            {
                if (!camera.Initialize())
                {
                    MessageBox.Show("The camera could not be opened.", StringResource.ProductName);
                    return;
                }
                Form form = new Form();
                form.Text = StringResource.ProductName;
                // The client area is sized to the video before the video window is attached.
                form.ClientSize = camera.VideoSize;
                camera.ConfigVideoWindow(form);
                camera.Start();
                Application.Run(form);
            }
        }
    }
}
