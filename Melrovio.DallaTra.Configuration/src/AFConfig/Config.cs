using Melrovio.DallaTra.Log.core.log;
using System;

namespace Melrovio.DallaTra.Configuration.AFConfig
{
    /// <summary>
    /// Reads settings from the configuration table, logging and returning null instead of throwing.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// look for the key in the config table
        /// </summary>
        /// <param name="key"></param>
        /// <returns>the value in the config table if is not empty</returns>
        public static string GetAppSetting(string key)
        {
            // Any failure, including the database connection or a missing table, is logged and
            // becomes null, so a null result does not mean only that the key is absent.
            try
            {
                string value = ConfigurationManagerPortal.GetAppSettings(key);
                // An empty or whitespace value counts as missing.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new Exception("The field " + key + " in the config table is not valid");
                }
                return value;
            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return null;
            }
        }
    }
}
