/*
 * Wraps a result of type T for a timed event. It holds a start time, an optional end time, a
 * status with its Portuguese label, a message and the data.
 */
using System;

namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    using Melrovio.DallaTra.Enum;

    public class ResponseEvent<T>
    {
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Nullable, so an event can be reported before it has an end.
        /// </summary>
        public DateTime? EndTime { get;  set; }
        public Enums.StatusResponse Status { get; set; }
        public string StatusName
        {
            get
            {
                switch (this.Status)
                {
                    case Enums.StatusResponse.Error:
                        return "Erro";
                    case Enums.StatusResponse.Ok:
                        return "Sucesso!";
                    case Enums.StatusResponse.Warning:
                        return "Alerta";
                    case Enums.StatusResponse.Info:
                        return "Info";
                    default:
                        // Any unlisted status gives an empty label.
                        return string.Empty;
                }
            }
        }

        public string Message { get; set; }

        public T Data { get; set; }
    }
}
