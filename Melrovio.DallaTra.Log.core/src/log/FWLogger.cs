/*
 * Process-wide wrapper around one log4net logger. getInstance builds it on first use with
 * double-checked locking, and the constructor configures log4net before getting the logger named
 * for this type. log maps each LogLevel to the matching log4net method and passes the exception
 * along only when one is given.
 */
using System;
using System.IO;
using System.Web;
using log4net;
using log4net.Config;

namespace Melrovio.DallaTra.Log.core.log
{
    internal class FWLogger
    {
        /// <summary>
        /// Guards creation only; logging calls take no lock.
        /// </summary>
        private static readonly Object m_Lock = new Object();
        
        private static FWLogger m_Instance;
        private ILog m_Log;

        private FWLogger()
        {
            // The relative file name resolves against the process's current directory, and
            // ConfigureAndWatch reloads the file when it changes. The parameterless Configure then
            // also reads the application's configuration file.
            XmlConfigurator.ConfigureAndWatch(new FileInfo("config.log4net.xml"));
            XmlConfigurator.Configure(); 
            m_Log = LogManager.GetLogger(typeof(FWLogger));
        }

        public static FWLogger getInstance()
        {
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    // Checked again inside the lock so that two threads which both saw null create
                    // only one instance.
                    if (m_Instance == null)
                    {
                        m_Instance = new FWLogger();
                    }
                }
            }

            return m_Instance;
        }

        public void log(string p_Msg, LogLevel p_LogLevel)
        {
            log(p_Msg, p_LogLevel, null);
        }

        public void log(string p_Msg, LogLevel p_LogLevel, Exception p_Exception)
        {
            // A value outside the five cases falls through the switch and logs nothing.
            switch (p_LogLevel)
            {
                case LogLevel.INFO:
                    if (p_Exception == null)
                    {
                        m_Log.Info(p_Msg);
                    }
                    else
                    {
                        m_Log.Info(p_Msg, p_Exception);
                    }
                    break;

                case LogLevel.DEBUG:
                    if (p_Exception == null)
                    {
                        m_Log.Debug(p_Msg);
                    }
                    else
                    {
                        m_Log.Debug(p_Msg, p_Exception);
                    }
                    break;

                case LogLevel.WARNING:
                    if (p_Exception == null)
                    {
                        m_Log.Warn(p_Msg);
                    }
                    else
                    {
                        m_Log.Warn(p_Msg, p_Exception);
                    }
                    break;
                case LogLevel.ERROR:
                    if (p_Exception == null)
                    {
                        m_Log.Error(p_Msg);
                    }
                    else
                    {
                        m_Log.Error(p_Msg, p_Exception);
                    }
                    break;
                case LogLevel.FATAL:
                    if (p_Exception == null)
                    {
                        m_Log.Fatal(p_Msg);
                    }
                    else
                    {
                        m_Log.Fatal(p_Msg, p_Exception);
                    }
                    break;
            }
        }
    }
}
