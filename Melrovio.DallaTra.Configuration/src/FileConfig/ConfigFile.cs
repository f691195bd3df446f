using Melrovio.DallaTra.Configuration.ConnectionAF;
using Melrovio.DallaTra.Log.core.log;
using System;
using System.Configuration;

namespace Melrovio.DallaTra.Configuration.FileConfig
{
    /// <summary>
    /// Reads required settings from the application config file.
    /// </summary>
    public class ConfigFile
    {
        

        #region Methods
        
        /// <summary>
        /// look for the key in the config file
        /// </summary>
        /// <param name="key"></param>
        /// <returns>the value in the config file if is not empty</returns>
        public static string GetAppSetting(string key)
        {
            // A missing key and a blank value are treated alike, so every setting read this way is
            // mandatory.
            string value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrWhiteSpace(value))
                throw new Exception("The field " + key + " in the config file is not valid");

            return value;
        }
        #endregion
    }
}
