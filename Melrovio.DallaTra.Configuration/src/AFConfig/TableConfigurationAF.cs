/*
 * Loads a key/value configuration table from the AF database into an upper-cased dictionary and
 * serves lookups from it. GetInstance creates the instance through the private constructor. The
 * constructor gets the database from Connection, reads the table and column names from the config
 * file through ConfigFile.GetAppSetting, checks that both columns are string-typed, and copies the
 * rows. AppSetting then answers from that dictionary without going back to AF.
 */
using Melrovio.DallaTra.Configuration.ConnectionAF;
using Melrovio.DallaTra.Configuration.FileConfig;
using Melrovio.DallaTra.Log.core.log;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace Melrovio.VelriRen.Portal.Configuration.AFConfig
{
    public class TableConfigurationAF
    {
        private static readonly string ContextKeyAFConfig = "ContextManager.Context.TableConfig";
        private static TableConfigurationAF instance;

        /// <summary>
        /// Inside a request the instance is cached in HttpContext.Items, which lasts one request,
        /// so each new request rebuilds it from AF. The static field keeps the latest instance for
        /// callers with no HTTP context; such callers get an exception until a request has built
        /// one.
        /// </summary>
        public static TableConfigurationAF GetInstance()
        {
            if (HttpContext.Current is null)
            {
                if (instance is null) throw new Exception("Must be in ASP.NET MVC context");
                return instance;
            }

            if (HttpContext.Current.Items[ContextKeyAFConfig] is null)
            {
                lock (typeof(TableConfigurationAF))
                {
                    instance = new TableConfigurationAF();
                    HttpContext.Current.Items[ContextKeyAFConfig] = instance;
                }
            }
            return (TableConfigurationAF)HttpContext.Current.Items[ContextKeyAFConfig];
        }

        private TableConfigurationAF()
        {
            var db = Connection.Instance.GetDatabaseAF();
            string tableConfigAF = ConfigFile.GetAppSetting(ConstantsKeyFile.TableConfigName);
            AFTable tableConfig = db.Tables[tableConfigAF];

            if (tableConfig is null)
            {
                throw new Exception($"The table config {ConstantsKeyFile.TableConfigName} not found in database {db}");
            }
            tableConfig.Refresh();

            string columnKeyAF = ConfigFile.GetAppSetting(ConstantsKeyFile.ColumnKeyName);
            CheckColumnType(tableConfig, columnKeyAF);
            string columnValueAF = ConfigFile.GetAppSetting(ConstantsKeyFile.ColumnValueName);
            CheckColumnType(tableConfig, columnValueAF);

            KeyValues = new Dictionary<string, string>();
            // Keys are upper-cased before they are stored, so among rows that differ only in case
            // the first one wins: rows Foo=1 then FOO=2 store FOO=1 and log a warning naming the
            // kept value 1.
            foreach (DataRow row in tableConfig.Table.Select())
            {
                string key = row[columnKeyAF].ToString().ToUpper();
                if (!KeyValues.TryGetValue(key, out string v))
                {
                    string value = row[columnValueAF].ToString();
                    KeyValues.Add(key, value);
                }
                else
                {
                    FWLog.DoLog(LogLevel.WARNING, $"Existing key {key} in the configuration table value stored {v}");
                }
            }
        }

        private static void CheckColumnType(AFTable tableConfig, string columnKey)
        {
            if (!tableConfig.Table.Columns[columnKey].DataType.Equals(typeof(string)))
            {
                throw new ArgumentException($"Column {columnKey} is not of the type string");
            }
        }

        private Dictionary<string, string> KeyValues;




        #region Instance and methods

        /// <summary>
        /// A null key throws; a key absent from the table returns null rather than throwing.
        /// </summary>
        public string AppSetting(string key)
        {
            if (key is null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            key = key.ToUpper();
            if (KeyValues.TryGetValue(key, out string value))
            {
                return value;
            }
            return null;
        }
        #endregion
    }
}
