/*
 * Reads and writes named settings and per-connection properties in a SQLite database, and
 * serializes each query by locking on the shared dbconnection object. The constructor sets the
 * static DataSet.LoadLocalSettings flag and DatabasePath before it calls LoadConfiguration with
 * the SQL script name. GetSetting reads synchronously and falls back to a default value.
 * SaveSetting hands its insert-or-update to a thread-pool worker. SetConnectionSetting sends the
 * name and type properties to the connections table and every other property to
 * connectionsettings.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Security.Cryptography;
using Mono.Data.SqliteClient;
using SyneVio.Objects;
using agsXMPP.Xml.Dom;
using System.Windows.Forms.PropertyGridInternal;

namespace SyneVio
{
    public class PRINONIADataSet:DataSet
    {

        public PRINONIADataSet(bool uselocal)
        {
            // This is set through the type name, so each new instance overwrites the value seen by
            // all code that reads it.
            DataSet.LoadLocalSettings = uselocal;

            DatabasePath = GetConfigurationPath("PRINONIA", Environment.SpecialFolder.ApplicationData);
            LoadConfiguration("SqlScript.sql");
        }

        /// <summary>
        /// Fetches an offline setting
        /// </summary>
        /// <param name="settingname"></param>
        /// <returns></returns>
        public string GetSetting(string settingname)
        {
            // A null default makes a missing or unreadable setting come back as null.
            return GetSetting(settingname, null);
        }

        /// <summary>
        /// Fetches an offline setting with a default value if no setting is available
        /// </summary>
        /// <param name="settingname"></param>
        /// <param name="defaultvalue"></param>
        /// <returns></returns>
        public string GetSetting(string settingname,string defaultvalue)
        {
            // Locking on the same object as SaveSettingAsync keeps a read from running on the
            // connection while a queued save is writing.
            lock (dbconnection)
            {
                Statics.DebugOut("Retrieving setting: " + settingname);
                using (var dbc = this.dbconnection.CreateCommand())
                {
                    dbc.CommandText = "select value from settings where name=:settingname";
                    dbc.Parameters.Add(new SqliteParameter(":settingname", settingname));
                    try
                    {
                        var o = dbc.ExecuteScalar();
                        // ExecuteScalar gives null when no row matches the name, and that case
                        // takes the default.
                        return o == null ? defaultvalue : o.ToString();
                    }
                    catch (Exception e) {
                        // Any failure, such as a missing settings table, is logged and treated
                        // like a missing setting rather than thrown to the caller.
                        Statics.DebugOut("PRINONIADataSet_GetSetting: " + e.ToString());
                        return defaultvalue; }

                }
            }
        }

        public void SaveSetting(VariablePro v)
        {
            // This returns before the write happens, so an immediate GetSetting may still see the
            // old value. Two saves of the same name queued close together may run in either order.
            System.Threading.ThreadPool.QueueUserWorkItem(SaveSettingAsync, v);
        }

        private void SaveSettingAsync(object setting)
        {
            lock (dbconnection)
            {
                VariablePro v = (VariablePro)setting;
                //see if setting exists
                using (SqliteCommand dbc = new SqliteCommand("select value from settings where name=:name", dbconnection))
                {
                    // The row is keyed by v.SaveName, and v.Value is what gets stored.
                    dbc.Parameters.Add(":name", v.SaveName);
                    object o = dbc.ExecuteScalar();
                    // The value parameter is added after the lookup so that the same parameter
                    // collection serves whichever insert or update text is set next.
                    dbc.Parameters.Add(":value", v.Value);
                    // No row for the name means an insert. Otherwise the existing row is updated,
                    // which keeps one row per name as long as every write goes through this
                    // method.
                    if (o == null)
                    {
                        //insert setting
                        dbc.CommandText = "insert into settings (name, value) values(:name, :value)";
                        dbc.ExecuteNonQuery();
                    }
                    else
                    {
                        //update
                        dbc.CommandText = "update settings set value=:value where name=:name";
                        dbc.ExecuteNonQuery();
                    }
                    o = null;
                }
            }
        }

        /// <summary>
        /// Set a connection property.
        /// 
        /// In any settings-related dialogs, use this method to set 
        /// the connection property, do not change the property directly!
        /// </summary>
        /// <param name="propertyname"></param>
        /// <param name="propertyvalue"></param>
        public void SetConnectionSetting(int connectionid, string propertyname, string propertyvalue)
        {
            using (SqliteCommand cmd = new SqliteCommand("", dbconnection))
            {
                // A null result means no property row exists yet for this connection and name, so
                // one is inserted.
                if (GetConnectionSetting(connectionid, propertyname) == null)
                {
                    //we have to insert properties
                    lock (dbconnection)
                    {
                        cmd.CommandText = "insert into connectionsettings (connectionid, name, value) values(@connectionid, @name, @value)";
                        cmd.Parameters.Add("@connectionid", connectionid);
                        cmd.Parameters.Add("@name", propertyname);
                        cmd.Parameters.Add("@value", propertyvalue);
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    //update
                    lock (dbconnection)
                    {
                        // Name and type are stored as columns of the connections row itself, not
                        // as connectionsettings rows. Only these two literal names ever reach the
                        // column-name concatenation below.
                        switch (propertyname)
                        {
                            case "name":
                            case"type" :
                                cmd.CommandText = "update connections set " + propertyname + "=@value where connectionid=@connectionid";
                                cmd.Parameters.Add("@connectionid", connectionid);
                                cmd.Parameters.Add("@value", propertyvalue);
                                cmd.ExecuteNonQuery();
                                break;
                            // Any other property updates the single row that matches both the
                            // connection id and the property name.
                            default:        //update OTHER settings...
                                cmd.CommandText = "update connectionsettings set value=@value where connectionid=@connectionid and name=@name";
                                cmd.Parameters.Add("@connectionid", connectionid);
                                cmd.Parameters.Add("@name", propertyname);
                                cmd.Parameters.Add("@value", propertyvalue);
                                cmd.ExecuteNonQuery();
                            break;
                        }
                    }
                }
            }
        }

    }
}
