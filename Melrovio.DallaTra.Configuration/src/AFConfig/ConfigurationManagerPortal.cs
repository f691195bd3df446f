/*
 * Passes a key to the configuration table singleton's AppSetting, which upper-cases it and returns
 * null when absent.
 */
using Melrovio.VelriRen.Portal.Configuration.AFConfig;

namespace Melrovio.DallaTra.Configuration.AFConfig
{
    public class ConfigurationManagerPortal
    {
        public static string GetAppSettings(string key)
        {
            return TableConfigurationAF.GetInstance().AppSetting(key);
        }
    }
}
