/*
 * Lists the time units daily, weekly and monthly, numbered 1 to 3.
 */
namespace Melrovio.DallaTra.Portal.Model
{
    public enum TimeMeasure
    { 
        Daily = 1,
        Weekly =2, 
        Monthly = 3
    }
}
