using OSIsoft.AF.Time;
using System;

namespace Melrovio.DallaTra.Factory
{
    //A classe faz a conversão de AFTime para DateTime
    public class AFTimeFactory
    {
        /// <summary>
        /// Returns the local DateTime, or null when time equals the DateTime.MaxValue marker for a
        /// missing time.
        /// </summary>
        public static DateTime? ConvertToDateTime(AFTime time)
        {
            // The marker is detected by equality with DateTime.MaxValue cast to AFTime.
            if(!time.Equals((AFTime)DateTime.MaxValue))
            {
                return time.LocalTime;
            }
            return null;

        }
    }
}
