using System;

namespace VideoClipBuilder.Common.UserInformation
{
    /// <summary>
    /// Rights a user may hold.
    /// </summary>
    [Serializable]
    public class UserAuthority
    {
        /// <summary>May back up recordings.</summary>
        public bool Backup { get; set; }
        /// <summary>May connect over the network.</summary>
        public bool Network { get; set; }
        /// <summary>May move PTZ cameras.</summary>
        public bool PTZControl { get; set; }
        /// <summary>May search recordings.</summary>
        public bool Search { get; set; }
        /// <summary>May change settings.</summary>
        public bool Settings { get; set; }
        /// <summary>May shut the DVR down.</summary>
        public bool ShutDown { get; set; }
        /// <summary>May reach the operating system.</summary>
        public bool OS { get; set; }
    }

    /// <summary>
    /// A DVR user. The user's rights are stored only in ProfileString; Authority and
    /// GetCameraPermission read it (change Authority by assigning a whole UserAuthority).
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        #region Private fields
        private const int AUTHORITY_FLAGS = 7;
        private const int CAMERA_FLAGS = 32;
        private string _profile_string = new string('0', AUTHORITY_FLAGS + CAMERA_FLAGS);
        #endregion

        public UserInfo()
        {
            this.Name = string.Empty;
            this.Password = string.Empty;
        }

        #region Public properties
        /// <summary>Login name.</summary>
        public string Name { get; set; }
        /// <summary>Password (plain; UserManager stores it encrypted).</summary>
        public string Password { get; set; }
        /// <summary>The client auto-disconnect value, as the DVR keeps it.</summary>
        public int ClientAutoDisconnect { get; set; }
        /// <summary>The DVR's fifth user value, kept as read.</summary>
        public int Unknown_NotifyLogin { get; set; }
        /// <summary>True for the DVR's default user.</summary>
        public bool DefaultUser { get; set; }

        /// <summary>
        /// The user's rights as 39 characters '1' (allowed) or '0' (denied): first the 7 authority
        /// flags in the order Backup, Network, PTZControl, Search, Settings, ShutDown, OS, then
        /// one flag per camera 0 to 31. E.g. "0001000" + "11" + 30 x "0": Search, cameras 0 and 1.
        /// Missing characters count as '0'.
        /// </summary>
        public string ProfileString
        {
            get { return _profile_string; }
            set { _profile_string = (value ?? string.Empty).PadRight(AUTHORITY_FLAGS + CAMERA_FLAGS, '0'); }
        }

        /// <summary>
        /// The authority flags of ProfileString, read anew on each get; the setter writes them back.
        /// </summary>
        public UserAuthority Authority
        {
            get
            {
                UserAuthority authority = new UserAuthority();
                authority.Backup = _Flag(0);
                authority.Network = _Flag(1);
                authority.PTZControl = _Flag(2);
                authority.Search = _Flag(3);
                authority.Settings = _Flag(4);
                authority.ShutDown = _Flag(5);
                authority.OS = _Flag(6);
                return authority;
            }
            set
            {
                bool[] flags = { value.Backup, value.Network, value.PTZControl, value.Search, value.Settings, value.ShutDown, value.OS };
                char[] profile = _profile_string.ToCharArray();
                for (int i = 0; i < flags.Length; i++)
                {
                    profile[i] = flags[i] ? '1' : '0';
                }
                _profile_string = new string(profile);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// True when ProfileString allows the camera (0 to 31).
        /// </summary>
        public bool GetCameraPermission(int camera)
        {
            return camera >= 0 && camera < CAMERA_FLAGS && _Flag(AUTHORITY_FLAGS + camera);
        }
        #endregion

        #region Private methods
        private bool _Flag(int index)
        {
            return _profile_string[index] == '1';
        }
        #endregion
    }
}
