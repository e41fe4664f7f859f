/*
 * Base class that owns one SQLite connection to a settings database and answers queries about
 * connections and their settings. LoadConfiguration must run first: it opens the file at
 * DatabasePath, or creates it and runs a schema script read from a resource. Every query method
 * locks the shared connection object, so calls from several threads are serialized. The static
 * path helpers build the configuration folder and create it on demand, and the avatar methods
 * place per-user image files inside that folder.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.Data.SqliteClient;
using System.Reflection;

using SyneVio;

namespace SyneVio
{
    public abstract class DataSet
    {
        public string DatabasePath = "";
        public SqliteConnection dbconnection;

        public DataSet()
        { }

        public static bool LoadLocalSettings = false;

        public void LoadConfiguration(string filename)
        {
            string template = "URI=file:{file},version=3";
            // The connection string points at DatabasePath. The filename argument names the
            // resource that holds the schema script, and it is used only when the database has to
            // be created.
            string fullconnectionstring = template.Replace("{file}", DatabasePath);

            Statics.DebugOut("Loading settings using: " + fullconnectionstring);

            dbconnection = new SqliteConnection();
            dbconnection.BusyTimeout = 1000;

            Statics.DebugOut("Database loading file: " + DatabasePath);

            if (File.Exists(DatabasePath))
            {
                Statics.DebugOut("Loading DB");
                dbconnection.ConnectionString = fullconnectionstring.Replace("{new}", "False");

                // Opening an existing file can fail; the error is logged and then passed to the
                // caller.
                try
                {
                    dbconnection.Open();
                }
                catch (Exception ex)
                {
                    Statics.DebugOut(ex);
                    throw ex;
                }
            }
            else
            {
                // the database file didn't exist yet, so we are going to create it
                Statics.DebugOut("Creating DB");

                dbconnection.ConnectionString = fullconnectionstring.Replace("{new}", "True");
                // This Open sits outside both try blocks, so its errors reach the caller without
                // the reinstall messages added below.
                dbconnection.Open();

                Statics.DebugOut("Opening connection");
                // empty database, so we create the tables and load/default them in

                try
                {
                    try
                    {
                        Common.DebugOut("PRINONIADataSet: Loading " + filename);
                        string sql = Common.GetResourceString(filename);
                        
                        Common.DebugOut("PRINONIADataSet: " + filename + " loaded");
                        // The script is split on a marker line, and each chunk runs as one
                        // command. A chunk is skipped if it is empty, starts with a line break
                        // followed by "--", or starts with "--/" once trimmed; this means a chunk
                        // that opens with a comment line is skipped even if statements follow it.
                        // Tabs become spaces before the command runs.
                        foreach (string commandstring in Regex.Split(sql, "--/----------------------------------------------------------------"))
                        {
                            if (commandstring == "" || commandstring.StartsWith("\r\n--") || commandstring.Trim().Replace("\t", " ").StartsWith("--/"))
                            {
                            }
                            else
                            {
                                using (SqliteCommand command = new SqliteCommand(commandstring.Trim().Replace("\t", " "), this.dbconnection))
                                {
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                        sql = null;
                    }
                    catch (Exception ex)
                    {
                        // Any failure in reading or running the script gets this message. The
                        // outer catch then wraps it again, so the caller sees the reinstall
                        // message with this text inside it.
                        throw new Exception("The PRINONIA data schema could not be accessed. You might have to reinstall. Please consult the online forums first.\r\n\r\n" + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("The configuration files are missing, please reinstall PRINONIA.\r\n\tError: " + ex.ToString());
                }
            }
        } //LoadConfiguration

        public static string GetConfigurationPath(string filename, Environment.SpecialFolder specialfolder)
        {
            // For example, "settings" becomes the configuration folder followed by "settings.db".
            return Path.Combine(GetConfigurationFolder(specialfolder), filename + ".db");
        }

        public static string GetConfigurationFolder(Environment.SpecialFolder specialfolder)
        {
            // When LoadLocalSettings is set, the folder is the directory of the calling assembly.
            // Otherwise two nested subfolders under the given special folder are created if they
            // are absent. Both results end in a directory separator.
            if (LoadLocalSettings)
            {
                return Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().Location) + Path.DirectorySeparatorChar;
            }
            else
            {
                string thepath = Path.Combine(Environment.GetFolderPath(specialfolder), "Cyvato" + Path.DirectorySeparatorChar);
                if (!Directory.Exists(thepath))
                {
                    Directory.CreateDirectory(thepath);
                }

                thepath += "PRINONIA" + Path.DirectorySeparatorChar;
                if (!Directory.Exists(thepath))
                {
                    Directory.CreateDirectory(thepath);
                }
                return thepath;
            }
        }
        public void ClearCallRecords()
        {
        }
        public void CloseConnection()
        {
            // Needs LoadConfiguration to have run first; until then dbconnection is null.
            dbconnection.Close();
        }

        public int GetConnectionID(string connectionname)
        {
            // Locking the connection object keeps threads from using the single shared connection
            // at the same time. This also requires LoadConfiguration to have set dbconnection.
            lock (dbconnection)
            {
                Statics.DebugOut("Retrieving Connection ID for " + connectionname);
                using (SqliteCommand command =
                    new SqliteCommand(
                    "select connectionid from connections where name=@connectionname",
                    dbconnection))
                {
                    command.Parameters.Add("@connectionname", connectionname);

                    object result = command.ExecuteScalar();

                    // No matching row gives -1. If several rows share the name, the first row
                    // SQLite returns decides the ID.
                    return (result == null) ? -1 : int.Parse(result.ToString());
                }
            }
        }

        public int GetCount()
        {
            lock (dbconnection)
            {
                using (SqliteCommand command = new SqliteCommand("select count(*) from connections", dbconnection))
                {
                    try
                    {
                        object result = command.ExecuteScalar();
                        // A null result gives -1, and any failure, such as a missing connections
                        // table, gives 0.
                        return (result == null) ? -1 : int.Parse(result.ToString());
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a value from the proper settings table based on the connectionid
        /// </summary>
        /// <param name="connectionid"></param>
        /// <param name="settingname"></param>
        /// <returns></returns>
        public string GetConnectionSetting(int connectionid, string settingname)
        {
            lock (dbconnection)
            {
                Statics.DebugOut("Retrieving " + settingname + " for " + connectionid.ToString());

                // This command text is replaced in both switch branches before anything runs.
                using (SqliteCommand command = new SqliteCommand("select top 1 value from connectionsettings where connectionid=@connectionid and name=@settingname", dbconnection))
                {
                    object result = null;
                    // "name" and "type" are the only values spliced into SQL, and they are read
                    // from connections. Any other name is read from connectionsettings, where
                    // SetConnectionSetting writes it.
                    switch (settingname)
                    {
                        case "name":
                        case "type":
                            command.CommandText = "select " + settingname + " from connections where connectionid=@connectionid";
                            command.Parameters.Add("@connectionid", connectionid);

                            result = command.ExecuteScalar();
                            break;
                        default:
                            // Any other name is matched on both the connection ID and the setting
                            // name. If there is no row, the method returns null.
                            command.CommandText = "select value from connectionsettings where connectionid=@connectionid and name=@settingname";
                            command.Parameters.Add("@connectionid", connectionid);
                            command.Parameters.Add("@settingname", settingname);

                            result = command.ExecuteScalar();
                            break;
                    }

                    return (result == null) ? null : result.ToString();
                }
            }
        }

        /// <summary>
        /// Returns a value from the proper settings table based on the connectionid, if not valid or not found, defaultvalue is returned
        /// </summary>
        /// <param name="connectionid"></param>
        /// <param name="settingname"></param>
        /// <param name="defaultvalue"></param>
        /// <returns></returns>
        public string GetConnectionSetting(int connectionid, string settingname, string defaultvalue)
        {
            string result = GetConnectionSetting(connectionid, settingname);
            // Both null and an empty stored value fall back to defaultvalue; a setting saved as ""
            // returns defaultvalue.
            return (result != null && result != "") ? result : defaultvalue;
        }

        public int AddConnection(string connectionname, string connectiontype)
        {
            lock (dbconnection)
            {
                using (SqliteCommand command = new SqliteCommand("insert into connections (name, type) values(@name, @type)", dbconnection))
                {
                    command.Parameters.Add("@name", connectionname);
                    command.Parameters.Add("@type", connectiontype);
                    command.ExecuteNonQuery();
                }
            }
            // The ID is looked up by name after the insert, so a name that already exists may
            // return the ID of the earlier row.
            return GetConnectionID(connectionname);
        }

        public System.Drawing.Image LoadAvatar(string jidbare)
        {
            string path = GetAvatarPath(jidbare);
            if (File.Exists(path))
            {
                // The path is built again here, which repeats the Avatars directory check. When no
                // file exists the method returns null.
                return SyneVio.Common.ImageFromFile(GetAvatarPath(jidbare));
            }
            else
            {
                return null;
            }
        }

        public string GetAvatarPath(string jidbare)
        {
            string thepath = GetConfigurationFolder(Environment.SpecialFolder.ApplicationData);
            string avatarpath = Path.Combine(thepath, "Avatars");
            // The Avatars folder is created on demand, so even a lookup for an avatar that does
            // not exist creates it.
            if (!Directory.Exists(avatarpath))
            {
                Directory.CreateDirectory(avatarpath);
            }

            // For example, jidbare "abc" gives the file "abc.avatar" under the Avatars folder of
            // the ApplicationData configuration folder.
            avatarpath = Path.Combine(avatarpath, jidbare + ".avatar");
            return avatarpath;
        }
    }
}
