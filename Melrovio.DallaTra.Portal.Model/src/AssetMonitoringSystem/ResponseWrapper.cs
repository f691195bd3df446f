namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    using Melrovio.DallaTra.Enum;

    /// <summary>
    /// A successful envelope around data.
    /// </summary>
    public class ResponseWrapper<T> : Response<T>
    {
        public ResponseWrapper(T data)
        {
            Status = Enums.StatusResponse.Ok;
            Data = data;
        }
    }
}
