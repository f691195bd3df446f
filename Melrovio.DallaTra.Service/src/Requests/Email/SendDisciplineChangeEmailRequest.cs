using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.Requests.Email
{
    /// <summary>
    /// Plain data holder; nothing here requires either property to be set.
    /// </summary>
    public class SendDisciplineChangeEmailRequest
    {
        /// <summary>
        /// Event moved to another discipline
        /// </summary>
        public EventFrameAF EventFrame { get; set; }

        /// <summary>
        /// New code discipline
        /// </summary>
        public string Discipline { get; set; }
    }
}
