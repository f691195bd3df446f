/*
 * Starts a background thread that calls UpdateSequentialIds on the event frame service every two
 * seconds, for as long as the process runs. Exceptions are logged at ERROR with their stack trace,
 * and the loop carries on. Because the thread is marked as background, it does not keep the
 * process alive.
 */
using System;
using System.Threading;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;

namespace Melrovio.DallaTra.Service.Singleton
{
    public sealed class QueueHandler : IQueueHandler
    {
        private readonly IEventFrameService _eventFrameService;

        public QueueHandler(IEventFrameService eventFrameService)
        {
            _eventFrameService = eventFrameService;
        }

        public void StartCheckingQueue()
        {
            // Each call starts one more polling thread.
            Thread thread = new Thread(CheckForEmptyIds) { IsBackground = true };
            thread.Start();
        }

        private void CheckForEmptyIds()
        {
            while (true)
            {
                Thread.Sleep(2000);
                try
                {
                    _eventFrameService.UpdateSequentialIds();
                }
                catch (Exception ex)
                {
                    FWLog.DoLog(LogLevel.ERROR, "Erro ao executar o método QueueHandler.CheckForEmptyIds. " + ex.Message + ". " + ex.StackTrace);
                }
            }
        }
    }
}
