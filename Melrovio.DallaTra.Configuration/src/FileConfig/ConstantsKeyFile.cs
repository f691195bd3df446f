/*
 * Names of appSettings entries that ConfigFile.GetAppSetting reads, throwing when an entry is
 * missing or blank. The lookup uses the string value, so DatabaseName reads DatabaseAF and System
 * reads Sistema.
 */
namespace Melrovio.DallaTra.Configuration.FileConfig
{
    public class ConstantsKeyFile
    {
        /// <summary>
        /// If reading either UserNameAF or UserPasswordAF throws, Connection builds no credential
        /// and ConnectPISystem makes no connect call.
        /// </summary>
        public const string UserNameAF = "UserNameAF";
        public const string UserPasswordAF = "UserPasswordAF";
        public const string DatabaseName = "DatabaseAF";
        public const string ServerName = "ServerAF";
        /// <summary>
        /// TableConfigAF, ColumnKeyAF and ColumnValueAF name the AF table and its key and value
        /// columns, which TableConfigurationAF reads.
        /// </summary>
        public const string TableConfigName = "TableConfigAF";
        public const string ColumnKeyName = "ColumnKeyAF";
        public const string ColumnValueName = "ColumnValueAF";
        public const string SapApiRestNoteUrl = "SapApiRestNoteUrl";
        public const string SapApiRestNoteUser = "SapApiRestNoteUser";
        public const string SapApiRestNotePassword = "SapApiRestNotePassword";
        public const string System = "Sistema";
        public const string URLSystem = "URLSistema";
        public const string URLApplication = "URLApplication";
        public const string SMTPServer = "SMTPServer";
        public const string MailPort = "MailPort";
        public const string UserEmail = "UserEmail";
        public const string PassEmail = "PassEmail";
        public const string StartTimeIDSequential = "StartTimeIDSequential";
        public const string EndTimeIDSequential = "EndTimeIDSequential";
        public const string SequentialIdTime = "SequentialIdTime";
        public const string DomainName = "DomainName";
    }
}
