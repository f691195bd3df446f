namespace Melrovio.DallaTra.Portal.Model.DTO
{
    public class SenquentialIDDto
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
