/*
 * Carries a start and an end time, as strings, for a sequential ID request.
 */
namespace Melrovio.DallaTra.Portal.Model.RequestModel
{
    public class RequestSequentialID
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
