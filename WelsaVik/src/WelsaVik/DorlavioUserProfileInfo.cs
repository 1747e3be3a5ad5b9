/*
 * Keeps the user table loaded from the profile XML and the one user picked by key, and answers
 * permission queries for that user. Populate must run before SetupUser. SetupUser sets the found
 * flag, picks the matching entry and stores the key in the current user's registry, or stores an
 * empty string when nothing matches. Every getter returns an empty string, false or 0 while no
 * user is found, so an earlier user's data is not reported after a failed lookup.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace WelsaVik
{
    public class DorlavioUserProfileInfo
    {
        UserInfo currentUser = new UserInfo();
        UserInfo[] userInfo;
        bool userFound;

        public void Populate(DorlavioXmlUserProfileData content)
        {
            // The array is sized by the declared usersInTheList count, while the loop runs over
            // the UserInfo elements actually read. With a smaller count, each extra index throws
            // and shows the message box. With a larger count, the trailing slots stay null.
            this.userInfo = new UserInfo[content.usersInTheList];
            for (int i = 0; i < content.userInfo.Length; i++)
            {
                try
                {
                    this.userInfo[i] = content.userInfo[i];
                }
                catch
                {
                    MessageBox.Show("Error in userProfileContent.xml: number of users is the list is wrong");
                }
            }
        }

        public void SetupUser(string key)
        {
            this.userFound = false;
            try
            {
                // This is a linear search where the first matching key wins. A null key or null
                // slot throws, and the empty catch leaves userFound false with the registry
                // untouched.
                for (int i = 0; i < this.userInfo.Length; i++)
                {
                    if (key.Equals(this.userInfo[i].key))
                    {
                        this.currentUser = this.userInfo[i];
                        this.userFound = true;
                        this.SaveUserKeyToFile(key);
                        return;
                    }
                }
                // Storing an empty string when no user matches means GetUSerKeyFromFile then
                // returns "" instead of the previously saved key.
                this.SaveUserKeyToFile("");
            }
            catch { }
        }

        public bool IsUserFound()
        {
            return this.userFound;
        }

        public string GetUser()
        {
            if (this.userFound)
                return this.currentUser.user;
            return "";
        }

        public string GetCompany()
        {
            if (this.userFound)
                return this.currentUser.company;
            return "";
        }

        /// <summary>
        /// Only a stored value of exactly 1 grants this access; 0, 2 or any other value reads as
        /// false.
        /// </summary>
        public bool IsFaultCodeAccess()
        {
            if (this.userFound)
            {
                if (this.currentUser.faultCodeAccess == 1)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public bool IsFaultCodeResetAccess()
        {
            if (this.userFound)
            {
                if (this.currentUser.faultCodeResetAccess == 1)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public bool IsLoggerGraphAccess()
        {
            if (this.userFound)
            {
                if (this.currentUser.loggerGraphAccess == 1)
                    return true;
                else
                    return false;
            }
            return false;
        }
        public bool IsLoggerAccess()
        {
            if (this.userFound)
            {
                if (this.currentUser.loggerAccess == 1)
                    return true;
                else
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other flags, any positive level grants device control. For example, a stored
        /// 3 gives true here and 3 from getDeviceControlAccess, while 0 or a negative gives false
        /// and 0.
        /// </summary>
        public bool IsDeviceControlAccess()
        {
            if (this.userFound)
            {
                if (this.currentUser.deviceControlAccess > 0)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public int getDeviceControlAccess()
        {
            if (this.userFound)
            {
                if (this.currentUser.deviceControlAccess > 0)
                    return this.currentUser.deviceControlAccess;
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// CreateSubKey opens the subkey or creates it if absent, so this does not fail on a first
        /// run. GetValue returns null until SaveUserKeyToFile has written a value.
        /// </summary>
        public string GetUSerKeyFromFile()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Dorlavio keys");
            return (string)key.GetValue("key");
        }

        private void SaveUserKeyToFile(string key)
        {
            RegistryKey subkey = Registry.CurrentUser.CreateSubKey("Dorlavio keys");
            subkey.SetValue("key", key);
        }


    }
}
