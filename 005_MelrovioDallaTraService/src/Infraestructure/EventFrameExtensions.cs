using System.Globalization;
using OSIsoft.AF.EventFrame;

namespace Melrovio.DallaTra.Service.Infraestructure
{
    public static class EventFrameExtensions
    {
        /// <summary>
        /// The event's sequential ID as a number for sorting ("12" before "12.1" before "13"); a
        /// missing or unreadable value counts as 0.
        /// </summary>
        public static double GetIdAttributeValue(this AFEventFrame eventFrame, string attributeName)
        {
            var value = eventFrame.Attributes[attributeName]?.GetValue();
            if (value == null || !value.IsGood)
            {
                return 0;
            }

            double.TryParse(value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double id);
            return id;
        }
    }
}
