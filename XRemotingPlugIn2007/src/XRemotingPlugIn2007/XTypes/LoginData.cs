using XRemoting;
using XRemoting.Data;

namespace XRemotingPlugIn2007.XTypes
{
    /// <summary>
    /// Result of the first login step. firstPosition and secondPosition are the password positions as text, and are empty
    /// in token mode.
    /// </summary>
    public class LoginData
    {
        public LoginData(string firstPosition, string secondPosition, LoginMode mode, LoginBag loginBag)
        {
            this.firstPosition = firstPosition;
            this.secondPosition = secondPosition;
            this.mode = mode;
            this.loginBag = loginBag;
        }

        public string firstPosition;
        public string secondPosition;
        public LoginMode mode;
        public LoginBag loginBag; 
    }
}
