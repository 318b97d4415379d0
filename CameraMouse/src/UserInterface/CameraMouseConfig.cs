/*
 * Holds the user's tracking and mouse-control settings, guards each setting with a per-instance
 * mutex, and stores them as XML under the user profile. DefaultConfig fills in starting values.
 * LoadConfig reads the file named by ConfigFilePath into a temporary instance with XmlSerializer,
 * checks its product name and version stamp, then copies each setting into this instance.
 * SaveConfig sets the stamp, writes the public read/write properties, and clears the stamp again.
 * Gain setters snap every value to one of the fixed presets, so any gain written through them is a
 * preset value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Collections;

namespace CameraMouse.UserInterface
{
    /// <summary>
    /// This class holds and saves user configurations.  Because the .NET XML serialization requires a default constructor,
    /// constants have been provided to access discrete gain preset values.  If possible, these constants should be used
    /// so that if the gain presets change, older configurations will still reference appropriate presets.
    /// 
    /// Users may need to edit the saved files by hand if old discrete presets are changed, as older files will reference 
    /// the old values.
    /// </summary>
    public class CameraMouseConfig
    {
        /// <summary>
        /// The presets must stay in ascending order because FindClosestGainPreset tests them one
        /// after another with &lt;=. Saved files store the snapped float value, not the name of a
        /// preset.
        /// </summary>
        public const float GainVeryLow = 2;
        public const float GainLow = 4;
        public const float GainMed = 6;
        public const float GainMedHigh = 8;
        public const float GainHigh = 12;
        public const float GainVeryHigh = 18;
        public const float GainExtreme = 36;

        /// <summary>
        /// XmlSerializer writes enum values by member name, so renaming a member stops files that
        /// use the old name from loading.
        /// </summary>
        public enum TrackingType : int { UserSelect, CenterPoint, EyeDetect };
        public enum AutoCenter : int { BeginControl, ClickOnFeature, None };
        public enum VideoDisplaySize : int
        {
            MaxWidth = 320, MaxHeight = 240, MinWidth = 160, MinHeight = 120
        }
        public enum VideoInputSourceSize : int
        {
            DefaultWidth = 320, DefaultHeight = 240
        }

        /// <summary>
        /// Every setting starts at its type default (zero, false, or null for Moniker) until
        /// DefaultConfig or LoadConfig assigns real values.
        /// </summary>
        public CameraMouseConfig()
        {
        }

        String _ProductName = String.Empty;
        String _Version = String.Empty;
        String _configFilePath = String.Empty;

        /// <summary>
        /// Because the property accessor is overridden, _ConfigFilePath will never be used.  Hide it from the serializer.
        /// </summary>
        [XmlIgnore]
        public String ConfigFilePath 
        {
            // Only String.Empty triggers the fallback to the per-user default, so a path set to
            // null is returned as null.
            get { return (_configFilePath == String.Empty) ? DefaultConfigFilePath : _configFilePath; }
            set { _configFilePath = value; }
        }

        [XmlIgnore]
        public String DefaultConfigFilePath 
        {
            get 
            {
                // The profile folder comes from the process environment; for a product name "Foo
                // Bar" the file name becomes default_usercfg_Foo_Bar_v1.0.xml.
                IDictionary userEnvironmentVariables = Environment.GetEnvironmentVariables();
                //Set the file as "<user profile>\Camera Mouse\default_usercfg_appname_v1.0.xml".  Replace spaces with underscores in the appname.
                return userEnvironmentVariables["USERPROFILE"] + "\\Camera Mouse\\default_usercfg_" + StringResource.ProductName.Replace(' ', '_') + "_v1.0.xml";
		        }
        }
        
        /// <summary>
        /// Returns true only when the file deserializes, carries this product's exact name and
        /// version, and its values have been copied in. On every false return this instance is left
        /// unchanged, so the values it already held stay in effect.
        /// </summary>
        public bool LoadConfig()
        {
            String file = ConfigFilePath;
            String className = this.GetType().ToString();
            CameraMouseConfig config = null;
            XmlSerializer xSer;

            try
            {
                xSer = new XmlSerializer(System.Type.GetType(className));
                // FileShare.None makes the open fail while another handle has the file open, and
                // that failure returns false.
                using (System.IO.Stream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    config = (CameraMouseConfig)xSer.Deserialize(stream);
                }

                // SaveConfig writes this stamp into every file, and a file whose name or version
                // differs is rejected with a message.
                if (config.ProductName != StringResource.ProductName || config.Version != StringResource.ProductVersion)
                {
                    MessageBox.Show("The selected configuration file was not created by " + StringResource.ProductName + " v1.0.  It can not be used.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // XmlSerializer reports malformed or mismatched XML as InvalidOperationException
                // with the cause in InnerException. Only that case is shown to the user; other
                // failures, such as a missing file or a refused open, return false without a
                // message.
                if (ex is InvalidOperationException)
                {
                    string message = "The following error occurred when reading the saved settings:" + Environment.NewLine + "\"" + ex.InnerException.Message + "\"" + Environment.NewLine + Environment.NewLine + "Default settings will be used.  You will need to re-save your settings.";
                    MessageBox.Show(message, "Error Reading Saved Settings");
                }

                return false;
            }

            if (config == null)
                return false;


            // Create a local copy of the deserialized config settings
            StartOnMouseInactivity = config.StartOnMouseInactivity;
            // Values are copied one at a time through the locked properties, so each assignment
            // takes the lock separately. ConfigFilePath, ProductName and Version are not copied,
            // so this instance keeps its own path and empty stamp.
            StartOnMouseInactivityDelay = config.StartOnMouseInactivityDelay;
            ControlChangeSound = config.ControlChangeSound;
            Damping = config.Damping;
            HorizG = config.HorizG;
            MouseClickDwell = config.MouseClickDwell;
            MouseClickRadius = config.MouseClickRadius;
            MouseClicks = config.MouseClicks;
            MouseClickSound = config.MouseClickSound;
            MoveStop = config.MoveStop;
            CtrlStart = config.CtrlStart;
            CtrlStop = config.CtrlStop;
            PixelChannels = config.PixelChannels;
            PixelDepth = config.PixelDepth;
            RevHoriz = config.RevHoriz;
            // Any edge limit above 0.4 in the file is reset to 0: a stored 0.5 loads as 0, while
            // 0.3 loads unchanged.
            ELim = (config.ELim > 0.4f) ? 0f : config.ELim;
            NLim = (config.NLim > 0.4f) ? 0f : config.NLim;
            SLim = (config.SLim > 0.4f) ? 0f : config.SLim;
            WLim = (config.WLim > 0.4f) ? 0f : config.WLim;
            // MouseClickRefract is never taken from the file; loading always sets it to 2.
            MouseClickRefract = 2f;
            ScrollStart = config.ScrollStart;
            ScrollStop = config.ScrollStop;
            VertG = config.VertG;
            Moniker = config.Moniker;
            AutoCenterScheme = config.AutoCenterScheme;
            TrackingInitialization = config.TrackingInitialization;
            RecenterTrackingPointOnF5 = config.RecenterTrackingPointOnF5;
            EnableDoubleClicking = config.EnableDoubleClicking;
            Display_54321_ButtonOnVideoDisplay = config.Display_54321_ButtonOnVideoDisplay;
            Run_54321_OnLossOfTrackPoint = config.Run_54321_OnLossOfTrackPoint;

            return true;
        }

        /// <summary>
        /// Builds a new instance with its own mutex and copies each setting through the properties.
        /// It applies the same edge-limit reset and fixed MouseClickRefract as LoadConfig.
        /// ConfigFilePath, ProductName and Version are not copied, so the clone falls back to the
        /// default path.
        /// </summary>
        public CameraMouseConfig Clone()
        {
            CameraMouseConfig clone = new CameraMouseConfig();

            clone.StartOnMouseInactivity = StartOnMouseInactivity;
            clone.StartOnMouseInactivityDelay = StartOnMouseInactivityDelay;
            clone.ControlChangeSound = ControlChangeSound;
            clone.Damping = Damping;
            clone.HorizG = HorizG;
            clone.MouseClickDwell = MouseClickDwell;
            clone.MouseClickRadius = MouseClickRadius;
            clone.MouseClicks = MouseClicks;
            clone.MouseClickSound = MouseClickSound;
            clone.MoveStop = MoveStop;
            clone.CtrlStart = CtrlStart;
            clone.CtrlStop = CtrlStop;
            clone.PixelChannels = PixelChannels;
            clone.PixelDepth = PixelDepth;
            clone.RevHoriz = RevHoriz;
            // For example, an ELim of 0.45 appears as 0 in the clone, while 0.2 is copied as is.
            clone.ELim = (ELim > 0.4f) ? 0f : ELim;
            clone.NLim = (NLim > 0.4f) ? 0f : NLim;
            clone.SLim = (SLim > 0.4f) ? 0f : SLim;
            clone.WLim = (WLim > 0.4f) ? 0f : WLim;
            clone.MouseClickRefract = 2f;
            clone.ScrollStart = ScrollStart;
            clone.ScrollStop = ScrollStop;
            clone.VertG = VertG;
            clone.Moniker = Moniker;
            clone.AutoCenterScheme = AutoCenterScheme;
            clone.TrackingInitialization = TrackingInitialization;
            clone.RecenterTrackingPointOnF5 = RecenterTrackingPointOnF5;
            clone.EnableDoubleClicking = EnableDoubleClicking;
            clone.Display_54321_ButtonOnVideoDisplay = Display_54321_ButtonOnVideoDisplay;
            clone.Run_54321_OnLossOfTrackPoint = Run_54321_OnLossOfTrackPoint;

            return clone;
        }

        /// <summary>
        /// Writes every public read/write property not marked XmlIgnore to ConfigFilePath. Failures
        /// are shown in a message box and not rethrown, so the caller cannot tell whether the save
        /// succeeded.
        /// </summary>
        public void SaveConfig()
        {
            String file = ConfigFilePath;

            try
            {
                //Make sure the directory exists first
                String directory = Path.GetDirectoryName(file);
                // On the first save to the default path this creates the Camera Mouse folder under
                // the user profile.
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);


                // The stamp exists only while the file is written, so LoadConfig can check it
                // later. The finally block clears it again even when serialization throws.
                ProductName = StringResource.ProductName;
                Version = StringResource.ProductVersion;
                XmlSerializer xSer = new XmlSerializer(this.GetType());
                // FileMode.Create replaces any existing file from its start.
                System.IO.Stream stream = new System.IO.FileStream(file, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                xSer.Serialize(stream, this);
                stream.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to save configuration file to " + Environment.NewLine + "\"" + file + "\"" + Environment.NewLine + Environment.NewLine + "Exception: " + ex.Message);
            }
            finally
            {
                //Config file no longer needs this set since the serialization is complete
                ProductName = String.Empty;
                Version = String.Empty;
            }
        }


        /*       Internal Variables      */
        int _PixelDepth;
        int _PixelChannels;


        float _Damping;		// a damping factor is applied to the movement
        float _HorizG;      // gain in the horizontal direction
        float _VertG;       // gain in the vertical direction



        bool _RevHoriz;     // reverse horizontal movements

        /*
         * Mouse properties
         */

        bool _MouseClicks;          // use mouse clicks
        float _MouseClickRadius;    // size of radius around orbit
        bool _MouseClickSound;      // clicks play audio
        float _MouseClickDwell;     // how long mouse must stay still
        float _MouseClickRefract;   // pause before another event, in seconds



        /*
         * Movement Limiters
         */

        float _WLim;  // percent (0.0 - 0.25) of video width to be ignored as movement
        float _ELim;  // percent (0.0 - 0.25) of video width to be ignored as movement
        float _NLim;  // percent (0.0 - 0.25) of video height to be ignored as movement
        float _SLim;  // percent (0.0 - 0.25) of video height to be ignored as movement

        bool _StartOnMouseInactivity;   // cursor starts moving after some delay
        int _StartOnMouseInactivityDelay;   // in seconds

        bool _MoveStop;     // orbit movement toggles cursor
        bool _CtrlStart;    // control key starts mouse movement
        bool _CtrlStop;     // control key stops mouse movement
        bool _ScrollStart;  // scroll wheel starts mouse movement
        bool _ScrollStop;   // scroll wheel stops mouse movement

        bool _ControlChangeSound;   //Play sound when controls change between On and Off

        /// <summary>
        /// Each instance owns its own mutex, and Wait and Release bracket every property access so
        /// that threads do not interleave on a field. A Mutex belongs to the thread that acquired
        /// it and may be re-entered by that thread. ReleaseMutex throws if the calling thread does
        /// not hold it, so every Wait must be paired with a Release on the same thread.
        /// </summary>
        private System.Threading.Mutex _mutex = new System.Threading.Mutex();
        private void Wait() { _mutex.WaitOne(); }
        private void Release() { _mutex.ReleaseMutex(); }

        // Reset all fields to default values
        public void DefaultConfig()
        {
            // The path and stamp are left as they are. Values go through the property setters, so
            // each assignment takes the lock and the gains are snapped (GainMed stays 6).
            PixelDepth = 8;
            PixelChannels = 1;

            Damping = 1f;

            HorizG = GainMed;
            VertG = GainMed;
            
            RevHoriz = false;

            MouseClicks = false;
            MouseClickSound = false;
            MouseClickRadius = .05f;
            MouseClickDwell = 1.0f;
            // A value of 2 matches what LoadConfig and Clone always set, so this setting stays 2
            // through those paths.
            MouseClickRefract = 2f;

            WLim = 0f;
            ELim = 0f;
            NLim = 0f;
            SLim = 0f;

            StartOnMouseInactivity = true;
            StartOnMouseInactivityDelay = 4;

            MoveStop = true;
            CtrlStart = true;
            CtrlStop = true;
            ScrollStart = true;
            ScrollStop = true;

            ControlChangeSound = false;

            // Moniker becomes an empty string here instead of the null left by the constructor.
            Moniker = "";

            AutoCenterScheme = AutoCenter.BeginControl;
            TrackingInitialization = TrackingType.UserSelect;
            RecenterTrackingPointOnF5 = false;

            EnableDoubleClicking = false;
            Display_54321_ButtonOnVideoDisplay = false;

            Run_54321_OnLossOfTrackPoint = false;
        }

        public int PixelDepth
        {
            // The value is copied to a local before Release, so the value returned is the one read
            // while the lock was held.
            get { Wait(); int ret = _PixelDepth; Release(); return ret; }
            set { Wait(); _PixelDepth = value; Release(); }
        }

        public int PixelChannels
        {
            get { Wait(); int ret = _PixelChannels; Release(); return ret; }
            set { Wait(); _PixelChannels = value; Release(); }
        }

        public float Damping
        {
            get { Wait(); float ret = _Damping; Release(); return ret; }
            set { Wait(); _Damping = value; Release(); }
        }

        public float HorizG
        {
            get { Wait(); float ret = _HorizG; Release(); return ret; }
            // The stored gain is the snapped preset, not the value given: setting 5 stores 6, and
            // reading it back returns 6.
            set { Wait(); _HorizG = FindClosestGainPreset(value); Release(); }                      
        }

        public float VertG
        {
            get { Wait(); float ret = _VertG; Release(); return ret; }
            set { Wait(); _VertG = FindClosestGainPreset(value); Release(); }
        }

        /// <summary>
        /// Rounds up to the smallest preset at or above val rather than to the nearest one. For
        /// example, 2.1 becomes 4, 13 becomes 18, anything above 18 becomes 36, and zero or
        /// negative input becomes 2. NaN fails every comparison and becomes 36.
        /// </summary>
        float FindClosestGainPreset(float val)
        {
            if (val <= GainVeryLow) return GainVeryLow;
            else if (val <= GainLow) return GainLow;
            else if (val <= GainMed) return GainMed;
            else if (val <= GainMedHigh) return GainMedHigh;
            else if (val <= GainHigh) return GainHigh;
            else if (val <= GainVeryHigh) return GainVeryHigh;
            else return GainExtreme;
        }

        public bool RevHoriz
        {
            get { Wait(); bool ret = _RevHoriz; Release(); return ret; }
            set { Wait(); _RevHoriz = value; Release(); }
        }

        public bool MouseClicks
        {
            get { Wait(); bool ret = _MouseClicks; Release(); return ret; }
            set { Wait(); _MouseClicks = value; Release(); }
        }

        public float MouseClickRadius
        {
            get { Wait(); float ret = _MouseClickRadius; Release(); return ret; }
            set { Wait(); _MouseClickRadius = value; Release(); }
        }

        public bool MouseClickSound
        {
            get { Wait(); bool ret = _MouseClickSound; Release(); return ret; }
            set { Wait(); _MouseClickSound = value; Release(); }
        }

        public float MouseClickDwell
        {
            get { Wait(); float ret = _MouseClickDwell; Release(); return ret; }
            set { Wait(); _MouseClickDwell = value; Release(); }
        }

        public float MouseClickRefract
        {
            get { Wait(); float ret = _MouseClickRefract; Release(); return ret; }
            set { Wait(); _MouseClickRefract = value; Release(); }
        }
  
        public float WLim {
            get { Wait(); Release(); return _WLim; }
            set { Wait(); _WLim = value; Release(); }
        }

        public float ELim {
            get { Wait(); Release(); return _ELim; }
            set { Wait(); _ELim = value; Release(); }
        }

        public float NLim {
            get { Wait(); Release(); return _NLim; }
            set { Wait(); _NLim = value; Release(); }
        }

        public float SLim {
            get { Wait(); float ret = _SLim; Release(); return ret; }
            set { Wait(); _SLim = value; Release(); }
        }

        public bool StartOnMouseInactivity
        {
            get { Wait(); bool ret = _StartOnMouseInactivity; Release(); return ret; }
            set { Wait(); _StartOnMouseInactivity = value; Release(); }
        }

        public int StartOnMouseInactivityDelay
        {
            get { Wait(); int ret = _StartOnMouseInactivityDelay; Release(); return ret; }
            set { Wait(); _StartOnMouseInactivityDelay = value; Release(); }
        }

        public bool MoveStop
        {
            get { Wait(); bool ret = _MoveStop; Release(); return ret; }
            set { Wait(); _MoveStop = value; Release(); }
        }

        public bool CtrlStart
        {
            get { Wait(); bool ret = _CtrlStart; Release(); return ret; }
            set { Wait(); _CtrlStart = value; Release(); }
        }

        public bool CtrlStop
        {
            get { Wait(); bool ret = _CtrlStop; Release(); return ret; }
            set { Wait(); _CtrlStop = value; Release(); }
        }

        public bool ScrollStart
        {
            get { Wait(); bool ret = _ScrollStart; Release(); return ret; }
            set { Wait(); _ScrollStart = value; Release(); }
        }

        public bool ScrollStop
        {
            get { Wait(); bool ret = _ScrollStop; Release(); return ret; }
            set { Wait(); _ScrollStop = value; Release(); }
        }

        public bool ControlChangeSound
        {
            get { Wait(); bool ret = _ControlChangeSound; Release(); return ret; }
            set { Wait(); _ControlChangeSound = value; Release(); }
        }

        public String Moniker
        {
            get { Wait(); String ret = _Moniker; Release(); return ret; }
            set { Wait(); _Moniker = value; Release(); }
        }

        public AutoCenter AutoCenterScheme
        {
            get { Wait(); AutoCenter ret = _AutoCenterScheme; Release(); return ret; }
            set { Wait(); _AutoCenterScheme = value; Release(); }
        }

        /// <summary>
        /// The property name differs from its field _TrackingType, and the XML element uses the
        /// property name TrackingInitialization.
        /// </summary>
        public TrackingType TrackingInitialization
        {
            get { Wait(); TrackingType ret = _TrackingType; Release(); return ret; }
            set { Wait(); _TrackingType = value; Release(); }
        }

        public bool RecenterTrackingPointOnF5
        {
            get { Wait(); bool ret = _RecenterTrackingPointOnF5; Release(); return ret; }
            set { Wait(); _RecenterTrackingPointOnF5 = value; Release(); }
        }

        public bool EnableDoubleClicking
        {
            get { Wait(); bool ret = _EnableDoubleClicking; Release(); return ret; }
            set { Wait(); _EnableDoubleClicking = value; Release(); }
        }

        public bool Display_54321_ButtonOnVideoDisplay
        {
            get { Wait(); bool ret = _Display_54321_ButtonOnVideoDisplay; Release(); return ret; }
            set { Wait(); _Display_54321_ButtonOnVideoDisplay = value; Release(); }
        }

        public bool Run_54321_OnLossOfTrackPoint
        {
            get { Wait(); bool ret = _Run_54321_OnLossOfTrackPoint; Release(); return ret; }
            set { Wait(); _Run_54321_OnLossOfTrackPoint = value; Release(); }
        }

        /// <summary>
        /// Within this class these backing fields are read and written only through their locked
        /// properties above.
        /// </summary>
        AutoCenter _AutoCenterScheme;
        TrackingType _TrackingType;
        bool _RecenterTrackingPointOnF5;
        bool _EnableDoubleClicking;
        bool _Display_54321_ButtonOnVideoDisplay;
        bool _Run_54321_OnLossOfTrackPoint;

        /// <summary>
        /// ProductName and Version are public so that the serializer writes and reads them. In
        /// memory they are non-empty only while SaveConfig runs, or on an instance produced by
        /// deserialization.
        /// </summary>
        public String ProductName
        {
            get { Wait(); String ret = _ProductName; Release(); return ret; }
            set { Wait(); _ProductName = value; Release(); }
        }

        public String Version
        {
            get { Wait(); String ret = _Version; Release(); return ret; }
            set { Wait(); _Version = value; Release(); }
        }

        String _Moniker;
        
    }
}
