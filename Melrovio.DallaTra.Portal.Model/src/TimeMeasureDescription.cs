/*
 * Turns a TimeMeasure value into its Portuguese display label.
 */
namespace Melrovio.DallaTra.Portal.Model
{
    public static class TimeMeasureDescription
    {
        public static string Description(TimeMeasure timeMeasure)
        {
            switch (timeMeasure)
            {
                case TimeMeasure.Daily: return "Diário";
                case TimeMeasure.Weekly: return "Semanal";
                case TimeMeasure.Monthly: return "Mensal";
                // Any other value falls back to ToString, so an undefined 0 gives "0".
                default: return timeMeasure.ToString();
            }
        }
    }
}
