/*
 * Keeps one shared, lazily created settings object that every form reaches through
 * Config.Instance. The constructor reads the REST host and client details from the application
 * config. It loads the user name and two folder paths from the saved settings, and each path falls
 * back to an app config key when its saved value is empty. Assigning a non-empty value to
 * UserName, PathObdalinIni or PathTemp writes it to the saved settings at once. An empty or null
 * value changes only the in-memory field.
 */
using System.Configuration;
using ObdaLin.Connect.SDK.Client;
using ObdaLin.DEP.SDK.DotNet.Client;
using ObdaLin.Library.DP.Connect.ArchiveSync.DAO;
using ObdaLin.Tools.Connect.ArchiveSync.Properties;

namespace ObdaLin.Tools.Connect.ArchiveSync
{
    public class Config
    {
        /// <summary>
        /// Assigned on the first read of Instance and then reused by every later caller.
        /// </summary>
        protected static Config instance;
        public ObdaLin.Connect.SDK.Client.Authentication Connect;
        public ObdaLin.DEP.SDK.DotNet.Client.Authentication Dep;
        string _username;
        protected string _pathObdalinIni;
        protected string _pathTemp;
        /// <summary>
        /// The first access runs the constructor, so the config files are read then and not before.
        /// </summary>
        public static Config Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Config();
                }
                return instance;
            }
        }
        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                // The field takes even an empty value, but only non-empty values are saved, so a
                // cleared value lasts only until restart, when the constructor reloads the last
                // saved one.
                this._username = value;
                if (!string.IsNullOrEmpty(value))
                {
                    Settings.Default.username = value;
                    Settings.Default.Save();
                }
            }
        }
        public string PathObdalinIni
        {
            get
            {
                return this._pathObdalinIni;
            }
            set
            {
                this._pathObdalinIni = value;
                if (!string.IsNullOrEmpty(value))
                {
                    Settings.Default.pathObdalinIni = value;
                    Settings.Default.Save();
                }
            }
        }
        public string PathTemp
        {
            get
            {
                return this._pathTemp;
            }
            set
            {
                this._pathTemp = value;
                if (!string.IsNullOrEmpty(value))
                {
                    Settings.Default.pathTemp = value;
                    Settings.Default.Save();
                }
            }
        }
        public Config()
        {
            // Built with empty strings, and the object initializer then sets host, client_id and
            // client_secret. A key missing from appSettings yields null.
            this.Connect = new ObdaLin.Connect.SDK.Client.Authentication("", "", "", "", "")
            {
                host = ConfigurationManager.AppSettings["connect:rest:host"],
                client_id = ConfigurationManager.AppSettings["connect:rest:client_id"],
                client_secret = ConfigurationManager.AppSettings["connect:rest:client_secret"]
            };
            // Only the host comes from appSettings here.
            this.Dep = new ObdaLin.DEP.SDK.DotNet.Client.Authentication(ConfigurationManager.AppSettings["dep:rest:host"], "YOUR_DEP_CLIENT_ID", "", "");
            this._username = Settings.Default.username;
            // Example: saved pathObdalinIni empty and classic:path:ini "C:\X" gives "C:\X". The
            // fallback is not saved until something assigns it through the property.
            this._pathObdalinIni = GetValue(Settings.Default.pathObdalinIni, ConfigurationManager.AppSettings["classic:path:ini"]);
            this._pathTemp = GetValue(Settings.Default.pathTemp, ConfigurationManager.AppSettings["path:temp"]);

        }

        /// <summary>
        /// Null and "" both select the default, but whitespace counts as a value: GetValue(" ",
        /// "a") returns " ".
        /// </summary>
        public string GetValue(string value, string defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return value;
        }
    }
}
