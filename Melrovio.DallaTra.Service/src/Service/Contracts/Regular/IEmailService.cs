/*
 * Declares email notifications: three sends built from an event frame and its attribute list, a
 * discipline-change send from a request plus attributes, a recipient lookup by identity name, and
 * a generic send with subject and body.
 */
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model.TableModel;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Service.Service.Contracts.Regular
{
    /// <summary>
    /// Interface de serviço de email.
    /// </summary>
    public interface IEmailService
    {
        void SendDetails(EventFrameAF eventFrame, List<AttributeAF> attributes);

        void SendFinishEventFrame(EventFrameAF eventFrame, List<AttributeAF> attributes);

        void SendPointInitial(EventFrameAF eventFrame, List<AttributeAF> attributes);

        void SendEmailWhenDisciplineChanges(Requests.Email.SendDisciplineChangeEmailRequest request,
            List<AttributeAF> attributes);

        /// <summary>
        /// Returns Email objects, the same type that SendEmail takes as its recipient list.
        /// </summary>
        List<Email> GetAvailableEmails(string identityName, string pointmentType = "Apontamento");

        void SendEmail(List<Email> emails, string subject, string body);
    }
}
