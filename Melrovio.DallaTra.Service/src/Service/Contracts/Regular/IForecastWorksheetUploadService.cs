using System.Web;

namespace Melrovio.DallaTra.Service.Service.Contracts.Regular
{
    /// <summary>
    /// Serviço de importação da ficha de previsão.
    /// </summary>
    public interface IForecastWorksheetUploadService
    {
        /// <summary>
        /// Lê o excel para importar o arquivo 
        /// </summary>
        /// <param name="file">Recebe o arquivo </param>
        bool ReadExcelFile(HttpPostedFile file);
    }
}
