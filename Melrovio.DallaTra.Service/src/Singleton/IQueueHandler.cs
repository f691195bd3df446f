using Melrovio.DallaTra.Portal.Model.RequestModel;

namespace Melrovio.DallaTra.Service.Singleton
{
    /// <summary>
    /// Interface para processamento de fila.
    /// </summary>
    public interface IQueueHandler
    {
        /// <summary>
        /// Starts the background check of the queue.
        /// </summary>
        void StartCheckingQueue();
    }
}
