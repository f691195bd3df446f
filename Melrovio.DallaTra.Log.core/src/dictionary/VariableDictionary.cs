/*
 * Constant values grouped under one nested struct: a session-error message, two status words,
 * single-letter active and inactive codes, and integer codes for automatic versus manual.
 */
namespace Melrovio.DallaTra.Log.dictionary
{
    public class VariableDictionary
    {
        public struct VARIABLE_NAMES
        {
            // SESSION
            public const string INVALID_SESSION_TRY_TO_LOGIN_AGAIN = "Sessão Inválida - tente logar novamente";

            public const string INACTIVATED = "INACTIVATED";

            public const string DELETED = "DELETED";

            public const string ACTIVE = "A";
            public const string INACTIVE = "I";
            public const int AUTOMATIC = 0;
            public const int MANUAL = 1;
        }
    }
}
