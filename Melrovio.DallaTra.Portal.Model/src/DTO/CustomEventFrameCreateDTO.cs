/*
 * Carries the input for creating an event frame: start and end times as strings, an offset, a
 * template name and an equipment name.
 */
using OSIsoft.AF.Asset;
using System.ComponentModel.DataAnnotations;

namespace Melrovio.DallaTra.Portal.Model.DTO
{
    public sealed class CustomEventFrameCreateDTO
    {
        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public double Offset { get; set; }

        public string TemplateName { get; set; }

        public string Equipment { get; set; }
    }
}
