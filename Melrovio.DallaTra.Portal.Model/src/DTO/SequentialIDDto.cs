/*
 * Carries a start and an end time, as strings, for a sequential ID request.
 */
namespace Melrovio.DallaTra.Portal.Model.DTO
{
    public class SequentialIDDto
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
