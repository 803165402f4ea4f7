using log4net;
using log4net.Appender;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PriteRix.Classes
{
    /// <summary>
    /// Caches one log4net logger per calling type and configures log4net from the application
    /// config on first use.
    /// </summary>
    public class Logger
    {
        protected static Dictionary<Type, ILog> _logs = new Dictionary<Type, ILog>();
        protected static bool isInitialized = false;

        public class Log
        {
            protected Dictionary<string, string> _values = new Dictionary<string, string>();

            public Log()
            {
            }

            /// <summary>
            /// Copies only non-empty values, so the copy may lack keys that the source held as
            /// empty strings.
            /// </summary>
            public Log(Log fromLog)
            {
                _values.Clear();
                foreach (var item in fromLog._values)
                {
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        this.AddValue(item.Key, item.Value);
                    }
                }
            }

            /// <summary>
            /// Clears earlier values first; Add cannot clash because the dictionary is empty, but a
            /// null argument throws on Trim.
            /// </summary>
            public Log InitLog(string message, string method, string folder = "", string bookyear = "", string bookyearnum = "")
            {
                _values.Clear();
                _values.Add("message", message.Trim());
                _values.Add("method_name", method.Trim());
                _values.Add("folder_name", folder.Trim());
                _values.Add("bookyear_name", bookyear.Trim());
                _values.Add("bookyear_num", bookyearnum.Trim());
                return this;
            }

            public Log(string key, string value)
            {
                this.AddValue(key, value);
            }

            /// <summary>
            /// add a key/value in the values dictionnary
            /// </summary>
            public Log AddValue(string key, string value)
            {
                // Null becomes empty so Trim never throws; keys are trimmed, so "a " and "a" share
                // one entry.
                if (string.IsNullOrEmpty(value))
                {
                    value = "";
                }
                if (_values.ContainsKey(key.Trim()))
                {
                    _values[key.Trim()] = value.Trim();
                }
                else
                {
                    _values.Add(key.Trim(), value.Trim());
                }
                return this;
            }

            /// <summary>
            /// return the value associated with the key 
            /// </summary>
            public string GetValue(string key)
            {
                // A missing key returns an empty string, never null, so callers cannot tell absent
                // from empty.
                if (_values.ContainsKey(key.Trim()))
                {
                    return _values[key.Trim()];
                }
                else
                {
                    return "";
                }
            }

            public override string ToString()
            {
                JObject json = new JObject();
                foreach (var item in _values)
                {
                    // Empty values are left out, so InitLog with no folder emits no folder_name
                    // property.
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        json.Add(item.Key, item.Value);
                    }
                }
                return JsonConvert.SerializeObject(json);
            }
        }




        /// <summary>
        /// if the logger for this class not exists, its created
        /// </summary>
        protected static ILog Get<T>()
        {
            // The flag and the dictionary are static and unlocked, so the first calls from
            // separate threads may race.
            if (!isInitialized)
            {
                log4net.Config.XmlConfigurator.Configure();
                isInitialized = true;
            }
            if (false == _logs.ContainsKey(typeof(T)))
            {
                var logger = LogManager.GetLogger(typeof(T));
                _logs.Add(typeof(T), logger);
            }
            return _logs[typeof(T)];
        }

        /// <summary>
        /// method provided for class T to log a message at level Info
        /// </summary>
        public static void Info<T>(string log)
        {
            Get<T>().Info(log);
        }

        /// <summary>
        /// method provided for class T to log a message at level Debug
        /// </summary>
        public static void Debug<T>(string log)
        {
            Get<T>().Debug(log);
        }

        /// <summary>
        /// method provided for class T to log a message at level Error
        /// </summary>
        public static void Error<T>(string log)
        {
            Get<T>().Error(log);
        }

        /// <summary>
        /// method provided for class T to log a message at level Warning
        /// </summary>
        public static void Warn<T>(string log)
        {
            Get<T>().Warn(log);
        }

        /// <summary>
        /// method provided for class T to log a message at level Info
        /// </summary>
        public static void Info<T>(Log log)
        {
            // A null Log is silently ignored at every level instead of throwing.
            if (log != null)
            {
                Get<T>().Info(log.ToString());
            }
        }

        /// <summary>
        /// method provided for class T to log a message at level Debug
        /// </summary>
        public static void Debug<T>(Log log)
        {
            if (log != null)
            {
                Get<T>().Debug(log.ToString());
            }
        }

        /// <summary>
        /// method provided for class T to log a message at level Error
        /// </summary>
        public static void Error<T>(Log log)
        {
            if (log != null)
            {
                Get<T>().Error(log.ToString());
            }
        }

        /// <summary>
        /// method provided for class T to log a message at level Warning
        /// </summary>
        public static void Warn<T>(Log log)
        {
            if (log != null)
            {
                Get<T>().Warn(log.ToString());
            }
        }
    }
}
