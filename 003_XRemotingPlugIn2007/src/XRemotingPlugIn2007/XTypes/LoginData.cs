using XRemoting;
using XRemoting.Data;

namespace XRemotingPlugIn2007.XTypes
{
    /// <summary>
    /// Result of the first login step. p1 and p2 are the password positions as text, and are empty
    /// in Light mode.
    /// </summary>
    public class LoginData
    {
        public LoginData(string ps1, string ps2, LoginMode lm, LoginBag lb)
        {
            this.p1 = ps1;
            this.p2 = ps2;
            this.mode = lm;
            this.logbag = lb;
        }

        public string p1;
        public string p2;
        public LoginMode mode;
        public LoginBag logbag; 
    }
}
