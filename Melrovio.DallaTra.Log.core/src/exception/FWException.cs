/*
 * Exception type that FWLog builds around a logged message and its optional cause before throwing
 * it.
 */
using System;

namespace Melrovio.DallaTra.Log.core.exception
{
    public class FWException : Exception
    {
        public FWException()
        {
        }

        public FWException( string p_Message )
            : base( p_Message )
        {
        }

        public FWException( string p_Message, Exception p_InnerException )
            : base( p_Message, p_InnerException )
        {
        }
    }
}
