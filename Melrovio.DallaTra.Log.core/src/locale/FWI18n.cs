/*
 * Loads translated text tables from folders under a locale directory and answers lookups from
 * them. The single instance, made on first use by getInstance, fills three tables in its
 * constructor. Each table maps a locale folder name to the key/value pairs of one properties file,
 * for client text, server text and help text. The static methods only read those tables: the
 * client lookups return a locale's whole table, listAvailableLocales names the locales of the
 * client table, and get translates one server key and fills its %n placeholders. The tables are
 * built once and never reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Melrovio.DallaTra.Log.core.log;

namespace Melrovio.DallaTra.Log.core.locale
{
    public class FWI18n
    {
        private static FWI18n m_Instance;

        protected IDictionary<string, IDictionary<string, string>> HashI18nLocaleServer
        {
            get { return m_HashI18nLocaleServer; }
            set { m_HashI18nLocaleServer = value; }
        }
        protected IDictionary<string, IDictionary<string, string>> HashI18nLocaleClient
        {
            get { return m_HashI18nLocaleClient; }
            set { m_HashI18nLocaleClient = value; }
        }
        protected IDictionary<string, IDictionary<string, string>> HashI18nHelpClient
        {
            get { return m_HashI18nHelpClient; }
            set { m_HashI18nHelpClient = value; }
        }
       

        /// <summary>
        /// The outer key is the locale folder name and the inner key is a properties key.
        /// </summary>
        private IDictionary<string, IDictionary<string, string>> m_HashI18nLocaleServer = new Dictionary<string, IDictionary<string, string>>();
        private IDictionary<string, IDictionary<string, string>> m_HashI18nLocaleClient = new Dictionary<string, IDictionary<string, string>>();
        private IDictionary<string, IDictionary<string, string>> m_HashI18nHelpClient = new Dictionary<string, IDictionary<string, string>>();
        

        /// <summary>
        /// Each call fills a separate table, so the order of the three builds does not matter.
        /// </summary>
        private FWI18n()
        {
            buildI18n( FWI18nType.CLIENT );
            buildI18n( FWI18nType.SERVER );
            buildI18n( FWI18nType.HELP );
        }

        ~FWI18n()
        {
            m_HashI18nLocaleServer = null;
        }

        /// <summary>
        /// The first call from any static method triggers the full disk load in the constructor.
        /// </summary>
        private static FWI18n getInstance()
        {
            if( m_Instance == null )
            {
                m_Instance = new FWI18n();
            }

            return m_Instance;
        }

        /// <summary>
        /// When the locale exists, this returns the cached inner dictionary itself, so a caller's
        /// changes are seen by later callers; an unknown name gets a new empty dictionary.
        /// </summary>
        public static IDictionary<string, string> listClientHelpByLocaleName( string p_Name )
        {
            IDictionary<string, string> hash = new Dictionary<string, string>();
            if( getInstance().HashI18nHelpClient.ContainsKey( p_Name ) )
            {
                hash = getInstance().HashI18nHelpClient[p_Name];
            }

            return hash;
        }

        public static IDictionary<string, string> listClientLocaleByName( string p_Name )
        {
            IDictionary<string, string> hash = new Dictionary<string, string>();
            if( getInstance().HashI18nLocaleClient.ContainsKey( p_Name ) )
            {
                hash = getInstance().HashI18nLocaleClient[p_Name];
            }

            return hash;
        }

        /// <summary>
        /// Only client folders count, including those whose file could not be read, because they
        /// are stored with an empty table.
        /// </summary>
        public static List<string> listAvailableLocales()
        {
            return getInstance().HashI18nLocaleClient.Keys.ToList();
        }

        public static string get( string p_Locale, string p_Key, string[] p_Parameters = null )
        {
            // Starting from the key means a missing locale or key returns the key text unchanged,
            // and placeholders are still filled in that text.
            string msg = p_Key;
            if( getInstance().HashI18nLocaleServer.ContainsKey( p_Locale ) && getInstance().HashI18nLocaleServer[p_Locale].ContainsKey( p_Key ) )
            {
                msg = getInstance().HashI18nLocaleServer[p_Locale][p_Key];
            }

            if( p_Parameters != null )
            {
                // For example, a stored value "%1 of %2" with parameters {"3","5"} becomes "3 of
                // 5".
                msg = translateMessageParameters( msg, p_Parameters );
            }

            return msg;
        }

        /// <summary>
        /// Placeholders %1..%n take their values. "\\%" gives a literal %, which is then also open
        /// to substitution. The replacements run in descending order, so %1 does not take the
        /// start of %10.
        /// </summary>
        private static string translateMessageParameters( string p_Message, string[] p_Parameters )
        {
            // The C# literal "\\\\" is two backslashes, which collapse to one before the escape
            // step, so the file text \\%1 becomes \%1, then %1, then the first parameter.
            string messageResult = p_Message.Replace( "\\\\", "\\" );
            messageResult = messageResult.Replace( "\\%", "%" );
            for( int i = p_Parameters.Length; i >= 1; i-- )
            {
                // A null array element is passed to Replace as null, which removes the
                // placeholder.
                messageResult = messageResult.Replace( "%" + i.ToString(), p_Parameters[i - 1] );
            }

            return messageResult;
        }

        private void buildI18n( FWI18nType p_Type )
        {
            int indexOfEquals = -1;
            string keyTrim = "";
            string valueTrim = "";
            string directory;
            string localeName;
            string[] directories = { };
            string[] locale = { };

            try
            {
                // BaseDirectory is used when it has a locale folder; otherwise the web
                // application's physical path is tried.
                if( Directory.Exists( AppDomain.CurrentDomain.BaseDirectory + "locale" ) )
                {
                    directory = AppDomain.CurrentDomain.BaseDirectory + "locale";
                }
                else
                {
                    directory = HostingEnvironment.ApplicationPhysicalPath + "locale";
                }

                // A missing folder throws here, and the catch then leaves this table empty, so
                // every lookup on it falls back to the key.
                directories = Directory.GetDirectories( directory );

            }
            catch( Exception e )
            {
                FWLogger.getInstance().log( "No locale file was found for the application.", LogLevel.ERROR, e );
                return;
            }

            foreach( string localeDirectory in directories )
            {
                // GetDirectories returns paths that already start with directory, and when that
                // path is rooted, Path.Combine yields localeDirectory unchanged. Hidden subfolders
                // are skipped.
                var di = new DirectoryInfo( Path.Combine( directory, localeDirectory ) );
                if( ( di.Attributes & FileAttributes.Hidden ) != FileAttributes.Hidden )
                {


                    // "\locale" is 7 characters, so adding 8 skips it and the separator after it:
                    // "C:\app\locale\pt-BR" finds index 6 and takes the text from 14, giving
                    // "pt-BR". IndexOf takes the first occurrence in the whole path.
                    localeName = localeDirectory.Substring( localeDirectory.IndexOf( "\\locale" ) + 8 );
                    try
                    {
                        switch( p_Type )
                        {
                            case FWI18nType.CLIENT:
                                // Each type reads its own file name inside the same locale folder.
                                locale = LocaleUtil.readLocale( localeDirectory + "\\locale.properties" );
                                break;
                            case FWI18nType.SERVER:
                                locale = LocaleUtil.readLocale( localeDirectory + "\\locale.business.properties" );
                                break;
                            case FWI18nType.HELP:
                                locale = LocaleUtil.readLocale( localeDirectory + "\\locale.help.properties" );
                                break;

                        }
                    }
                    catch( Exception e )
                    {
                        // On a failed read this folder gets no lines, so its keys fall back to themselves.
                        locale = new string[] { };
                        FWLogger.getInstance().log( " file locale was not found [" + localeDirectory + "].", LogLevel.ERROR, e );
                    }

                    IDictionary<string, string> hConfig = new Dictionary<string, string>();
                    try
                    {
                        for( int i = 0; i < locale.Length; i++ )
                        {
                            // Lines without '=', such as blank or comment lines, are skipped. The
                            // split is at the first '=', so "a = b=c" gives key "a" and value
                            // "b=c" after trimming.
                            indexOfEquals = locale[i].IndexOf( '=' );

                            if( indexOfEquals >= 0 )
                            {
                                keyTrim = locale[i].Substring( 0, indexOfEquals );
                                valueTrim = locale[i].Substring( indexOfEquals + 1 );

                                keyTrim = keyTrim.Trim();
                                valueTrim = valueTrim.Trim();

                                // The first occurrence wins; later duplicates are logged as
                                // warnings and dropped.
                                if( hConfig.ContainsKey( keyTrim ) )
                                {
                                    FWLogger.getInstance().log( "Key [" + keyTrim + "] duplicated for locale [ " + localeName + "].", LogLevel.WARNING );
                                    continue;
                                }
                                hConfig.Add( keyTrim, valueTrim );
                            }
                        }
                    }
                    catch( Exception )
                    {
                        FWLogger.getInstance().log( "locale file [" + localeName + "] in invalid format.", LogLevel.ERROR );
                        // A failure while parsing leaves this locale out of the table entirely,
                        // unlike a read failure, which stores an empty table.
                        continue;
                    }
                    // Dictionary.Add throws on an existing name, but each table is filled by a
                    // single buildI18n call over distinct folder names.
                    if( p_Type == FWI18nType.CLIENT )
                    {
                        HashI18nLocaleClient.Add( localeName, hConfig );
                    }
                    else
                    {
                        if( p_Type == FWI18nType.SERVER )
                        {
                            HashI18nLocaleServer.Add( localeName, hConfig );
                        }
                        else
                        {
                            if( p_Type == FWI18nType.HELP )
                            {
                                HashI18nHelpClient.Add( localeName, hConfig );
                            }
                        }
                    }
                }
            }
        }
    }
}
