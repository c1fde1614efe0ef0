/*
 * Reads and writes a DVR's camera, PTZ, display, alert, frame rate, resolution, recording schedule
 * and network port settings, all kept in INI-style files on the Windows machine. Most public
 * methods take a zero-based camera number, reopen the AngelCam.dat file under the system root,
 * look up the one-based "CameraN" section, and on changes save the whole file straight away. No
 * state is held between calls apart from the paths built in the constructor, so each call sees
 * what is on disk at that moment. PTZ type files are read and updated through a temporary copy in
 * which "//" comment lines become ";" lines and are later turned back. Port numbers come from
 * AngelCam.dat, a web server INI file, or the registry.
 */
using System;
using System.IO.Ports;
using System.IO;

using Nini.Config;
using VideoClipBuilder.Common;

using Microsoft.Win32;

using System.Windows.Forms;

using Microsoft.VisualBasic;

namespace VideoClipServer
{
    /// <summary>
    /// Each public method opens its own IniConfigSource and saves what it changes, so the methods
    /// can be called in any order and there is no setup beyond construction.
    /// </summary>
    public class DVRMainUtilities
    {
        // sections in the configuration ini file
        #region variables
        private const string INI_SECTION_CAMERA_HEAD = "Camera";
        private const string INI_SECTION_SYSTEM = "System";

        /// <summary>
        /// These three sections belong to the PTZ files rather than to AngelCam.dat: TYPES is in
        /// pangen.ini, and GENERAL and DATAEX are in each pantypeN.ini.
        /// </summary>
        private const string INI_SECTION_PTZ_TYPES = "TYPES";
        private const string INI_SECTION_PTZ_GENERAL = "GENERAL";
        private const string INI_SECTION_PTZ_DATAEX = "DATAEX";

        /// <summary>
        /// Per-camera section name prefix, numbered the same way as the camera sections, such as
        /// "EVENT_LOSS1" for camera 0.
        /// </summary>
        private const string INI_SECTION_EVENTLOSS_ACTION_HEAD = "EVENT_LOSS";

        /// <summary>
        /// Section in WebServer.ini that holds the HTTP port, used only by GetPortNumber.
        /// </summary>
        private const string INI_SECTION_WEBSERVER = "Web Server";

        // keys in the INI file
        private const string INI_KEY_CAMERA_NAME = "CAMERA_NAME";
        /// <summary>
        /// Value in the System section that GetMaximumSupportedCameras returns as the channel
        /// count.
        /// </summary>
        private const string INI_KEY_INIT_CHANNELS = "BD_CHANNEL";
        private const string INI_KEY_CAMERA_ENABLED = "USE";

        /// <summary>
        /// LEN gives the number of types in pangen.ini, and TYPE is suffixed with 1..LEN to name
        /// each entry.
        /// </summary>
        private const string INI_KEY_PTZ_LEN = "LEN";
        private const string INI_KEY_PTZ_TYPE = "TYPE";
        private const string INI_KEY_PTZ_NAME = "NAME";
        private const string INI_KEY_PTZ_BAUDRATE = "SPEED";
        private const string INI_KEY_PTZ_PARITY = "PARITY";
        private const string INI_KEY_PTZ_DATABIT = "DATABIT";
        private const string INI_KEY_PTZ_STOPBIT = "STOPBIT";

        /// <summary>
        /// Each of these DATAEX values is a "count,default" pair, such as "8,4", which is split on
        /// the comma when read and rebuilt when written.
        /// </summary>
        private const string INI_KEY_PTZ_PANTILTSPEED = "PTSPEED";
        private const string INI_KEY_PTZ_FOCUSZOOMSPEED = "FZSPEED";
        private const string INI_KEY_PTZ_AUTOPANSPEED = "APSPEED";

        /// <summary>
        /// The camera's PT_ keys store the PTZ number, port and type number zero-based, and the PTZ
        /// methods shift them by one in both directions.
        /// </summary>
        private const string INI_KEY_PTZ_ENABLED = "PTZ";
        private const string INI_KEY_CAMERA_PTZ_ID = "PT_NO";
        private const string INI_KEY_CAMERA_PTZ_COMM_PORT = "PT_PORT";
        private const string INI_KEY_CAMERA_PTZ_COMM_BAUD = "PT_SPEED";
        private const string INI_KEY_CAMERA_PTZ_COMM_PARITY = "PT_PARITY";
        private const string INI_KEY_CAMERA_PTZ_COMM_DATABIT = "PT_DATABIT";
        private const string INI_KEY_CAMERA_PTZ_COMM_STOPBIT = "PT_STOPBIT";
        private const string INI_KEY_CAMERA_PTZ_ENABLED = "PT_USE";
        private const string INI_KEY_CAMERA_PTZ_TYPENAME = "PT_NAME";
        private const string INI_KEY_CAMERA_PTZ_TYPENUMBER = "PT_ID";

        /// <summary>
        /// The three display keys use reverse logic: "1" means the camera is hidden on that output
        /// and "0" means it is shown.
        /// </summary>
        private const string INI_KEY_MAIN_DISPLAY = "StoreImageOnly";
        private const string INI_KEY_ANALOGOUT_DISPLAY = "StoreImageOnlyTV";
        private const string INI_KEY_NETWORK_DISPLAY = "StoreImageOnlyNetwork";
        private const string INI_KEY_VIDEO_LOSS = "Loss_Event";
        private const string INI_KEY_USEPCSPEAKER = "UsePCSpeaker";
        private const string INI_KEY_USEMANUALFRAMERATE = "SaveSpeedCtrl";
        /// <summary>
        /// Stored as the frame rate times ten, for example "150" for 15 frames per second; see
        /// SetCameraFrameRate and GetCameraFrameRate.
        /// </summary>
        private const string INI_KEY_MANUALFRAMERATE = "EventSaveFrame";
        private const string INI_KEY_RESOLUTION = "Image_Resolution";
        /// <summary>
        /// The day number from ConvertDayOfWeek is added to this key, for example "ScheduleDay1"
        /// for Monday.
        /// </summary>
        private const string INI_KEY_RECORD_SCHED_DAY = "ScheduleDay";



        private const string INI_KEY_H264_UNIQUE = "h264_compress"; // check the value of this key to see if this is a hardware card - our way of determining it
            

        /// <summary>
        /// Full path to AngelCam.dat, built in the constructor from the system root folder;
        /// OpenAngelCam and GetPortNumber read through _angelcam.
        /// </summary>
        private string _AngelCamFolder;
        private string _angelcam;
        private string _AngelCamFileName = "AngelCam.dat";
        private string _DVRSystemFolderName = "DVR SYSTEM";

        // "constants"
        private const string STATUS_ENABLED = "1";
        private const string STATUS_NOT_ENABLED = "0";

        /// <summary>
        /// Master list of PTZ types, read from the PT folder by GetSupportedPTZTypes.
        /// </summary>
        const string PTZ_SUPPORTED_TYPES_FILENAME = "pangen.ini";
        string _PTZTypesFolder = String.Empty; // PT is the folder under DVR SYSTEM
        /// <summary>
        /// The index is written in plain decimal with no padding, so type 3 maps to "pantype3.ini".
        /// </summary>
        const string PTZ_TYPE_INI_FILETEMPLATE = "pantype##.ini"; // ## is type index to string
        
        /// <summary>
        /// Fixed size of the arrays returned by GetCameraStatus and GetCameraNames, whatever the
        /// BD_CHANNEL value says.
        /// </summary>
        int _MaxCameras = 32;
        #endregion
        #region public enums
        /// <summary>
        /// Video through NetworkBandwidthAdjustment are read from the System section of
        /// AngelCam.dat, Web_HTTP from WebServer.ini and VNC from the registry; GetPortNumber makes
        /// that choice.
        /// </summary>
        public enum PortNames
        {
            Video = 0,
            PTZ_IO = 1,
            Settings = 2,
            Sound_UDP = 3,
            IPServer_UDP_Fixed = 4,
            EventNotification_UDP_Fixed = 5,
            NetworkBandwidthAdjustment = 6,
            Web_HTTP = 7,
            VNC = 9
        }
        #endregion
        #region constructors/destructors
        /// <summary>
        /// Builds the file paths only once, so a file that is moved after construction will not be
        /// found.
        /// </summary>
        public DVRMainUtilities()
        {
            // If the variable is unset this returns null, and Path.Combine then gives the bare
            // file name, which is resolved against the current directory.
            _AngelCamFolder = System.Environment.GetEnvironmentVariable("systemroot");
            _angelcam = Path.Combine(_AngelCamFolder, _AngelCamFileName);

            // PTZ type files live in the PT subfolder of the DVR SYSTEM folder under Program
            // Files.
            _PTZTypesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Path.Combine(_DVRSystemFolderName,"PT"));
        }
        #endregion
        #region IReTransmit8Server implementation
        // cameras
        public bool SetCameraName(int camera_number, string camera_name)
        {            
            // Returns true only when AngelCam.dat opens and the camera's section already exists;
            // sections are never created.
            bool retVal = false;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                // The public number is zero-based and sections are one-based, so camera 2 writes
                // to "Camera3".
                camera_number++;
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    camera.Set(INI_KEY_CAMERA_NAME, camera_name);
                    source.Save();
                    retVal = true;
                }
            }            
            return retVal;
        }

        /// <summary>
        /// Returns 0 when the file or the System section is missing; a value that is not an integer
        /// makes Convert.ToInt32 throw to the caller.
        /// </summary>
        public int GetMaximumSupportedCameras()
        {
            int maximum = 0;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig system = source.Configs[INI_SECTION_SYSTEM];
                if (system != null)
                {
                    maximum = Convert.ToInt32(system.Get(INI_KEY_INIT_CHANNELS, "0").Trim());                    
                }
            }
            return maximum;
        }

        /// <summary>
        /// Slots start false, so cameras with no section, or with no readable file, come back as
        /// disabled; index i stands for section "Camera(i+1)".
        /// </summary>
        public bool[] GetCameraStatus()
        {
            bool[] retVal = new bool[_MaxCameras];
            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = false;
            }
            
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                for (int i = 1; i <= _MaxCameras; i++)
                {
                    IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + i.ToString()];
                    if (camera != null)
                    {
                        // The value is trimmed before comparing, so " 1" also counts as enabled,
                        // and a missing key falls back to "0".
                        retVal[i-1] = (camera.Get(INI_KEY_CAMERA_ENABLED, STATUS_NOT_ENABLED).Trim() == STATUS_ENABLED) ? true : false;
                        
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gives false when the file, the section or the key is missing.
        /// </summary>
        public bool GetCameraStatus(int camera_number)
        {
            bool retVal = false;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                camera_number++;
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    retVal = (camera.Get(INI_KEY_CAMERA_ENABLED, STATUS_NOT_ENABLED) == STATUS_ENABLED) ? true : false;
                }
            }            
            return retVal;
        }

        /// <summary>
        /// A missing file or section makes this a silent no-op, because nothing is returned to the
        /// caller.
        /// </summary>
        public void SetCameraStatus(int camera_number, bool enable)
        {
            string enable_str = enable ? STATUS_ENABLED : STATUS_NOT_ENABLED;

            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                camera_number++;
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    camera.Set(INI_KEY_CAMERA_ENABLED, enable_str);
                    source.Save();
                }
            } 
        }

        /// <summary>
        /// Element i sets camera i; elements whose section is missing are skipped and nothing is
        /// created.
        /// </summary>
        public void SetCameraStatus(bool[] camera_status)
        {
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                for (int i = 0; i < camera_status.Length; i++)
                {
                    IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + (i + 1).ToString()];
                    if (camera != null)
                    {
                        camera.Set(INI_KEY_CAMERA_ENABLED, camera_status[i] ? STATUS_ENABLED : STATUS_NOT_ENABLED);
                    }
                }
                // A single save after the loop writes all the changes together, even when no
                // section matched.
                source.Save();
            }
        }

        // PTZ devices
        public string[] GetSupportedPTZTypes()
        {
            // Starts as an empty array, so a missing pangen.ini or TYPES section gives zero types
            // rather than null.
            string[] retVal = new string[0];
            
            string filename = Path.Combine(_PTZTypesFolder, PTZ_SUPPORTED_TYPES_FILENAME);
            IniConfigSource source;
            if (OpenINIFile(out source, filename))
            {
                int len = 0;
                IConfig types = source.Configs[INI_SECTION_PTZ_TYPES];
                if (types != null)
                {
                    // A LEN value that is not an integer throws here, because OpenINIFile only
                    // guards the loading of the file.
                    len = Convert.ToInt32(types.Get(INI_KEY_PTZ_LEN, "0"));
                    retVal = new string[len];
                    for (int i = 0; i < retVal.Length; i++)
                    {                        
                        // Entry i comes from key TYPE(i+1), so it lines up with
                        // GetPTZTypeInformation(i); a missing key shows as "ERROR" and leaves its
                        // slot filled.
                        retVal[i] = types.Get(INI_KEY_PTZ_TYPE + (i + 1).ToString(), "ERROR");
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Takes a one-based type index and returns the path of a temporary ";"-comment copy.
        /// divis_filename is set to the real pantype path only when that file exists, which lets
        /// callers tell whether the copy was actually written.
        /// </summary>
        string GetPTZTypeFile(int type_index, out string divis_filename)
        {
            divis_filename = string.Empty;
            // For example index 2 gives "<PT folder>\pantype2.ini".
            string typefile = Path.Combine(_PTZTypesFolder, PTZ_TYPE_INI_FILETEMPLATE.Replace("##", type_index.ToString()));
            if (File.Exists(typefile))
            {
                divis_filename = typefile;
            }
            // The temporary path is returned even when the source is missing, but in that case no
            // file is created there, so callers check File.Exists on it.
            return CreateTempPTZTypeFile(typefile);
        }


        /// <summary>
        /// Takes the zero-based type position from GetSupportedPTZTypes and returns null when the
        /// type file is missing or cannot be parsed.
        /// </summary>
        public PTZCameraTypeParameters GetPTZTypeInformation(int type_index)
        {
            // Converts to the one-based number used in pantype file names and stored in Index, so
            // position 0 reads pantype1.ini and returns Index 1.
            type_index++;
            PTZCameraTypeParameters retVal = null;
            string divis_ini;
            string typefile = GetPTZTypeFile(type_index, out divis_ini);            
            // This is the temporary copy, and it only exists if the original pantype file was
            // there to copy.
            if (File.Exists(typefile))
            {
                IniConfigSource source = null;
                IConfig general = null;
                // Parse errors are swallowed and leave general null, so the method returns null
                // but still deletes the temporary copy below.
                try
                {
                    source = new IniConfigSource(typefile);
                    general = source.Configs[INI_SECTION_PTZ_GENERAL];
                }
                catch (Exception) {}

                if (general != null)
                {
                    // set general
                    retVal = new PTZCameraTypeParameters();
                    retVal.Index = type_index;
                    retVal.Name = general.Get(INI_KEY_PTZ_NAME,string.Empty);
                    // Missing GENERAL keys fall back to 2400 baud, no parity, 8 data bits and 1
                    // stop bit.
                    retVal.BaudRate = Convert.ToInt32(general.Get(INI_KEY_PTZ_BAUDRATE,"2400"));
                    retVal.Parity = GetParityFromDivisString(general.Get(INI_KEY_PTZ_PARITY, "N"));
                    retVal.DataBit = Convert.ToInt32(general.Get(INI_KEY_PTZ_DATABIT, "8"));
                    retVal.StopBit = Convert.ToInt32(general.Get(INI_KEY_PTZ_STOPBIT, "1"));

                    // get DATAEX section
                    general = source.Configs[INI_SECTION_PTZ_DATAEX];
                    if (general != null)
                    {
                        string data = string.Empty;
                        string[] ranges = new string[0];

                        // pan/tilt speed
                        data = general.Get(INI_KEY_PTZ_PANTILTSPEED, "0,0");
                        // A value such as "16,8" gives 16 speeds with a default of 8; any other
                        // number of comma fields leaves both properties unset.
                        ranges = data.Split(',');
                        if (ranges.Length == 2)
                        {
                            retVal.PanTiltSpeeds = Convert.ToInt32(ranges[0]);
                            retVal.DefaultPanTiltSpeed = Convert.ToInt32(ranges[1]);
                        }

                        // focus/zoom speed
                        data = general.Get(INI_KEY_PTZ_FOCUSZOOMSPEED, "0,0");
                        ranges = data.Split(',');
                        if (ranges.Length == 2)
                        {
                            retVal.FocusZoomSpeeds = Convert.ToInt32(ranges[0]);
                            retVal.DefaultFocusZoomSpeed = Convert.ToInt32(ranges[1]);
                        }

                        // auto pan speed
                        data = general.Get(INI_KEY_PTZ_AUTOPANSPEED, "0,0");
                        ranges = data.Split(',');
                        if (ranges.Length == 2)
                        {
                            retVal.AutoPanSpeeds = Convert.ToInt32(ranges[0]);
                            retVal.DefaultAutoPanSpeed = Convert.ToInt32(ranges[1]);
                        }
                    }

                }
                // Runs whether or not parsing worked, so repeated calls do not leave random-named
                // files in the PT folder.
                File.Delete(typefile); // always remove temp file
            }
            return retVal;
        }

        /// <summary>
        /// Copies the pantype file line by line to a random name in the same folder, turning lines
        /// that start with "//" into ";" comments, the INI comment marker that IniConfigSource
        /// understands. Any failure is swallowed, and the returned path may then point to a missing
        /// or partial file.
        /// </summary>
        string CreateTempPTZTypeFile(string filename)
        {
            // GetRandomFileName gives only a name; putting it in the PT folder keeps the copy
            // beside the original.
            string retVal = Path.GetRandomFileName();
            retVal = Path.Combine(Path.GetDirectoryName(filename), retVal);
            if (File.Exists(filename))
            {
                try
                {
                    using (TextReader reader = new StreamReader(filename))
                    {
                        TextWriter writer = new StreamWriter(retVal);
                        string contents = string.Empty;
                        while ((contents = reader.ReadLine()) != null)
                        {
                            // The check is made on the trimmed line, but the two characters
                            // dropped below are the first two of the untrimmed line, so "//speed"
                            // becomes ";speed".
                            if (contents.Trim().StartsWith("//"))
                            {
                                contents = ";" + contents.Substring(2, contents.Length - 2);
                            }
                            writer.WriteLine(contents);
                        }
                        reader.Close();
                        writer.Close();
                    }
                }
                catch (Exception) {}
            }
            return retVal;

        }

        /// <summary>
        /// Reverses CreateTempPTZTypeFile, overwriting dest_filename and turning each ";" line back
        /// into "//"; returns true only when the whole copy finished without an exception.
        /// </summary>
        bool ConvertPTZTypeFileBack(string source_filename, string dest_filename)
        {
            bool retVal = false;
           
            if (File.Exists(source_filename))
            {
                try
                {
                    using (TextReader reader = new StreamReader(source_filename))
                    {

                        // FileMode.Create truncates the real pantype file first, so an exception
                        // part way through leaves it partly written.
                        FileStream stream = new FileStream(dest_filename, FileMode.Create, FileAccess.Write);
                        TextWriter writer = new StreamWriter(stream);

                        string contents = string.Empty;
                        while ((contents = reader.ReadLine()) != null)
                        {
                            // Every line that starts with ";" after trimming is changed, including
                            // any written by IniConfigSource.Save, so ";speed" becomes "//speed".
                            if (contents.Trim().StartsWith(";"))
                            {
                                contents = "//" + contents.Substring(1, contents.Length - 1);
                            }
                            writer.WriteLine(contents);
                        }
                        reader.Close();
                        writer.Close();
                        stream.Close();
                        retVal = true;
                    }
                }
                catch (Exception) {}
            }
            return retVal;            
        }

        /// <summary>
        /// Matches the single-letter codes N, O, E, M and S without regard to case; any other
        /// value, including an empty string, gives Parity.None.
        /// </summary>
        Parity GetParityFromDivisString(string ini_entry)
        {
            Parity retVal = Parity.None;
            if (ini_entry.ToUpper() == "N")
            {
                retVal = Parity.None;
            }
            if (ini_entry.ToUpper() == "O")
            {
                retVal = Parity.Odd;
            }
            if (ini_entry.ToUpper() == "E")
            {
                retVal = Parity.Even;
            }
            if (ini_entry.ToUpper() == "M")
            {
                retVal = Parity.Mark;
            }
            if (ini_entry.ToUpper() == "S")
            {
                retVal = Parity.Space;
            }
            return retVal;
        }

        /// <summary>
        /// Lists the serial port names currently present on the machine, for picking the port whose
        /// one-based number goes into CommPort.
        /// </summary>
        public string[] GetSerialPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        /// <summary>
        /// Writes the camera's PT_ keys and then stores the type's speed pairs in its pantype file.
        /// Returns true only when the pantype file was written back; the camera settings are saved
        /// before that step, so they stay even when the result is false.
        /// </summary>
        public bool SetCameraPTZParameters(int camera,PTZCameraTypeParameters ptz_params)
        {
            // Turns the zero-based camera into the one-based section number.
            camera++;
            bool retVal = false;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig cam = source.Configs[INI_SECTION_CAMERA_HEAD + camera.ToString()];
                if (cam != null)
                {
                    // PTZid, CommPort and Index are one-based in PTZCameraTypeParameters and
                    // zero-based in the file, so CommPort 1 is stored as "0".
                    cam.Set(INI_KEY_CAMERA_PTZ_ID, (ptz_params.PTZid - 1).ToString());
                    cam.Set(INI_KEY_CAMERA_PTZ_COMM_PORT, (ptz_params.CommPort - 1).ToString());
                    cam.Set(INI_KEY_CAMERA_PTZ_ENABLED, STATUS_ENABLED);
                    cam.Set(INI_KEY_CAMERA_PTZ_TYPENAME, ptz_params.Name);
                    cam.Set(INI_KEY_CAMERA_PTZ_TYPENUMBER, (ptz_params.Index - 1).ToString());

                    // comm params
                    cam.Set(INI_KEY_CAMERA_PTZ_COMM_BAUD, ptz_params.BaudRate.ToString());                    
                    // The parity is stored as a lowercase letter, which GetParityFromDivisString
                    // reads back because it compares case-insensitively.
                    cam.Set(INI_KEY_CAMERA_PTZ_COMM_PARITY, ConvertParityToDivisString(ptz_params.Parity));
                    cam.Set(INI_KEY_CAMERA_PTZ_COMM_DATABIT, ptz_params.DataBit);
                    cam.Set(INI_KEY_CAMERA_PTZ_COMM_STOPBIT, ptz_params.StopBit);
                    // Saves now, because source is replaced by the pantype copy below.
                    source.Save();

                    string original_divis_filename;

                    // Index is already one-based here, so it is passed as is, whereas
                    // GetPTZTypeInformation takes a zero-based index and adds one.
                    string ptfile = GetPTZTypeFile(ptz_params.Index, out original_divis_filename);                    
                    // Without an original pantype file no copy was written, so there is nothing to load.
                    if (String.IsNullOrEmpty(original_divis_filename))
                    {
                        return retVal;
                    }

                    // The copy has ";" comments, so IniConfigSource can parse it.
                    source = new IniConfigSource(ptfile);
                    cam = source.Configs[INI_SECTION_PTZ_DATAEX];

                    // A count of zero or less keeps the value that is already in the file rather
                    // than writing a "0, n" pair.
                    if (ptz_params.PanTiltSpeeds > 0)
                    {
                        cam.Set(INI_KEY_PTZ_PANTILTSPEED, ptz_params.PanTiltSpeeds.ToString() + ", " + ptz_params.DefaultPanTiltSpeed);
                    }
                    if (ptz_params.FocusZoomSpeeds > 0)
                    {
                        cam.Set(INI_KEY_PTZ_FOCUSZOOMSPEED, ptz_params.FocusZoomSpeeds.ToString() + ", " + ptz_params.DefaultFocusZoomSpeed);
                    }
                    if (ptz_params.AutoPanSpeeds > 0)
                    {
                        cam.Set(INI_KEY_PTZ_AUTOPANSPEED, ptz_params.AutoPanSpeeds.ToString() + ", " + ptz_params.DefaultAutoPanSpeed);
                    }

                    if (!String.IsNullOrEmpty(original_divis_filename))
                    {
                        // Saves to the temporary copy first, and ConvertPTZTypeFileBack then
                        // rewrites the real pantype file from it with "//" comments restored.
                        source.Save(ptfile);
                        retVal = ConvertPTZTypeFileBack(ptfile, original_divis_filename);
                    }
                    File.Delete(ptfile);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gives the lowercase letter for each Parity value, with "n" as the fallback.
        /// </summary>
        string ConvertParityToDivisString(Parity parity)
        {
            string retVal = "n";
            switch (parity)
            {
                case Parity.Even: retVal = "e"; break;
                case Parity.Mark: retVal = "m"; break;
                case Parity.None: retVal = "n"; break;
                case Parity.Odd: retVal = "o"; break;
                case Parity.Space: retVal = "s"; break;
            }
            return retVal;
        }
        /// <summary>
        /// Only turns PT_USE to "0" and leaves the other PT_ keys in place, so
        /// GetCameraPTZParameters returns null from then on.
        /// </summary>
        public bool DisableCameraPTZParameters(int camera)
        {
            camera++;
            bool retVal = false;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig cam = source.Configs[INI_SECTION_CAMERA_HEAD + camera.ToString()];
                if (cam != null)
                {
                    cam.Set(INI_KEY_CAMERA_PTZ_ENABLED, STATUS_NOT_ENABLED);
                    source.Save();
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns null unless the camera section exists and PT_USE is exactly "1".
        /// </summary>
        public PTZCameraTypeParameters GetCameraPTZParameters(int camera)
        {
            camera++;
            PTZCameraTypeParameters retVal = null;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig cam = source.Configs[INI_SECTION_CAMERA_HEAD + camera.ToString()];
                if ((cam != null) && (cam.Get(INI_KEY_CAMERA_PTZ_ENABLED, STATUS_NOT_ENABLED) == STATUS_ENABLED))
                {
                    retVal = new PTZCameraTypeParameters();
                    // PT_ID is zero-based in the file, so a stored "2" gives Index 3, which
                    // matches pantype3.ini.
                    retVal.Index = Convert.ToInt32(cam.Get(INI_KEY_CAMERA_PTZ_TYPENUMBER, "0")) + 1; // ini vs. divis

                    // Loads the type's speeds and defaults from its pantype file; if that gives
                    // null, the bare object is kept and only the camera values below are filled
                    // in.
                    retVal = GetPTZTypeInformation(retVal.Index - 1) ?? retVal;
                    
                    // The per-camera values below overwrite the type file's name and serial
                    // settings, so what is stored for the camera wins.
                    retVal.PTZid = Convert.ToInt32(cam.Get(INI_KEY_CAMERA_PTZ_ID, "0")) + 1; // ini vs. divis
                    retVal.CommPort = Convert.ToInt32(cam.Get(INI_KEY_CAMERA_PTZ_COMM_PORT, "0")) + 1; // ini vs. divis
                    retVal.Name = cam.Get(INI_KEY_CAMERA_PTZ_TYPENAME, string.Empty);
                    retVal.BaudRate = Convert.ToInt32(cam.Get(INI_KEY_CAMERA_PTZ_COMM_BAUD, "2400"));
                    retVal.Parity = GetParityFromDivisString(cam.Get(INI_KEY_CAMERA_PTZ_COMM_PARITY, "N"));
                    retVal.DataBit = Convert.ToInt32(cam.Get(INI_KEY_CAMERA_PTZ_COMM_DATABIT, "8"));
                    retVal.StopBit = Convert.ToInt32(cam.Get(INI_KEY_CAMERA_PTZ_COMM_STOPBIT, "1"));
                }
            }

            return retVal;
        }
        /// <summary>
        /// Finds the VNC server's port from the registry, choosing the hive and key by which server
        /// executable is installed. Returns -1 when neither executable exists or a lookup fails,
        /// and 5900 when the key exists but has no port value.
        /// </summary>
        public int GetVNCPort()
        {
            // Held as object because the registry returns a boxed value, which is unboxed to int
            // when the method returns.
            object retVal = -1;

            string vncpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "TightVNC");

            try
            {
                RegistryKey reg_key = null;
                string key_path = string.Empty;
                string value_name = string.Empty;
                /*
                 * note: TightVNC, in fresh installations, when running it as a service, uses LocalMachine hive
                 *      subsequent reinstallations and operation as non-service will use the CurrentUser hive
                 */
                if (File.Exists(Path.Combine(vncpath, "WinVNC.exe")))
                {
                    // When both executables exist, the check below wins and the LocalMachine key
                    // is used.
                    reg_key = Registry.CurrentUser;
                    key_path = @"Software\ORL\WinVNC3";
                    value_name = "PortNumber";
                }
                if (File.Exists(Path.Combine(vncpath, "tvnserver.exe")))
                {
                    reg_key = Registry.LocalMachine;
                    key_path = @"Software\TightVNC\Server";
                    value_name = "RfbPort";
                }

                if (reg_key != null)
                {
                    // If the subkey is missing, OpenSubKey returns null and the call throws; the
                    // outer catch then leaves the result at -1.
                    retVal = reg_key.OpenSubKey(key_path).GetValue(value_name);

                    if (retVal == null)
                    {
                        // With no value at the top key, the "\Default" subkey is tried, first in
                        // the chosen hive and then in the other hive if the first lacks it.
                        key_path += @"\Default";

                        RegistryKey verify = reg_key.OpenSubKey(key_path);
                        if (verify == null)
                        {
                            if (reg_key == Registry.CurrentUser)
                            {
                                reg_key = Registry.LocalMachine;
                            }
                            else if (reg_key == Registry.LocalMachine)
                            {
                                reg_key = Registry.CurrentUser;
                            }
                        }
                        verify = reg_key.OpenSubKey(key_path);
                        if (verify != null)
                        {
                            retVal = reg_key.OpenSubKey(key_path).GetValue(value_name);
                        }
                    }                    

                    // Still no value: -1 means the key path does not exist at all, and 5900, the
                    // standard VNC port, means the key exists without a port value.
                    if (retVal == null)
                    {
                        if (reg_key.OpenSubKey(key_path) == null)
                        {
                            retVal = -1;
                        }
                        else
                        {
                            retVal = 5900;
                        }
                    }
                }
            }
            catch (Exception) { }
            return (int)retVal;
        }
        // misc
        public void SetSystemTime(DateTime date_time)
        {
            // The date is set first and then the time of day, both from the same DateTime, through
            // the Visual Basic runtime helpers.
            DateAndTime.Today = date_time;
            DateAndTime.TimeOfDay = date_time;
        }

        /// <summary>
        /// Returns the local time, the same clock that SetSystemTime changes.
        /// </summary>
        public DateTime GetSystemTime()
        {
            return DateTime.Now;
        }

        // Pcontext.cs
        public void SetCameraOutputStatus(int camera_number, bool visible, string display)
        {
            // The display name is matched case-insensitively against "main", "analog" and
            // "network"; any other name gives an empty key, and nothing is written.
            camera_number++;
            // Because the key means "hidden", visible writes "0" and hidden writes "1".
            string visible_str = (visible == true) ? STATUS_NOT_ENABLED : STATUS_ENABLED;
            string key = _GetDisplayKeyName(display);

            IniConfigSource source;

            if ((!string.IsNullOrEmpty(key)) && (OpenAngelCam(out source)))
            {
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];                
                if (camera != null)
                {
                    camera.Set(key, visible_str);
                    source.Save();
                }
            }
        }

        /// <summary>
        /// Returns false for an unknown display name or a missing file or section, but true when
        /// the key itself is missing, because its default "0" reads as shown.
        /// </summary>
        public bool GetCameraOutputStatus(int camera_number, string display)
        {
            camera_number++;
            bool visible = false;
            string key = _GetDisplayKeyName(display);
            IniConfigSource source;

            if ((!string.IsNullOrEmpty(key)) && (OpenAngelCam(out source)))
            {
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    visible = (camera.Get(key, STATUS_NOT_ENABLED) == STATUS_ENABLED) ? false : true; // reverse logic on divis
                }
            }
            return visible;
        }

        /// <summary>
        /// Gives an empty string for null, empty or unknown names, which the callers use as the
        /// signal to do nothing.
        /// </summary>
        string _GetDisplayKeyName(string display)
        {
            string retVal = string.Empty;
            if (!String.IsNullOrEmpty(display))
            {
                switch (display.ToLower())
                {
                    case "main": retVal = INI_KEY_MAIN_DISPLAY; break;
                    case "analog": retVal = INI_KEY_ANALOGOUT_DISPLAY; break;
                    case "network": retVal = INI_KEY_NETWORK_DISPLAY; break;
                }
            }
            return retVal;            
        }

        // alert.cs
        public bool GetVideoLossAlertStatus(int camera_number)
        {
            // Returns true only when the camera's Loss_Event flag and the matching EVENT_LOSS
            // section's UsePCSpeaker flag are both on.
            camera_number++;
            bool retVal = false;
            IniConfigSource source;

            if (OpenAngelCam(out source))
            {
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    // A missing key defaults to on, so a camera section with no Loss_Event key
                    // counts as alerting.
                    retVal = (camera.Get(INI_KEY_VIDEO_LOSS, STATUS_ENABLED) == STATUS_ENABLED) ? true : false;

                    // When the EVENT_LOSS section is missing, the result depends only on the
                    // Loss_Event flag.
                    camera = source.Configs[INI_SECTION_EVENTLOSS_ACTION_HEAD + camera_number.ToString()];
                    if (camera != null)
                    {
                        bool use_pcspeaker = (camera.Get(INI_KEY_USEPCSPEAKER, STATUS_ENABLED) == STATUS_ENABLED) ? true : false;
                        retVal = ((retVal) && (use_pcspeaker)) ? true : false;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes the same flag to both the camera section and the EVENT_LOSS section, saving after
        /// each, so a later read sees both on or both off.
        /// </summary>
        public void SetVideoLossAlertStatus(int camera_number, bool status)
        {            
            camera_number++;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    camera.Set(INI_KEY_VIDEO_LOSS, (status == true) ? STATUS_ENABLED : STATUS_NOT_ENABLED);
                    source.Save();

                    camera = source.Configs[INI_SECTION_EVENTLOSS_ACTION_HEAD + camera_number.ToString()];
                    if (camera != null)
                    {
                        camera.Set(INI_KEY_USEPCSPEAKER, (status == true) ? STATUS_ENABLED : STATUS_NOT_ENABLED);
                        source.Save();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Returns 0 when manual frame rate is off, or when the file or section is missing, and
        /// otherwise the stored tenths divided by ten with a floor of 1. For example "150" gives
        /// 15, "5" gives 0.5 and then 1, and a stored "0" also gives 1.
        /// </summary>
        public int GetCameraFrameRate(int camera_number)
        {
            int retVal = 0;
            bool use_manual = false;

            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                camera_number++;
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    // use_manual can only become true when the section exists, so camera is never
                    // null below.
                    use_manual = (camera.Get(INI_KEY_USEMANUALFRAMERATE, STATUS_NOT_ENABLED) == STATUS_ENABLED) ? true : false;
                }                

                if (use_manual)
                {
                    float frame_rate = 99;
                    if (float.TryParse(camera.Get(INI_KEY_MANUALFRAMERATE, "99"), out frame_rate))
                    {
                        if (frame_rate > 0) // convert to actual value if this really is a set number, convert database to FE value 
                        {
                            // Divides by ten: stored "990" becomes 99, the value
                            // SetCameraFrameRate writes for any rate above 30.
                            frame_rate /= 10;
                        }

                        if (frame_rate < 1)
                        {
                            frame_rate = 1; // although 0 means fullspeed, it is handled on SetCameraFrameRate()
                        }
                    }
                    else
                    {
                        frame_rate = 99; // fullspeed, a value handled as error
                    }
                    // The cast cuts off the fraction, so "155" gives 15.
                    retVal = (int)frame_rate;
                }
                else
                {
                    retVal = 0; // 0 for full speed, is also possible for "slowest" when converting (displayed as discrete values 0-30 in FE)
                }
            }

            return retVal;
        }

        /// <summary>
        /// Zero or less turns manual frame rate off and keeps the old stored rate; 1 to 30 are
        /// stored as rate times ten, and anything above 30 is stored as 990.
        /// </summary>
        public void SetCameraFrameRate(int camera_number, int frame_rate)
        {
            camera_number++;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];
                if (camera != null)
                {
                    if (frame_rate <= 0) // full speed, manual frame rate off
                    {
                        camera.Set(INI_KEY_USEMANUALFRAMERATE, STATUS_NOT_ENABLED);
                        source.Save();
                        return;
                    }

                    // For example 45 becomes 99 and is stored as "990".
                    if (frame_rate > 30)
                    {
                        frame_rate = 99;
                    }

                    camera.Set(INI_KEY_USEMANUALFRAMERATE, STATUS_ENABLED);
                    source.Save();


                    // The switch is saved before the rate, so a failure here leaves manual mode on
                    // with the old rate.
                    camera.Set(INI_KEY_MANUALFRAMERATE, (frame_rate*10).ToString());
                    source.Save();
                }
            }            
        }

        /// <summary>
        /// Returns 1 for half resolution and 0 otherwise. The half-resolution code is "2" on an
        /// H264 hardware card and "4" otherwise, and a missing key counts as half.
        /// </summary>
        public int GetCameraResolution(int camera_number)
        {
            camera_number++;
            int retVal = 0;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];

                if (camera != null)
                {
                    // IsH264HardwareCard reopens AngelCam.dat, so this one call reads the file
                    // twice.
                    string half_res = (IsH264HardwareCard()) ? "2" : "4";
                    retVal = (camera.Get(INI_KEY_RESOLUTION, half_res) == half_res) ? 1 : 0; // 0 is full, anything else is HALF
                }
            }
            return retVal;
        }

        /// <summary>
        /// Treats any non-empty h264_compress value in the System section as a hardware card; a
        /// missing file, section or key gives false.
        /// </summary>
        public bool IsH264HardwareCard()
        {
            // this is known when INI_KEY_H264_UNIQUE has a value
            bool retVal = false;

            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig system = source.Configs[INI_SECTION_SYSTEM];
                if (system != null)
                {
                    // A placeholder default lets an absent key be told apart from a present one
                    // without a separate lookup.
                    string key_is_soft = "NOTSET";
                    string value = system.Get(INI_KEY_H264_UNIQUE, key_is_soft);
                    
                    // An empty value is treated like an absent key, so "h264_compress=" still
                    // means no hardware card.
                    if (String.IsNullOrEmpty(value))
                    {
                        value = key_is_soft;
                    }

                    retVal = (value != key_is_soft) ? true : false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// A resolution of 1 writes the card's half-resolution code, and every other value writes
        /// "0", which is full resolution.
        /// </summary>
        public void SetCameraResolution(int camera_number, int resolution)
        {
            camera_number++;
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + camera_number.ToString()];

                if (camera != null)
                {
                    string half_res = (IsH264HardwareCard()) ? "2" : "4";
                    camera.Set(INI_KEY_RESOLUTION, (resolution == 1) ? half_res : "0"); // 0 is full, anything else is HALF
                    source.Save();
                }
            }
            return;
        }

        /// <summary>
        /// Returns 32 names, with an empty string for each camera that has no section or no name
        /// key.
        /// </summary>
        public string[] GetCameraNames()
        {
            string[] retVal = new string[_MaxCameras];
            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = string.Empty;
            }

            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                for (int i = 1; i <= _MaxCameras; i++)
                {
                    IConfig camera = source.Configs[INI_SECTION_CAMERA_HEAD + i.ToString()];
                    if (camera != null)
                    {
                        retVal[i - 1] = camera.Get(INI_KEY_CAMERA_NAME,string.Empty);

                    }
                }
            }

            return retVal;
        }

        // schedule recording
        public string GetRecordingSchedule(int camera, string day_of_week)
        {
            // string return returns 24 comma separated numbers.
            string retVal = string.Empty;
            // Returns the raw stored string, or empty when the file, section or key is missing; an
            // unknown day name reads Sunday's key.
            IniConfigSource source;
            if (OpenAngelCam(out source))
            {
                camera++;
                IConfig cam = source.Configs[INI_SECTION_CAMERA_HEAD + camera.ToString()];                
                if (cam != null)
                {
                    // DayOfWeek numbers run from Sunday as 0 to Saturday as 6, so "Tuesday" reads
                    // ScheduleDay2.
                    retVal = cam.Get(INI_KEY_RECORD_SCHED_DAY + ConvertDayOfWeek(day_of_week).ToString(), string.Empty);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes only when the schedule splits into exactly 24 comma fields; any other input,
        /// including null or empty, is ignored silently.
        /// </summary>
        public void SetRecordingSchedule(int camera, string day_of_week, string schedule)
        {
            if (!String.IsNullOrEmpty(schedule))
            {
                string[] hours = schedule.Split(',');
                // Only the field count is checked, so the fields themselves are stored unchanged.
                if (hours.Length == 24)
                {
                    IniConfigSource source;
                    if (OpenAngelCam(out source))
                    {
                        camera++;
                        IConfig cam = source.Configs[INI_SECTION_CAMERA_HEAD + camera.ToString()];
                        if (cam != null)
                        {
                            cam.Set(INI_KEY_RECORD_SCHED_DAY + ConvertDayOfWeek(day_of_week).ToString(), schedule);
                            source.Save();
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Writes the same schedule to all seven days; each day reopens and saves the file, so
        /// seven writes take place.
        /// </summary>
        public void SetRecordingSchedule(int camera, string schedule)
        {
            // DayOfWeek names round-trip through ConvertDayOfWeek, which matches them without
            // regard to case.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                SetRecordingSchedule(camera, day.ToString(), schedule);
            }
        }

        /// <summary>
        /// Turns an English day name, matched without regard to case or surrounding spaces, into
        /// its DayOfWeek number.
        /// </summary>
        int ConvertDayOfWeek(string day_of_week)
        {
            // Null, empty or unknown names stay at 0, the same number as Sunday.
            int retVal = 0;
            if (!String.IsNullOrEmpty(day_of_week))
            {
                day_of_week = day_of_week.ToLower().Trim();
                if (day_of_week == DayOfWeek.Friday.ToString().ToLower())
                {
                    retVal = (int)DayOfWeek.Friday;
                }
                if (day_of_week == DayOfWeek.Monday.ToString().ToLower())
                {
                    retVal = (int)DayOfWeek.Monday;
                }
                if (day_of_week == DayOfWeek.Saturday.ToString().ToLower())
                {
                    retVal = (int)DayOfWeek.Saturday;
                }
                if (day_of_week == DayOfWeek.Sunday.ToString().ToLower())
                {
                    retVal = (int)DayOfWeek.Sunday;
                }
                if (day_of_week == DayOfWeek.Thursday.ToString().ToLower())
                {
                    retVal = (int)DayOfWeek.Thursday;
                }
                if (day_of_week == DayOfWeek.Tuesday.ToString().ToLower())
                {
                    retVal = (int)DayOfWeek.Tuesday;
                }
                if (day_of_week == DayOfWeek.Wednesday.ToString().ToLower())
                {
                    retVal = (int)DayOfWeek.Wednesday;
                }
            }
            return retVal;
        }
        #endregion
        #region Open ini off angelcam & DVRSystemFolder
        /// <summary>
        /// Gives false when AngelCam.dat is missing or fails to parse, and source is then null;
        /// each call builds a new IniConfigSource from disk.
        /// </summary>
        bool OpenAngelCam(out IniConfigSource source)
        {
            bool retVal = false;
            source = null;
            try
            {
                if (File.Exists(this._angelcam))
                {
                    source = new IniConfigSource(this._angelcam);
                    retVal = true;
                }
            }
            catch (Exception) { }
            return retVal;
        }
        /// <summary>
        /// Same pattern as OpenAngelCam for any path; used for pangen.ini.
        /// </summary>
        bool OpenINIFile(out IniConfigSource source, string filename)
        {
            bool retVal = false;
            source = null;
            try
            {
                if (File.Exists(filename))
                {
                    source = new IniConfigSource(filename);
                    retVal = true;
                }
            }
            catch (Exception) { }
            return retVal;
        }
        #endregion
        #region IP Ports
        /// <summary>
        /// Returns -1 when the file, section or key is missing, or for a PortNames value that no
        /// case handles; a non-numeric value throws, because this method has no try block.
        /// </summary>
        public int GetPortNumber(PortNames port_name)
        {
            int value = -1;

            IniConfigSource source;
            IConfig system;
            string keyname;

            // Ports 0 to 6 share AngelCam.dat's System section, and only the key name from
            // GetRegistryKeyName differs.
            switch (port_name)
            {
                case PortNames.Video:
                case PortNames.PTZ_IO:
                case PortNames.Settings:
                case PortNames.Sound_UDP:
                case PortNames.IPServer_UDP_Fixed:
                case PortNames.EventNotification_UDP_Fixed:
                case PortNames.NetworkBandwidthAdjustment:
                    if (File.Exists(_angelcam))
                    {
                        source = new IniConfigSource(_angelcam);
                        system = source.Configs[INI_SECTION_SYSTEM];
                        if (system != null)
                        {
                            value = Convert.ToInt32(system.Get(GetRegistryKeyName(port_name), "-1"));
                        }
                    }
                    break;
                case PortNames.Web_HTTP:
                    string web_file = "WebServer.ini";
                    // WebServer.ini sits in the Web subfolder of the DVR SYSTEM folder under
                    // Program Files.
                    string web_location = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Path.Combine(_DVRSystemFolderName,"Web"));
                    string web_fullpath = Path.Combine(web_location,web_file);

                    if (File.Exists(web_fullpath))
                    {
                        source = new IniConfigSource(web_fullpath);
                        system = source.Configs[INI_SECTION_WEBSERVER];
                        if (system != null)
                        {
                            value = Convert.ToInt32(system.Get(GetRegistryKeyName(port_name), "-1"));
                        }
                    }
                    break;
                // Exceptions are handled inside GetVNCPort, so this case gives -1 on failure
                // instead of throwing.
                case PortNames.VNC:
                    value = GetVNCPort();
                    break;
            }

            return value;
        }
        #endregion
        /// <summary>
        /// Maps each port to the INI key that GetPortNumber reads; VNC and any unmapped value give
        /// an empty key, whose lookup falls back to "-1".
        /// </summary>
        string GetRegistryKeyName(PortNames port_name)
        {
            string retVal = string.Empty;
            switch (port_name)
            {
                // The numbers do not follow the enum order: EventNotification_UDP_Fixed reads
                // NETPORT4, Sound_UDP reads NETPORT5, and NetworkBandwidthAdjustment reads
                // NETPORT9.
                case PortNames.Video: retVal = @"NETPORT1"; break;
                case PortNames.PTZ_IO: retVal = @"NETPORT2"; break;
                case PortNames.Settings: retVal = @"NETPORT3"; break;
                case PortNames.Sound_UDP: retVal = @"NETPORT5"; break;
                case PortNames.IPServer_UDP_Fixed: retVal = @"NETPORT6"; break;
                case PortNames.EventNotification_UDP_Fixed: retVal = @"NETPORT4"; break;
                case PortNames.NetworkBandwidthAdjustment: retVal = @"NETPORT9"; break;
                case PortNames.Web_HTTP: retVal = "Port"; break;
            }
            return retVal;
        }
    }
}
