/*
 * Selects which properties file and table FWI18n.buildI18n fills.
 */
namespace Melrovio.DallaTra.Log.core.locale
{
    public enum FWI18nType
    {
        CLIENT,
        HELP,
        SERVER
    }
}
