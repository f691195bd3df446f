namespace Melrovio.DallaTra.Portal.Model
{
    /// <summary>
    /// Time bucket size for charts; values start at 1, so 0 is not a named member.
    /// </summary>
    public enum TimeMeasure
    { 
        Daily = 1,
        Weekly =2, 
        Monthly = 3,
        // Names the chart service reads, each sharing the value of its bucket size.
        DAY = Daily,
        WEEK = Weekly,
        MONTH = Monthly
    }
}
