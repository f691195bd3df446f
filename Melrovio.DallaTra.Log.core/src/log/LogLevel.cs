/*
 * Severities that FWLogger maps to log4net calls by name; the declared order is not the order of
 * severity.
 */
namespace Melrovio.DallaTra.Log.core.log
{
    public enum LogLevel
    {
        WARNING,
        ERROR,
        FATAL,
        DEBUG,
        INFO
    }
}
