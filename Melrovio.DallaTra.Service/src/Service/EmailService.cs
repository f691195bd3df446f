/*
 * Sends HTML notification emails about event frames to the users of one security identity. Each
 * Send method reads area and discipline ids from AF attributes and loads both records by GUID. It
 * then builds an identity name from a configured prefix plus the two record names.
 * GetAvailableEmails turns that identity into AD email addresses, and SendEmail delivers the
 * message over SMTP using the settings the constructor loads. A setting that fails to load becomes
 * an empty string, so a missing value only shows up later, when SendEmail logs an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using System.Net.Mail;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Configuration.FileConfig;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Requests.Email;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.Enums;
using Melrovio.DallaTra.Configuration.AFConfig;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Implements IEmailService on top of TableService. The five EMAIL_ properties are its only
    /// shared state and are read only by SendEmail.
    /// </summary>
    public class EmailService : TableService, IEmailService
    {
        private readonly ISecurityService _securityService;
        public string EMAIL_FROM { get; set; }
        public string EMAIL_HOST { get; set; }
        public string EMAIL_PORT { get; set; }
        public string EMAIL_USER { get; set; }
        public string EMAIL_PASS { get; set; }

        /// <summary>
        /// Each setting is wrapped in TryExecute, so a failing lookup is logged and stored as ""
        /// instead of stopping construction. EMAIL_FROM and EMAIL_USER both come from "UserEmail",
        /// so the sender address is also the SMTP login.
        /// </summary>
        public EmailService(ISecurityService securityService)
        {
            EMAIL_FROM = TryExecute(() => ConfigFile.GetAppSetting("UserEmail"));
            EMAIL_USER = TryExecute(() => ConfigFile.GetAppSetting("UserEmail"));
            EMAIL_PASS = TryExecute(() => ConfigFile.GetAppSetting("PassEmail"));
            EMAIL_PORT = TryExecute(() => ConfigFile.GetAppSetting("MailPort"));
            EMAIL_HOST = TryExecute(() => ConfigFile.GetAppSetting("SMTPServer"));
            _securityService = securityService;
        }

        /// <summary>
        /// Announces the end of a detailed appointment. Any exception, including a
        /// NullReferenceException when an expected attribute is absent and FirstOrDefault returns
        /// null, is caught and logged as a warning, so the caller never sees a failure.
        /// </summary>
        public void SendDetails(EventFrameAF eventFrame, List<AttributeAF> attributes)
        {
            try
            {
                // The link is the configured base URL plus the event frame ID, e.g. base "X" and
                // ID 7 give "X/#/Events/edit/7".
                var eventFrameLink = string.Format("{0}/#/Events/edit/{1}", ConfigFile.GetAppSetting("URLSistema"), eventFrame.ID);
                var calcinador = AFConfig.Config.GetAppSetting("NameTemplateElementLine");
                var elementNameValue = eventFrame.Attributes.Where(x => x.Name == calcinador).FirstOrDefault().Value.ToString();
                // ValueReference holds the GUID text of the linked record and is parsed by
                // Guid.Parse below; a malformed value throws into the catch.
                var idArea = attributes.Where(x => x.Name == "Área").FirstOrDefault().ValueReference;
                var idDiscipline = attributes.Where(x => x.Name == AFConfig.Config.GetAppSetting("AttributeNameDiscipline")).FirstOrDefault().ValueReference;
                var pointmentType = "Apontamento Detalhado";
                var prefix = AFConfig.Config.GetAppSetting("PrefixNameIdentity");

                var area = new AreaService().GetById(Guid.Parse(idArea.ToString()));
                var discipline = new DisciplineService().GetById(Guid.Parse(idDiscipline.ToString()));
                // The identity name must match the security identity exactly, e.g. prefix "P",
                // area "North", discipline "Mech" give "P - North Mech".
                var identityName = $"{prefix} - {area.Name} {discipline.Name}";


                // The second argument only changes the wording of GetAvailableEmails' log lines,
                // not which addresses are returned.
                var emailsToSend = GetAvailableEmails(identityName, "Apontamento Inicial");

                // SendEmail is called only with at least one recipient; otherwise a log line
                // records that nobody was notified.
                if (emailsToSend.Count > 0)
                {
                    var eventFrameName = eventFrame.Attributes.Where(x => x.Name == AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")).FirstOrDefault().Value.ToString();


                    string body = $"O {pointmentType} do evento {eventFrameName} foi finalizado e direcionado a Disciplina " +
                        $"{discipline?.Name}" +
                        $" da área {area?.Name}" +
                        $" <a href='{eventFrameLink}'>Link do Evento</a><br/>" +
                        $"Por favor, não responda este e-mail.";
                        

                    SendEmail(emailsToSend, $"SGP Hidrato - {pointmentType} Finalizado do Evento {eventFrameName}", body);
                }
                else
                {
                    FWLog.DoLog($"Nenhum email do {pointmentType} foi enviado por falta de permissão ou porque não foi possível recuperar o usuário do AD através dos emails");
                }
            }
            catch (Exception)
            {
                FWLog.DoLog(LogLevel.WARNING, $"Não foi possível enviar o email");
            }

        }

        /// <summary>
        /// Does the same lookups and sends the same message as SendDetails, but without a try
        /// block. A missing attribute, unknown GUID or failed lookup therefore reaches the caller;
        /// only SMTP errors are absorbed inside SendEmail.
        /// </summary>
        public void SendFinishEventFrame(EventFrameAF eventFrame, List<AttributeAF> attributes)
        {

            var eventFrameLink = string.Format("{0}/#/Events/edit/{1}", ConfigFile.GetAppSetting("URLSistema"), eventFrame.ID);
            var calcinador = AFConfig.Config.GetAppSetting("NameTemplateElementLine");
            // The element attribute is looked up in the attributes list, not in
            // eventFrame.Attributes, and throws if it is absent there.
            var elementNameValue = attributes.Where(x => x.Name == calcinador).FirstOrDefault().Value.ToString();
            var idArea = attributes.Where(x => x.Name == "Área").FirstOrDefault().ValueReference;
            var idDiscipline = attributes.Where(x => x.Name == AFConfig.Config.GetAppSetting("AttributeNameDiscipline")).FirstOrDefault().ValueReference;
            var pointmentType = "Apontamento Detalhado";
            var prefix = AFConfig.Config.GetAppSetting("PrefixNameIdentity");




            var area = new AreaService().GetById(Guid.Parse(idArea.ToString()));
            var discipline = new DisciplineService().GetById(Guid.Parse(idDiscipline.ToString()));
            var identityName = $"{prefix} - {area.Name} {discipline.Name}";
            var emailsToSend = GetAvailableEmails(identityName, "Apontamento Inicial");

            if (emailsToSend.Count > 0)
            {

                // The event number shown in the subject comes from the event frame's own
                // attributes, while area and discipline come from the passed list.
                var eventFrameName = eventFrame.Attributes.Where(x => x.Name ==
                                   AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")).FirstOrDefault().Value.ToString();

                string body = $"O {pointmentType} do evento {eventFrameName} foi finalizado e direcionado a Disciplina " +
                    $"{discipline?.Name}" +
                    $" da área {area?.Name}" +
                    $" <a href='{eventFrameLink}'>Link do Evento</a><br/>" +
                    $"Por favor, não responda este e-mail.";
                SendEmail(emailsToSend, $"SGP Hidrato - {pointmentType} Finalizado do Evento {eventFrameName}", body);

            }
            else { FWLog.DoLog($"Nenhum email do {pointmentType} foi enviado por falta de permissão ou porque não foi possível recuperar o usuário do AD através dos emails"); }

        }

        /// <summary>
        /// Notifies the identity's users that the initial appointment is finished. Unlike the
        /// detailed variants, area and discipline are read from eventFrame.Attributes, and the
        /// attributes parameter is not read. Failures are logged as warnings with the exception
        /// message only.
        /// </summary>
        public void SendPointInitial(EventFrameAF eventFrame, List<AttributeAF> attributes)
        {
            try
            {
                var eventFrameLink = string.Format("{0}/#/Events/edit/{1}", ConfigFile.GetAppSetting("URLSistema"), eventFrame.ID);
                var idArea = eventFrame.Attributes.Where(x => x.Name == "Área").FirstOrDefault().ValueReference;
                var idDiscipline = eventFrame.Attributes.Where(x => x.Name == AFConfig.Config.GetAppSetting("AttributeNameDiscipline")).FirstOrDefault().ValueReference;
                var pointmentType = "Apontamento Inicial";
                var prefix = AFConfig.Config.GetAppSetting("PrefixNameIdentity");


                var area = new AreaService().GetById(Guid.Parse(idArea.ToString()));
                var discipline = new DisciplineService().GetById(Guid.Parse(idDiscipline.ToString()));
                var identityName = $"{prefix} - {area.Name} {discipline.Name}";
                // Here the appointment type passed to GetAvailableEmails matches the one in the
                // message.
                var emailsToSend = GetAvailableEmails(identityName, pointmentType);

                if (emailsToSend.Count > 0)
                {
                    // The null-conditional chain makes a missing sequence attribute produce an
                    // empty event name in the subject instead of an exception.
                    var eventFrameName = eventFrame?.Attributes?.Find(x => x.Name == AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame"))?.Value?.ToString();
                        

                    string body = $"O {pointmentType} do evento {eventFrameName} foi finalizado e direcionado a Disciplina " +
                        $"{discipline?.Name}" +
                        $" da área {area?.Name}" +
                        $" <a href='{eventFrameLink}'>Link do Evento</a>" +
                        $"<br/>Por favor, não responda este e-mail.";

                    SendEmail(emailsToSend, $"SGP Hidrato - Apontamento Inicial Finalizado do Evento {eventFrameName}", body);
                }
                else { FWLog.DoLog($"Nenhum email do {pointmentType} foi enviado porque não foi possível localizar os usuários da identidade "); }
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.WARNING, ex.Message);
            }
        }

        /// <summary>
        /// Tells the identity's users that the shift engineer moved an event to another discipline.
        /// request.Discipline is the previous discipline name; the new one is resolved from the
        /// attributes. There is no try block, so lookup errors propagate to the caller.
        /// </summary>
        public void SendEmailWhenDisciplineChanges(SendDisciplineChangeEmailRequest request, List<AttributeAF> attributes)
        {
            var eventFrameLink = string.Format("{0}/#/Events/edit/{1}", ConfigFile.GetAppSetting("URLSistema"), request.EventFrame.ID);
            var calcinador = AFConfig.Config.GetAppSetting("NameTemplateElementLine");
            var elementNameValue = attributes.Where(x => x.Name == calcinador).FirstOrDefault().Value.ToString();
            var idArea = attributes.Where(x => x.Name == "Área").FirstOrDefault().ValueReference;
            // Each of these descriptive values may be null if the attribute exists without a
            // value. HtmlText renders null as empty text, but a missing attribute throws.
            var line = attributes.Where(x => x.Name == "Linha").FirstOrDefault().Value;
            var evnt = attributes.Where(x => x.Name == "Evento").FirstOrDefault().Value;
            var equipment = attributes.Where(x => x.Name == "Equipamento").FirstOrDefault().Value;
            var subArea = attributes.Where(x => x.Name == "Subárea").FirstOrDefault().Value;
            var linkFca = attributes.Where(x => x.Name == "Link FCA").FirstOrDefault().Value;
            var observation = attributes.Where(x => x.Name == "Observações").FirstOrDefault().Value;
            var idDiscipline = attributes.Where(x => x.Name == AFConfig.Config.GetAppSetting("AttributeNameDiscipline")).FirstOrDefault().ValueReference;
            var pointmentType = "Apontamento Detalhado";
            var prefix = AFConfig.Config.GetAppSetting("PrefixNameIdentity");


            var area = new AreaService().GetById(Guid.Parse(idArea.ToString()));
            var discipline = new DisciplineService().GetById(Guid.Parse(idDiscipline.ToString()));
            // The user named in the message as the engineer who made the change is the one the
            // security service reports as current.
            var currentUser = _securityService.GetCurrentUserName();
            var identityName = $"{prefix} - {area.Name} {discipline.Name}";
            var emailsToSend = GetAvailableEmails(identityName, "Apontamento Inicial");
            var equipmentString = $"Relacionado a Equipamento: Não <br/>";


            // An equipment value switches the line from "Não" to "Sim" and appends the encoded
            // equipment name.
            if (equipment != null)
            {
                equipmentString = $"Relacionado a Equipamento: Sim <br/> &nbsp &nbsp Equipamento: {HtmlText(equipment)}";
            }

            if (emailsToSend.Count > 0)
            {
                var eventFrameName = request.EventFrame.Attributes.Where(x => x.Name == AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")).FirstOrDefault().Value.ToString();

                // All values that come from data are passed through HtmlText, so characters such
                // as < or & appear as text in the HTML body instead of being read as markup.
                var body = $"O {pointmentType} do evento {HtmlText(eventFrameName)} foi modificado pelo engenheiro de turno {HtmlText(currentUser)} e a disciplina {HtmlText(request.Discipline)} foi modificada para a disciplina {HtmlText(discipline?.Name)}" +
                    $" da área {HtmlText(area?.Name)} <a href='{eventFrameLink} '>Link do Evento</a>. <br/>" +
                    $" <br/>&nbsp Detalhe do Evento: <br/>" +
                    $"&nbsp &nbsp Linha: {HtmlText(line)} <br/>" +
                    $"&nbsp &nbsp Evento: {HtmlText(evnt)} <br/>" +
                    $"&nbsp &nbsp {equipmentString} <br/>" +
                    $"&nbsp &nbsp Área: {HtmlText(area.Name)} <br/>" +
                    $"&nbsp &nbsp Sub-área: {HtmlText(subArea)} <br/>" +
                    $"&nbsp &nbsp Disciplina: {HtmlText(discipline?.Name)} <br/>" +
                    $"&nbsp &nbsp Link FCA: {HtmlText(linkFca)} <br/>" +
                    $"&nbsp &nbsp Observações: {HtmlText(observation)} <br/> <br/>" +
                    $"Por favor, não responda este e-mail.";

                SendEmail(emailsToSend, $"SGP Hidrato - Modificação de disciplina feita pelo Engenheiro de turno - Evento {eventFrameName}", body);

            }
            else { FWLog.DoLog($"Nenhum email do {pointmentType} foi enviado por falta de permissão ou porque não foi possível recuperar o usuário do AD através dos emails"); }
        }

        /// <summary>
        /// Only the first identity returned for the name is used. If nothing is found, or it has no
        /// users, the list is empty. Users without a usable AD email are logged and skipped, so the
        /// result can be shorter than the user list.
        /// </summary>
        public List<Email> GetAvailableEmails(string identityName, string pointmentType = "Apontamento")
        {
            var emailsToSend = new List<Email>();
            var securityIdentityList = _securityService.GetSecurityIdentitiesWithUserNames(identityName);
            var securityIdentity = securityIdentityList.FirstOrDefault();

            securityIdentity?.Users?.ForEach(x =>
            {
                // The login is the part after the backslash, e.g. "DOMAIN\name" gives "name". A
                // display name with no backslash makes the index throw, and that exception leaves
                // this method.
                var usuario = _securityService.GetUserFromAD(x.AccountDisplayName.Split('\\')[1], ADSearch.Login);
                if (!string.IsNullOrWhiteSpace(usuario?.Email))
                    emailsToSend.Add(new Email { UserName = usuario.UserName, TextEmail = usuario.Email });
                else
                    FWLog.DoLog($"Não foi possível enviar o {pointmentType} para o usuário {x.AccountDisplayName}, pois não foi possível localizar este usuário no AD");

            });

            return emailsToSend;
        }

        /// <summary>
        /// Both errors that come from building the message and errors from the SMTP exchange are
        /// caught and logged, so callers cannot tell whether delivery succeeded.
        /// </summary>
        public void SendEmail(List<Email> emails, string subject, string body)
        {
            try
            {
                using MailMessage mail = new MailMessage();

                // Every address goes on the To line, so recipients can see one another. An address
                // that MailAddress cannot parse throws and aborts the whole message in the outer
                // catch.
                foreach (var email in emails)
                {
                    mail.To.Add(email.TextEmail);
                }

                // An empty EMAIL_FROM, left by a failed constructor lookup, makes MailAddress
                // throw before any SMTP contact.
                mail.From = new MailAddress(EMAIL_FROM);
                mail.Subject = subject;
                mail.Body = body;
                // The bodies built by the Send methods contain anchors, line breaks and &nbsp,
                // which only render when the body is sent as HTML.
                mail.IsBodyHtml = true;

                FWLog.DoLog(LogLevel.INFO, $"Envio de Email - \"{subject}\" configurado");

                try
                {
                    FWLog.DoLog(LogLevel.INFO, $"Envio de Email - \"{subject}\" - Tentando enviar e-mail");
                    using (SmtpClient smtp = new SmtpClient())
                    {
                        smtp.Credentials = new System.Net.NetworkCredential { UserName = EMAIL_USER, Password = EMAIL_PASS };
                        smtp.Host = EMAIL_HOST;
                        // An empty or non-numeric port makes int.Parse throw a FormatException
                        // here, which the inner catch logs like any send failure.
                        smtp.Port = int.Parse(EMAIL_PORT);
                        smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtp.Send(mail);
                        FWLog.DoLog(LogLevel.INFO, $"Envio de Email - \"{subject}\" - Email enviado");
                    }
                }
                catch (Exception ex2)
                {
                    FWLog.DoLog(LogLevel.INFO, $"Envio de Email - \"{subject}\" - Erro ao enviar email");
                    FWLog.DoLog(LogLevel.ERROR, FWLog.GetFullStackTrace(ex2));
                }
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, $"Envio de Email - \"{subject}\" - Erro ao enviar email");
                FWLog.DoLog(LogLevel.ERROR, FWLog.GetFullStackTrace(ex));
            }
        }

        /// <summary>
        /// Null becomes null, which string interpolation renders as nothing; other values are
        /// converted with ToString and then HTML-encoded, e.g. "&lt;b&gt;" becomes
        /// "&amp;lt;b&amp;gt;".
        /// </summary>
        private static string HtmlText(object value)
        {
            return System.Net.WebUtility.HtmlEncode(value?.ToString());
        }

        public delegate string CodeBlock();
        /// <summary>
        /// Runs a settings lookup and turns any exception into a logged message plus an empty
        /// string, so callers always get a string back.
        /// </summary>
        private string TryExecute(CodeBlock codeBlock)
        {
            try
            {
                return codeBlock();
            }
            catch (Exception e)
            {
                FWLog.DoLog($"{e.Message} {e.StackTrace}");
                return "";
            }
        }
    }
}
