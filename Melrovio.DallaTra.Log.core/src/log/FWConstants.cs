/*
 * Message keys held as public static strings, each equal to its own field name.
 */
namespace Melrovio.DallaTra.Log.core.log
{
    public class FWConstants
    {
        /// <summary>
        /// These are static fields, not const, so callers read their values at run time. If one is
        /// passed as a key to FWI18n.get and the server table has no entry for it, the key text
        /// itself comes back, for example "SESSION_EXPIRED".
        /// </summary>
        public static string MSG_ERROR_USER_OR_PASSWORD_INVALID = "MSG_ERROR_USER_OR_PASSWORD_INVALID";
		public static string MSG_ERROR_LOCALES_NOT_FOUND = "MSG_ERROR_LOCALES_NOT_FOUND";
		public static string USER_HAS_NO_PERMISSION = "USER_HAS_NO_PERMISSION";
		public static string METHOD_NOT_IMPLEMENTED = "METHOD_NOT_IMPLEMENTED";
		public static string ERROR_TRY_TO_START_LIST_PROXY = "ERROR_TRY_TO_START_LIST_PROXY";
		public static string ERROR_TRY_TO_START_PROXY = "ERROR_TRY_TO_START_PROXY";
		public static string ERROR_TRY_TO_START_ENTITY = "ERROR_TRY_TO_START_ENTITY";
		public static string OBJECT_NOT_FOUND = "OBJECT_NOT_FOUND";
		public static string PASSWORD_CAN_NOT_BE_NULL = "PASSWORD_CAN_NOT_BE_NULL";
		public static string WINDOWS_AUTHENTICATION_IS_NOT_CURRENTLY_IMPLEMENTED = "WINDOWS_AUTHENTICATION_IS_NOT_CURRENTLY_IMPLEMENTED";
		public static string USER_HAS_NO_PERMISSION_TO_MODIFY_THIS_PAGE = "USER_HAS_NO_PERMISSION_TO_MODIFY_THIS_PAGE";
		public static string INVALID_SESSION_TRY_TO_LOGIN_AGAIN = "INVALID_SESSION_TRY_TO_LOGIN_AGAIN";
		public static string USER_IS_ALREADY_LOGGED_IN = "USER_IS_ALREADY_LOGGED_IN";
		public static string ANOTHER_USER_SESSION_STARTED = "ANOTHER_USER_SESSION_STARTED";
		public static string SESSION_EXPIRED = "SESSION_EXPIRED";
		public static string FIELD_CANNOT_BE_NULL = "FIELD_CANNOT_BE_NULL";
    }
}
