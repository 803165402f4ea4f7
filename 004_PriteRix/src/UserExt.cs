using System;

namespace PriteRix
{
    /// <summary>
    /// User extension values, read from the ini file of the installation: in section `section`, the
    /// shared entry under `key`, a user's own entry under `key`_`user`.
    /// </summary>
    public class UserExt
    {
        public Global Global { get; set; }
        public Tools Tools { get; set; }

        /// <summary>
        /// True when the current Windows user has an entry of its own.
        /// </summary>
        public bool IsMultiUserExtented(string section, string key)
        {
            return !String.IsNullOrEmpty(GetValueUserExtented(section, Environment.UserName, key, false));
        }

        public string GetValueUserExtented(string section, string user, string key, bool common)
        {
            if (Global.WinbooksIni == null || String.IsNullOrEmpty(Global.WinbooksIni.FileName))
                return "";
            return Global.WinbooksIni.ReadValue(section, common ? key : key + "_" + user);
        }
    }
}
