using Melrovio.DallaTra.Util.Extensions;
using OSIsoft.AF.EventFrame;

namespace Melrovio.DallaTra.Service.Infrastructure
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
            return value == null || !value.IsGood ? 0 : value.ToString().ParseDouble();
        }
    }
}
