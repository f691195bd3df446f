/*
 * Accepts one Excel upload per request and passes it to IForecastWorksheetUploadService for
 * reading. The file must end in .xlsx and have a length above zero. Otherwise a PortalException
 * ends the request as a 400 carrying that exception's message. The service's boolean result
 * chooses between the plain success text and a success-with-exceptions text, and both are returned
 * with 200. Any other exception becomes a default error text, and both catches log at DEBUG with
 * the method name.
 */
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Util;
using System;
using System.IO;
using System.Web;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Controllers
{
    public class ForecastWorksheetUploadController : ApiController
    {
        private readonly IForecastWorksheetUploadService _uploadService;

        public ForecastWorksheetUploadController(IForecastWorksheetUploadService uploadService) 
        {
            _uploadService = uploadService;
        }
        [HttpPost]
        [ActionName("upload")]
        public IHttpActionResult UploadFile()
        {
            try
            {
                // Only the first file in the request is used; any further files are ignored.
                var file = HttpContext.Current.Request.Files.Count > 0 ? HttpContext.Current.Request.Files[0] : null;

                // The extension check ignores case, so a name ending in ".XLSX" is accepted. A
                // request with no file skips this check and fails below instead.
                if (file != null && !string.Equals(Path.GetExtension(file.FileName), ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    throw new PortalException(MessageException.OnlyXLSXExtensionAllowed);
                }

                bool hasException = false;
                string httpResponse = MessageException.DefaultHttpSuccessResponse;

                if (file != null && file.ContentLength > 0)
                {
                    // The return value only selects the success message, so a true result still
                    // ends in a 200 response.
                    hasException = _uploadService.ReadExcelFile(file);
                }
                else
                {
                    // For example, a request with no file, or a file whose ContentLength is 0,
                    // reaches this throw and gets the ExcelFileReading message as a 400.
                    throw new PortalException(MessageException.ExcelFileReading);
                }

                if (hasException)
                {
                    httpResponse = MessageException.SuccessUploadWithExceptions; 
                }

                return Ok(httpResponse);
            }
            catch (PortalException ex)
            {
                // Inside a catch, GetCurrentMethod still reports UploadFile, so the log names this
                // action.
                FWLog.DoLog(LogLevel.DEBUG, $"Erro no método {System.Reflection.MethodBase.GetCurrentMethod()}", ex);
                return this.BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.DEBUG, $"Erro no método {System.Reflection.MethodBase.GetCurrentMethod()}", ex);
                return this.BadRequest(MessageException.DefaultHttpErrorResponse);
            }
        }
    }
}
