/*
 * Logging front end over FWLogger that has two roles. Each constructor that takes arguments goes
 * through init, which logs the message when it is not null and then always throws an FWException
 * carrying that message and cause, so building such an object logs and raises in one step. The
 * instance doLog overloads and the static DoLog overloads only write to the log. GetFullStackTrace
 * formats an exception chain as text.
 */
using System;
using Melrovio.DallaTra.Log.core.exception;

namespace Melrovio.DallaTra.Log.core.log
{
    public class FWLog
    {
        public FWLog()
        {
        }


        public FWLog(LogLevel p_LogLevel, String p_Message, Exception p_Exception)
        {
            init(p_LogLevel, p_Message, p_Exception);
        }

        public FWLog(LogLevel p_LogLevel, String p_Message)
        {
            init(p_LogLevel, p_Message, null);
        }

        /// <summary>
        /// p_Exception.Message is read before init runs, so a null exception throws
        /// NullReferenceException instead of FWException.
        /// </summary>
        public FWLog(LogLevel p_LogLevel, Exception p_Exception)
        {
            init(p_LogLevel, p_Exception.Message, p_Exception);
        }

        /// <summary>
        /// Constructors that take no level use WARNING.
        /// </summary>
        public FWLog(Exception p_Exception)
        {
            init(LogLevel.WARNING, p_Exception.Message, p_Exception);
        }

        public FWLog(String p_Message)
        {
            init(LogLevel.WARNING, p_Message, null);
        }

        public FWLog(String p_Message, Exception p_Exception)
        {
            init(LogLevel.WARNING, p_Message, p_Exception);
        }

        protected void init(LogLevel p_LogLevel, String p_Message, Exception p_Exception)
        {
            if (p_Message != null)
            {
                doLog(p_LogLevel, p_Message, p_Exception);
            }

            // This also runs when p_Message is null, so the exception is thrown with nothing
            // logged.
            throwException(p_Message, p_Exception);
        }

        protected void doLog(LogLevel p_LogLevel, String p_Message, Exception p_Exception)
        {
            FWLogger.getInstance().log(p_Message, p_LogLevel, p_Exception);
        }

        protected static void throwException(String p_Message, Exception p_InnerException)
        {
            throw new FWException(p_Message, p_InnerException);
        }

        public void doLog(LogLevel p_LogLevel, String p_Message)
        {
            doLog(p_LogLevel, p_Message, null);
        }

        public void doLog(string p_Message)
        {
            doLog(LogLevel.INFO, p_Message, null);
        }

        public static void DoLog(string p_Message, Exception exception)
        {
            // The cause is folded into the message text and null is passed on as the exception, so
            // the logger's own exception output is not used. A null exception argument throws
            // NullReferenceException here.
            String message = p_Message + ". \n Mensagem de erro: " + exception.Message + " \n StackTrace: " + exception.StackTrace;
            FWLogger.getInstance().log(message, LogLevel.INFO, null);
        }

        public static void DoLog(string p_Message)
        {
            FWLogger.getInstance().log(p_Message, LogLevel.INFO, null);
        }

        public static void DoLog(LogLevel p_LogLevel, string p_Message)
        {
            FWLogger.getInstance().log(p_Message, p_LogLevel, null);
        }

        public static void DoLog(LogLevel p_LogLevel, string p_Message, Exception exception)
        {
            // Same text format as the two-argument DoLog, written at the caller's level.
            String message = p_Message + ". \n Mensagem de erro: " + exception.Message + " \n StackTrace: " + exception.StackTrace;
            FWLogger.getInstance().log(message, p_LogLevel, null);
        }

        /// <summary>
        /// Recurses through InnerException. An outer error with one inner error gives the outer
        /// message and trace, a blank line, then the inner message and trace.
        /// </summary>
        public static String GetFullStackTrace(Exception p_Exception)
        {
            // Null yields an empty string, which also ends the recursion.
            if (p_Exception == null)
                return "";

            var log = p_Exception.Message + Environment.NewLine + p_Exception.StackTrace;

            if (p_Exception.InnerException != null)
                log += Environment.NewLine + Environment.NewLine + GetFullStackTrace(p_Exception.InnerException);

            return log;
        }
    }
}
