/*
 * Sends a notification email when a discipline changes on an event frame. The action first loads
 * the event frame named in the request to read its attributes, then hands the request and those
 * attributes to the email service. Any exception is logged and its message returned in a 400,
 * including one raised by a request that lacks an EventFrame.
 */
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Service.Requests.Email;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using System;
using System.Web.Http;
using static Melrovio.DallaTra.Enum.Enums;
using Melrovio.DallaTra.Portal.Model.EntityModel;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class EmailController : ApiController
    {
        private readonly IEmailService _emailService;
        private readonly IEventFrameService _eventFrameService;


        public EmailController(IEmailService emailService, IEventFrameService eventFrameService)
        {
            _emailService = emailService;
            _eventFrameService = eventFrameService;
        }

        [HttpPost, ActionName("sendEmailWhenDisciplineChanges")]
        public IHttpActionResult SendEmailWhenDisciplineChanges(SendDisciplineChangeEmailRequest request)
        {
            try
            {

                // The lookup runs before sending, so if it fails no email goes out.
                var attributesEf = _eventFrameService.GetEventFrameAFByID(request.EventFrame.ID).Attributes;
                _emailService.SendEmailWhenDisciplineChanges(request, attributesEf);

                var response = new ResponseEvent<string>
                {
                    Status = StatusResponse.Ok,
                    Message = "Email enviado com sucesso!"
                };

                return Json(response);

            }
            catch (Exception e)
            {
                FWLog.DoLog(LogLevel.ERROR, e.Message);
                return BadRequest(e.Message);
            }
        }

    }
}
