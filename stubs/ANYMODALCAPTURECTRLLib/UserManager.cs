// Stand-in for the speech-recognition control's sign-in service, which is not to be had here:
// any user name that is not blank signs in, with any password.
using System;

namespace ANYMODALCAPTURECTRLLib
{
    public class UserManager
    {
        public UserSettings login(string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentException("A user name is needed to log in.");
            return new UserSettings(userName);
        }
    }

    public class UserSettings
    {
        private readonly string userName_;

        public UserSettings(string userName)
        {
            userName_ = userName;
        }

        public string getUserName()
        {
            return userName_;
        }
    }
}
