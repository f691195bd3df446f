using Melrovio.DallaTra.Configuration.FileConfig;
using OSIsoft.AF;
using OSIsoft.AF.PI;
using System;
using System.Net;
using System.Web;

namespace Melrovio.DallaTra.Configuration.ConnectionAF
{
    /// <summary>
    /// Connects to the asset server and database named in the config file; connections are cached
    /// per web request, not across requests.
    /// </summary>
    public class Connection
    {
        #region Constants context key names
        private const string ContextKeyAFDatabase = "ContextManager.Context.AFDatabase";
        private const string ContextKeyPISystem = "ContextManager.Context.PISystem";
        #endregion



        #region Instance and methods
        /// <summary>
        /// Singleton method for retrieve instance class
        ///     Thread safe instance lock in constructor
        /// </summary>
        private static Connection instance = null;
        /// <summary>
        /// Thread safe instance class
        /// </summary>
        public static Connection Instance
        {
            get
            {
                // Double-checked locking so that only one Connection is created when several
                // threads arrive together.
                if (instance == null)
                {
                    lock (typeof(Connection))
                    {
                        if (instance == null)
                        {
                            instance = new Connection();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Private contructor
        /// </summary>
        private Connection()
        {
            
        }
        #endregion

        #region Methods

        /// <summary>
        /// Check if ASP or not Web Context, with a valid PISystem connection retrieve Database
        /// </summary>
        /// <returns></returns>
        public AFDatabase GetDatabaseAF()
        {
            // Within a request the database is looked up once and reused; outside a request each
            // call opens it again.
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.Items[ContextKeyAFDatabase] == null)
                {
                    PISystem ps = GetPISystem();

                    string nameDatabaseAF = ConfigFile.GetAppSetting(ConstantsKeyFile.DatabaseName);
                    AFDatabase db = ps.Databases[nameDatabaseAF];
                    if (db == null)
                        throw new Exception(string.Format("The database {0} not found in server {1}",
                            nameDatabaseAF, ps));
                    // Refresh reloads the database from the server before it is cached for the
                    // request.
                    db.Refresh();
                    HttpContext.Current.Items[ContextKeyAFDatabase] = db;
                }
                return (AFDatabase)HttpContext.Current.Items[ContextKeyAFDatabase];
            }
            else
            {
                PISystem ps = GetPISystem();

                string nameDatabaseAF = ConfigFile.GetAppSetting(ConstantsKeyFile.DatabaseName);
                AFDatabase db = ps.Databases[nameDatabaseAF];
                if (db == null)
                    throw new Exception(string.Format("The database {0} not found in server {1}",
                        nameDatabaseAF, ps));
                db.Refresh();

                return db;

            }
        }

        /// <summary>
        /// Check if ASP or not Web Context, retrieve PISystem
        /// 
        /// First verify if already connected
        /// if not connected try connect
        /// if connect not succeded try connect as windows user running
        /// 
        /// </summary>
        /// <returns></returns>
        public PISystem GetPISystem()
        {
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.Items[ContextKeyPISystem] == null)
                {
                    // Server names are resolved from the known-systems list, so a server absent
                    // from that list gives null and throws below.
                    PISystems pss = new PISystems();

                    string serverName = ConfigFile.GetAppSetting(ConstantsKeyFile.ServerName);
                    PISystem ps = pss[serverName];
                    if (ps == null)
                        throw new Exception("The Server " + serverName + " not found");

                    // The system is connected before it is cached, so later calls in the same
                    // request reuse the open connection.
                    ConnectPISystem(ps);

                    HttpContext.Current.Items[ContextKeyPISystem] = ps;
                }
                return (PISystem)HttpContext.Current.Items[ContextKeyPISystem];
            }
            else
            {
                // Connect to PI asset framework
                PISystems pss = new PISystems();

                string serverName = ConfigFile.GetAppSetting(ConstantsKeyFile.ServerName);
                PISystem ps = pss[serverName];
                if (ps == null)
                    throw new Exception("The Server " + serverName + " not found");

                ConnectPISystem(ps);

                return ps;
            }
        }

        /// <summary>
        /// Connects with the configured credentials and falls back to the process identity if that
        /// connection throws.
        /// </summary>
        private void ConnectPISystem(PISystem piSystem)
        {
            NetworkCredential networkCredential = GetUserConnectToPI();
            // With no credentials nothing is connected here, and the connection is left to the
            // asset SDK on first use.
            if (networkCredential != null)
            {
                PIServers pis = new PIServers();
                // Reading DefaultPIServer only touches the property; the result is discarded.
                _ = pis.DefaultPIServer;
                // Connect to PI asset framework
                try
                {
                    // Skipping an already connected system avoids connecting twice when the
                    // PISystem object is shared.
                    if (!piSystem.ConnectionInfo.IsConnected)
                        piSystem.Connect(networkCredential);
                }
                catch (Exception)
                {
                    piSystem.Connect();
                }
            }
        }

        /// <summary>
        /// Load user and password from config file, for connect to PI AF with a user.
        /// If not sucess, NetworkCredential Null (Connect with user running process)
        /// </summary>
        /// <returns></returns>
        private NetworkCredential GetUserConnectToPI()
        {
            // GetAppSetting throws on a missing or blank value, which turns into null here, so
            // both user and password must be set to use credentials.
            try
            {
                return new NetworkCredential
                {
                    UserName = ConfigFile.GetAppSetting(ConstantsKeyFile.UserNameAF),
                    Password = ConfigFile.GetAppSetting(ConstantsKeyFile.UserPasswordAF)
                };
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
