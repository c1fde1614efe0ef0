using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;
using DataEncryption;

using VideoClipBuilder.Common.ServiceContract;
using VideoClipBuilder.Common.UserInformation;
using UserInfo = VideoClipBuilder.Common.UserInformation.UserInfo;

namespace VideoClipServer
{
    public class UserManager
    {
        #region Fields.

        //This is the main path where the settings will be saved.
        private const string REGISTRY_ROOTKEY = @"Software\VB and VBA Program Settings\B612DVR\USER";
        private const string REGISTRY_TOTALUSERS = "TotalUser";
        private const string REGISTRY_DEFAULTUSER = "DefaultUser";
        private const int INFOSTRING_INDEX_USERNAME = 0;
        private const int INFOSTRING_INDEX_PASSWORD = 1;
        private const int INFOSTRING_INDEX_PROFILE = 2;
        private const int INFOSTRING_INDEX_CLIENTAUTODISCONNECT = 3;
        private const int INFOSTRING_INDEX_NOTIFYLOGIN = 4;

        private int _MaximumCameras = 32;
        private UserMainKey _MainKey;
        private string _Message;
        private ArrayList _user_list = new ArrayList();
        private string[] _CameraNames;
        #endregion //Fields.

        #region Properties.

        public string[] CameraNames
        {
            set { _CameraNames = value; }
        }

        public int MaximumCameras
        {
            get { return _MaximumCameras; }
        }

        //Password Protection.
        private static int _MaxUserPassTextLength = 8; //User names and passwords have a fixed length of 8 characters.
        public int MaxUserPassTextLength
        {
            get { return _MaxUserPassTextLength; }
        }

        //This holds the converted exception message in case the saving fails.
        public string Message
        {
            get { return _Message; }
        }

        public UserMainKey MainKey
        {
            get { return _MainKey; }
            set { _MainKey = value; }
        }

        //Use this to indicate that the class may attempt to read and write the
        //users from and to the local machine hive.
        public bool UseLocalMachine
        {
            get;
            set;
        }

        #endregion //Properties.

        #region Constructor.

        public UserManager()
        {
            _MainKey = UserMainKey.LocalMachine; //The default registry hive that the class should use.
            if (this.ReadTotalUsers() == 0)
                _MainKey = UserMainKey.CurrentUser;
            if (this.ReadTotalUsers() == 0)
                _MainKey = UserMainKey.LocalMachine; //Set this back to LocalMachine if we have no setting in the CurrentUser and we will create a new setting in LocalMachine.

            ConstructorHelper(_MainKey);
        }

        public UserManager(UserMainKey main_key)
        {
            _MainKey = main_key;
            ConstructorHelper(main_key);
        }

        private void ConstructorHelper(UserMainKey main_key)
        {
            _Message = string.Empty;
            _CameraNames = new string[_MaximumCameras];
            for (int i = 0; i < _CameraNames.Length; i++)
                _CameraNames[i] = string.Empty;

            ReadAllUsers();
        }

        #endregion //Constructor.

        #region Registry methods.

        //This is the main UserManager registry key.
        //1. Check if user and pass have been used in the Registry - Check the key for the LocalMachine and Current User.
        //2. Get all other users from the registry and store in list.
        //3. Save all users in the list.
        //4. Provide Add (with validation), Edit (with validation) and Remove methods.
        
        //.........Read from registry.
        private RegistryKey GetMainKey()
        {
            RegistryKey main_key = Registry.LocalMachine;
            switch (_MainKey)
            {
                case UserMainKey.LocalMachine:
                    main_key = Registry.LocalMachine;
                    break;
                case UserMainKey.CurrentUser:
                    main_key = Registry.CurrentUser;
                    break;
                default:
                    break;
            }


            return main_key;
        }


        //Get the value from a subkey.
        private object GetValue(string name, object defaultvalue)
        {
            object registry_value = null;
            RegistryKey key = this.GetMainKey().OpenSubKey(REGISTRY_ROOTKEY);
            if (key != null)
            {
                registry_value = key.GetValue(name, defaultvalue);
                key.Close();
            }

            return registry_value;
        }

        //Get the total number of users in the registry.
        private int ReadTotalUsers()
        {
            object registry_value = GetValue(REGISTRY_TOTALUSERS, null);
            if (registry_value == null) registry_value = 0;

            return Convert.ToInt32(registry_value);
        }

        //Get the Index of the default user.
        private int ReadDefaultUserIndex()
        {
            object registry_value = GetValue(REGISTRY_DEFAULTUSER, null);
            if (registry_value == null) registry_value = -1;

            return Convert.ToInt32(registry_value);
        }

        //Get all users.
        private ArrayList ReadAllUsers()
        {
            int total_users = this.ReadTotalUsers();
            _user_list.Clear();

            object user_info;
            UserInfo new_user;
            int default_user_index = this.ReadDefaultUserIndex();
            for (int i = 0; i < total_users; i++)
            {
                user_info = this.GetValue(i.ToString(), null);
                if (user_info != null)
                {
                    new_user = this.ParseUserString(user_info);

                    if (i == default_user_index) new_user.DefaultUser = true;

                    _user_list.Add(new_user);
                }
            }

            return _user_list;
        }

        //Parse a user string from the registry.
        private UserInfo ParseUserString(object user_info)
        {
            string info_string = (string)user_info;
            UserInfo new_user = new UserInfo();
            cDataEncryption data_encryption = new cDataEncryption();
            if (!string.IsNullOrEmpty(info_string))
            {
                string[] infos = info_string.Split(','); //[0] - Username.
                if (infos.Length >= 4) //[1] - password - [2] - profile - [3] - Autodisconnect.
                {
                    new_user.Name = infos[INFOSTRING_INDEX_USERNAME];
                    new_user.Password = (string)data_encryption.Decrypt(infos[INFOSTRING_INDEX_PASSWORD]);
                    new_user.ProfileString = infos[INFOSTRING_INDEX_PROFILE];
                    new_user.ClientAutoDisconnect = Convert.ToInt32(infos[INFOSTRING_INDEX_CLIENTAUTODISCONNECT]);
                    if (infos.Length > INFOSTRING_INDEX_NOTIFYLOGIN)
                        new_user.Unknown_NotifyLogin = Convert.ToInt32(infos[INFOSTRING_INDEX_NOTIFYLOGIN]);
                    else
                        new_user.Unknown_NotifyLogin = 0;
                }
            }

            return new_user;
        }

        //Write all users to the registry (Rewrite all).
        private void WriteAllUsers()
        {
            //.........Users must exist first, without any the registry is only cleared.
            if (_user_list.Count > 0)
            {
                //.........Clear all existing settings first.
                try
                {
                    this.GetMainKey().DeleteSubKeyTree(REGISTRY_ROOTKEY);
                }
                catch (Exception) { }

                RegistryKey key = this.GetMainKey().CreateSubKey(REGISTRY_ROOTKEY);
                key.SetValue(REGISTRY_TOTALUSERS, _user_list.Count.ToString()); //Store the total registry first.

                //.........User value protocol.
                //USERNAME,PASSWORD,PROFILE,AUTODISCONNECT,NOTIFYLOGIN.
                UserInfo user;
                cDataEncryption enc = new cDataEncryption();
                for (int i = 0; i < _user_list.Count; i++)
                {
                    user = (UserInfo)_user_list[i];
                    key.SetValue(i.ToString(),
                        user.Name + "," +
                        (string)enc.Encrypt(user.Password, true) + "," +
                        user.ProfileString.ToUpper() + "," +
                        user.ClientAutoDisconnect.ToString() + "," +
                        user.Unknown_NotifyLogin.ToString());

                    //.........Store the index for the default user.
                    if (user.DefaultUser)
                        key.SetValue(REGISTRY_DEFAULTUSER, i.ToString());
                }
                key.Close();
            }
            else
                this.ClearRegistry();
        }

        #endregion //Registry methods.

        #region Public methods.

        //Get value based on authority.
        public bool GetUserAuthorized(UserAuthority access, out UserInfo userinfo)
        {
            return this.GetUserAuthorized(access, new bool[] { }, out userinfo);
        }

        public bool GetUserAuthorized(UserAuthority access, bool[] camera_access, out UserInfo userinfo)
        {
            bool authorize = false;
            userinfo = new UserInfo();

            foreach (UserInfo user in this.GetUsers())
            {
                if (this.IsAuthorized(user.Name, user.Password, access, camera_access))
                {
                    authorize = true;
                    userinfo = user;
                    break;
                }
            }

            return authorize;
        }

        //Get users.
        public ArrayList GetUsers()
        {
            return ReadAllUsers();
        }

        //Get the index of the default user.
        public int GetDefaultUserIndex()
        {
            int index = -1;
            for (int i = 0; i < _user_list.Count; i++)
            {
                if (((UserInfo)_user_list[i]).DefaultUser)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        //Get the default user
        public UserInfo GetDefaultUser()
        {
            UserInfo value = null;
            for (int i = 0; i < _user_list.Count; i++)
            {
                if (((UserInfo)_user_list[i]).DefaultUser)
                {
                    value = (UserInfo)_user_list[i];
                    break;
                }
            }

            return value;
        }

        //Check if a user exists.
        public bool Exists(string name)
        {
            UserInfo user;
            int index;

            return Exists(name,out index, out user);
        }

        public bool Exists(string name, out UserInfo userinfo)
        {
            int index;
            return Exists(name, out index, out userinfo);
        }

        public bool Exists(string name, out int index, out UserInfo userinfo)
        {
            bool exist = false;
            userinfo = null;
            index = -1;

            for (int i = 0; i < _user_list.Count; i++)
            {
                UserInfo user = (UserInfo)_user_list[i];
                if (string.Compare(name, user.Name, true) == 0)
                {
                    exist = true;
                    userinfo = user;
                    index = i;
                    break;
                }
            }

            if (index < 0)
                _Message = "Username not found.";

            return exist;
        }

        //Check if a user name, password and specific access level is authorized.
        //Write the reason if not authorized.
        public bool IsAuthorized(string name, string pass, UserAuthority access_request, out UserInfo user_info)
        {
            _Message = string.Empty;
            bool authorized = false;
            _Message = "Invalid Username or Password.";
            if (this.Exists(name, out user_info))
            {
                if (string.Compare(user_info.Password, pass) == 0)
                {
                    authorized = true;
                    authorized = this.CompareAuthorization(authorized, user_info.Authority.Backup, access_request.Backup);
                    authorized = this.CompareAuthorization(authorized, user_info.Authority.Network, access_request.Network);
                    authorized = this.CompareAuthorization(authorized, user_info.Authority.PTZControl, access_request.PTZControl);
                    authorized = this.CompareAuthorization(authorized, user_info.Authority.Search, access_request.Search);
                    authorized = this.CompareAuthorization(authorized, user_info.Authority.Settings, access_request.Settings);
                    authorized = this.CompareAuthorization(authorized, user_info.Authority.ShutDown, access_request.ShutDown);
                    authorized = this.CompareAuthorization(authorized, user_info.Authority.OS, access_request.OS);

                    if (!authorized)
                        _Message = "User does not have sufficient priviledges.";
                    else
                        _Message = string.Empty;
                }
            }

            return authorized;
        }


        public bool IsAuthorized(string name, string pass, UserAuthority access_request)
        {
            UserInfo user_info;
            return this.IsAuthorized(name, pass, access_request, out user_info);
        }

        public bool IsAuthorized(string name, string pass, UserAuthority access_request, bool[] camera_access)
        {
            UserInfo user_info;
            bool ret = IsAuthorized(name, pass, access_request, out user_info);

            //.....Check if the camera channel requested is valid.
            if (ret && camera_access.Length > 0)
            {
                for (int i = 0; i < camera_access.Length; i++)
                {
                    ret = (!camera_access[i] || user_info.GetCameraPermission(i));
                    if (!ret)
                        break;
                }
            }

            return ret;
        }

        private bool CompareAuthorization(bool previous, bool allowed, bool request)
        {
            /// Compare permission state per authority type.
            /// True, if request is true and allowed is true, and the previous state is true.
            
            bool result = false;
            if (previous) //..................If previous is true.
            {
                result = request ? allowed : true; //...If request is true, result is allowed, otherwise return true.
            }

            return result;
        }

        //Save the default user.
        private void WriteDefaultUserIndex(int index)
        {
            RegistryKey key = this.GetMainKey().CreateSubKey(REGISTRY_ROOTKEY);
            key.SetValue(REGISTRY_DEFAULTUSER, index.ToString());
            key.Close();
        }

        //Add a user.
        public bool Add(UserInfo user_info)
        {
            bool added = false;

            if (user_info != null)
            {
                GetUsers();
                if (!this.Exists(user_info.Name))
                {
                    //..Additional validation, the password must not contain the separator once encrypted.
                    if (this.IsPasswordValid(user_info.Password))
                    {
                        _user_list.Add(user_info);
                        this.WriteAllUsers();
                        if (user_info.DefaultUser)
                            this.WriteDefaultUserIndex(_user_list.IndexOf(user_info));
                        added = true;
                    }
                    else
                        _Message = "Invalid password arrangement, please select a different password.";
                }
                else
                    _Message = "Username already exists, enter a different name.";
            }

            return added;
        }

        //Remove a user.
        public bool Delete(string name)
        {
            UserInfo user;
            bool deleted = false;
            _Message = string.Empty;

            GetUsers();
            if (this.Exists(name, out user))
            {
                if (!user.DefaultUser)
                {
                    _user_list.Remove(user);
                    this.WriteAllUsers();
                    deleted = true;
                }
                else
                    _Message = "Failed to delete user.\r\nThe selected user is currenty set as the default user.\r\nSet another user as the default, then try again.";
            }
            else
                _Message = "Failed to delete user.\r\nUser not found.";

            return deleted;
        }

        //.........Clear the registry.
        private bool ClearRegistry()
        {
            bool cleared = true;
            try
            {
                this.GetMainKey().DeleteSubKeyTree(REGISTRY_ROOTKEY);
            }
            catch (Exception)
            {
                cleared = false;
            }

            return cleared;
        }

        //Update a user.
        public bool Update(int index, UserInfo user_info)
        {
            bool updated = false;

            GetUsers();
            if (index >= 0 && index < _user_list.Count)
            {
                int old_index;
                UserInfo old_user;
                bool old_user_name_exist = false;
                if(Exists(user_info.Name, out old_index, out old_user))
                    if(old_index != index)
                        old_user_name_exist = true;

                if (!old_user_name_exist)
                {
                    if (IsPasswordValid(user_info.Password)) //Validate the password.
                    {
                        _user_list[index] = user_info; //update the user information.
                        WriteAllUsers();
                        if (user_info.DefaultUser)
                            WriteDefaultUserIndex(_user_list.IndexOf(user_info));
                        updated = true;
                    }
                    else
                        _Message = "Invalid password arrangement, please select a different password.";
                }
                else
                    _Message = "Username already exists, enter a different name.";
            }
            else
                _Message = "Failed to update user. Invalid index.";

            return updated;
        }

        //Check if password is valid.
        private bool IsPasswordValid(string password)
        {
            bool valid = false;

            if (!string.IsNullOrEmpty(password))
            {
                cDataEncryption encrypt = new cDataEncryption();
                password = (string)encrypt.Encrypt(password, true); //Encrypt and check that no comma appears, since this is the separator for every password.

                if (!password.Contains(","))
                    valid = true;
            }

            return valid;
        }

        //Check if the camera access is authorized by the user.
        private bool IsCameraAuthorized(UserInfo user_info, bool[] camera_request)
        {
            bool authorized = true;

            for (int i = 0; i < _MaximumCameras; i++)
            {
                //.....User requests a camera access that is authorized.
                if (i < camera_request.Length)
                    if (camera_request[i])
                    {
                        if (authorized)
                        {
                            authorized = user_info.GetCameraPermission(i);
                            _Message = "User does not have sufficient priviledges.";
                        }
                    }
            }

            return authorized;
        }

        //Restrict the user and password textboxes.
        public static bool RestrictUserPassTextboxCharacters(object sender, char keychar)
        {
            bool cancel = true;

            //............Allow alphanumeric.
            if (char.IsLetterOrDigit(keychar) || char.IsControl(keychar))
                cancel = false;
            else
                cancel = true;

            //............Do not allow entry after the correct expected character length is reached (except control characters, since they do not represent the physical key pressed).
            TextBox text = (TextBox)sender;
            if ((text.TextLength > _MaxUserPassTextLength - 1) && !char.IsControl(keychar))
                cancel = true;

            return cancel;
        }
        #endregion //Public methods.
    }
}
