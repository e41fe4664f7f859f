/*
 * Provides the service's SQLite-backed store for server credentials, call records, contacts,
 * per-address settings, connections, endpoints (channels), mobile devices and a log table. The
 * constructor must run first: it sets the shared local-settings flag, resolves the database path
 * under the common application data folder and loads the schema script, and every later call goes
 * through the inherited dbconnection. Most methods lock that connection object for the whole
 * query, so calls from different threads run one at a time. Read methods turn a missing row into a
 * fixed fallback such as null, "0", "" or -1. CallRecordAdd and SendCDR also build XMPP IQ result
 * stanzas from the rows and send them through the service's connection set.
 */
using System;
using System.Text;
using SyneVio;
using System.Data;
using agsXMPP.Xml.Dom;
using agsXMPP;
using Mono.Data.SqliteClient;

namespace SyneVio
{
	/// <summary>
	/// Manages the configuration of PRINONIA
	/// Loads and Saves any settings or configuration items
	/// </summary>
	public class ServiceDataSet : DataSet
	{

		private SqliteConnection _dbconnection;

		public ServiceDataSet(bool uselocal)
		{
			// The static flag is set before the database path is resolved and the script is
			// loaded.
			DataSet.LoadLocalSettings = uselocal;
			this.DatabasePath = GetConfigurationPath("Service", System.Environment.SpecialFolder.CommonApplicationData);
			LoadConfiguration("ServiceSqlScript.sql");
		}

		public void CloseConnection()
		{
			dbconnection.Close();
		}

		#region VALIDATION

		/// <summary>
		/// Finds the first server row for the address and compares its stored password with the
		/// given one using exact, case-sensitive string equality. On success serverid holds the
		/// row's id. If no row matches, or the password differs, serverid is set back to null and
		/// false is returned.
		/// </summary>
		public bool AuthenticateServer(string address, string password, out string serverid)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select serverid, password from servers where address=:address", dbconnection))
				{
					command.Parameters.Add(":address", address);
					SqliteDataReader reader = command.ExecuteReader();
					if (reader.Read())
					{
						serverid = reader.GetString(0);
						string input = reader.GetString(1);
						if (input == password)
						{
							reader.Close();
							return true;
						}
					}
					reader.Close();
					serverid = null;
					return false;
				}
			}
		}

		/// <summary>
		/// Returns the count of records depending on the filter
		/// </summary>
		/// <param name="type">Filter</param>
		public string GetCallRecordCount(string type)
		{
			// Counts rows whose type equals the filter. When the scalar is not null the query runs
			// a second time to build the string, and "0" is returned only when the first run
			// yields null.
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select count(*) from callrecords where type=:type", dbconnection))
				{
					command.Parameters.Add(":type", type);
					string result = (command.ExecuteScalar() != null) ? command.ExecuteScalar().ToString() : "0";
					return result;
				}
			}
		}

		#endregion

		#region CALLRECORDS

		/// <summary>
		/// Returns at most the 200 newest call records of every type and address, newest first.
		/// </summary>
		public DataTable GetCallRecords()
		{
			lock (dbconnection)
			{
				string sql = "select * from callrecords order by [timestamp] desc limit 200";
				DataTable tbl = new DataTable();
				SqliteCommand command = new SqliteCommand(sql, dbconnection);
				SqliteDataAdapter adapter = new SqliteDataAdapter(command);
				adapter.Fill(tbl);
				return tbl;
			}
		}

		#endregion

		#region CONTACTS

		/// <summary>
		/// Deletes every contact from the given source and returns the number of rows removed,
		/// which is 0 when none match.
		/// </summary>
		public int ContactsClear(string source)
		{
			lock (dbconnection)
			{
				string sql = "delete from contact where source=:source";
				SqliteCommand command = new SqliteCommand(sql, dbconnection);
				command.Parameters.Add(":source", source);
				int result = command.ExecuteNonQuery();
				return result;
			}
		}

		/// <summary>
		/// Matches the search text anywhere in name or value. Any % the caller supplies is stripped
		/// before wrapping, so "an%n" becomes "%ann%" and cannot act as a wildcard. SQLite's LIKE
		/// ignores case only for ASCII letters. A null search throws NullReferenceException at the
		/// Replace call.
		/// </summary>
		public DataTable ContactsGet(string search)
		{
			lock (dbconnection)
			{
				PRINONIAService.ServiceStatics.DebugOut(search, "Searching contacts with: " + search);
				using (SqliteCommand command = new SqliteCommand("select * from contact where name LIKE :search or [value] LIKE :search order by name asc", dbconnection))
				{
					command.Parameters.Add(":search", "%" + search.Replace("%", "") + "%");
					SqliteDataAdapter adapter = new SqliteDataAdapter(command);
					DataTable tbl = new DataTable();
					adapter.Fill(tbl);
					return tbl;
				}
			}
		}

		/// <summary>
		/// Deletes by contactid and logs how many rows went, so a count of 0 in the log means the
		/// id was not found.
		/// </summary>
		public void ContactRemoveById(string contactid)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("delete from contact where contactid=:contactid", dbconnection))
				{
					command.Parameters.Add(":contactid", contactid);
					int result = command.ExecuteNonQuery();
					Statics.DebugOut("ContactRemoveById removed " + result + " for id " + contactid);
				}
			}
		}

		/// <summary>
		/// Inserts a new contact row without checking whether the contactid already exists.
		/// </summary>
		public void SetContactData(string contactid, string address, string source, string name, string value)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("insert into contact (contactid, address, source, [name], [value]) values(:contactid, :address, :source, :name, :value)", dbconnection))
				{
					command.Parameters.Add(":contactid", contactid);
					command.Parameters.Add(":address", address);
					command.Parameters.Add(":source", source);
					command.Parameters.Add(":name", name);
					command.Parameters.Add(":value", value);
					command.ExecuteNonQuery();
				}
			}
		}

		#endregion

		#region SETTINGS
		public string GetSetting(string address, string settingname)
		{
			return GetSetting(address, settingname, null);
		}

		/// <summary>
		/// The setting name "ConnectChannel" is never read from the settings table. It returns the
		/// channel of the address's highest-priority endpoint, meaning the lowest priority number,
		/// and the default is ignored in that case. Any other name returns defaultvalue only when
		/// no row matches both name and address.
		/// </summary>
		public string GetSetting(string address, string settingname, string defaultvalue)
		{
			if (settingname == "ConnectChannel")
				return GetActiveEndPoint(address);

			lock (dbconnection)
			{
				PRINONIAService.ServiceStatics.DebugOut(address, "Retrieving setting: " + settingname);
				using (SqliteCommand command = new SqliteCommand("select value from settings where name=:settingname and address=:address", dbconnection))
				{
					command.Parameters.Add(":address", address);
					command.Parameters.Add(":settingname", settingname);
					object obj = command.ExecuteScalar();
					string result = (obj == null) ? defaultvalue : obj.ToString();
					return result;
				}
			}
		}

		#endregion

		#region CONNECTIONS

		/// <summary>
		/// Returns -1 when no connection has that name. Otherwise the stored id is converted to
		/// text and parsed back to an int.
		/// </summary>
		public int GetConnectionID(string connectionname)
		{
			lock (dbconnection)
			{
				PRINONIAService.ServiceStatics.DebugOut("asterisk@service.example", "Retrieving Connection ID for " + connectionname);
				SqliteCommand command = new SqliteCommand("select connectionid from connections where name=:connectionname", dbconnection);
				command.Parameters.Add(":connectionname", connectionname);
				object obj = command.ExecuteScalar();
				int result = (obj == null) ? -1 : int.Parse(obj.ToString());
				return result;
			}
		}
		
		/// <summary>
		/// Returns the serverid of the first endpoint found for the address, or the string "0" when
		/// there is none.
		/// </summary>
		public string GetServerId(string address)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select serverid from endpoints where address=:address", dbconnection))
				{
					command.Parameters.Add(":address", address);
					object obj = command.ExecuteScalar();
					string result = (obj == null) ? "0" : obj.ToString();
					return result;
				}
			}
		}

		/// <summary>
		/// When endpointid is "0" the query text is swapped so that only the endpoint id is
		/// matched. The address parameter stays bound but is not used. The result is "0" when no
		/// endpoint matches.
		/// </summary>
		public string GetServerId(string endpointid, string address)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select serverid from endpoints where address=:address and endpointid=:endpointid limit 1", dbconnection))
				{
					command.Parameters.Add(":endpointid", endpointid);
					command.Parameters.Add(":address", address);
					if (endpointid == "0")
						command.CommandText = "select serverid from endpoints where endpointid=:endpointid limit 1";
					object obj = command.ExecuteScalar();
					string result = (obj == null) ? "0" : obj.ToString();
					return result;
				}
			}
		}

		/// <summary>
		/// Returns every endpoint row registered on the given channel of the given server. Each row
		/// carries its address.
		/// </summary>
		public DataTable GetWatches(string serverid, string channel)
		{
			lock (dbconnection)
			{
				SqliteCommand command = new SqliteCommand("select endpointid, channel, serverid, address from endpoints where channel=:channel and serverid=:serverid", dbconnection);
				command.Parameters.Add(":serverid", serverid);
				command.Parameters.Add(":channel", channel);
				SqliteDataAdapter adapter = new SqliteDataAdapter(command);
				DataTable tbl = new DataTable();
				adapter.Fill(tbl);
				return tbl;
			}
		}

		/// <summary>
		/// Returns the address of one endpoint on the channel, or "" when none exists. In one case,
		/// when nothing is found and serverid is "0", the configured user Address is checked: the
		/// part before "@" is compared with the part of the channel after the first "/". For
		/// example, Address "alice@host" and channel "SIP/alice" both give "alice", so the fixed
		/// local owner name is returned instead of "".
		/// </summary>
		public string GetOwner(string serverid, string channel)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select address from endpoints where channel=:channel and serverid=:serverid limit 1", dbconnection))
				{
					command.Parameters.Add(":serverid", serverid);
					command.Parameters.Add(":channel", channel);
					object obj = command.ExecuteScalar();
					if (obj == null && serverid == "0")
					{
						string address = PRINONIA.Settings.UserSettings.GetVariable("Address").Value;
						if (address.Contains("@") && channel.Contains("/"))
						{
							address = address.Substring(0, address.IndexOf("@"));
							string user = channel.Substring(channel.IndexOf("/") + 1);
							if (address == user)
								return "prinonia";
						}
					}
					string result = (obj == null) ? "" : obj.ToString();
					return result;
				}
			}
		}

		#endregion

		#region CONNECTION SETTINGS

		public string GetConnectionSetting(string _address, string _name)
		{
			lock (dbconnection)
			{
				PRINONIAService.ServiceStatics.DebugOut("prinonia@service.example", "Retrieving \"" + _name + "\" for " + _address);
				// The command text is replaced before it runs, so the query that executes reads
				// the settings table by address and name. The method returns null when no row
				// exists.
				using (SqliteCommand command = new SqliteCommand("select top 1 value from connectionsettings where address=:address and name=:name", dbconnection))
				{
					command.CommandText = "select value from settings where address=:address and name=:name";
					command.Parameters.Add(":address", _address);
					command.Parameters.Add(":name", _name);
					object obj = command.ExecuteScalar();
					string result = (obj == null) ? null : obj.ToString();
					return result;
				}
			}
		}

		/// <summary>
		/// An empty stored value counts as missing, so the default is returned both for no row and
		/// for "".
		/// </summary>
		public string GetConnectionSetting(string address, string settingname, string defaultvalue)
		{
			string result = GetConnectionSetting(address, settingname);
			if (result != null && result != "")
				return result;
			return defaultvalue;
		}

		#endregion

		#region ADD

		/// <summary>
		/// Inserts the connection, then looks up its id by name after leaving the lock. If several
		/// connections share the name, the id comes from whichever row the lookup returns first,
		/// and -1 comes back if the insert left no matching row.
		/// </summary>
		public int AddConnection(string connectionname, string connectiontype)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("insert into connections (name, type) values(:name, :type)", dbconnection))
				{
					command.Parameters.Add(":name", connectionname);
					command.Parameters.Add(":type", connectiontype);
					command.ExecuteNonQuery();
				}
			}
			return GetConnectionID(connectionname);
		}

		/// <summary>
		/// Inserts a call record whose address is always the fixed local owner name and whose
		/// stored timestamp comes from SQLite's clock. It then reads last_insert_rowid on the same
		/// connection while still holding the lock, so the id belongs to this insert. The same data
		/// is pushed as a CallRecord inside a result IQ. That record's timestamp is taken from the
		/// local DateTime.Now, not from the stored value. duration must parse as an int: a value
		/// like "12s" throws FormatException after the row has already been inserted.
		/// </summary>
		public int CallRecordAdd(string serverid, string servername, string name, string destination, string duration, string direction, string notes)
		{
			int id;
			lock (dbconnection)
			{
				string sql = "insert into callrecords (serverid, address, [name], number, duration, disposition, notes, [timestamp]) ";
				sql += "values(:serverid, :address, :name, :number, :duration, :disposition, :notes, DATETIME('NOW'))";
				using (SqliteCommand command = new SqliteCommand(sql, dbconnection))
				{
					command.Parameters.Add(":serverid", serverid);
					command.Parameters.Add(":address", "prinonia");
					command.Parameters.Add(":name", name);
					command.Parameters.Add(":number", destination);
					command.Parameters.Add(":duration", duration);
					command.Parameters.Add(":disposition", direction);
					command.Parameters.Add(":notes", notes);
					command.ExecuteNonQuery();
					// The same command object is reused, so its parameters remain bound but the
					// new query does not use them.
					command.CommandText = "select last_insert_rowid()";
					object obj = command.ExecuteScalar();
					SyneVio.Objects.CallRecord rec = new SyneVio.Objects.CallRecord();
					rec.Id = obj.ToString();
					id = int.Parse(rec.Id);
					rec.Name = name;
					rec.Number = destination;
					rec.Duration = int.Parse(duration);
					rec.Disposition = direction;
					rec.TimeStamp = System.DateTime.Now.ToString();
					SyneVio.Objects.CallRecordIq iq = new SyneVio.Objects.CallRecordIq(agsXMPP.protocol.client.IqType.result);
					iq.Type = agsXMPP.protocol.client.IqType.result;
					iq.Query.ChildNodes.Add(rec);
					PRINONIAService.ServiceStatics.Connections.Send(iq);
				}
			}
			return id;
		}

		/// <summary>
		/// Writes one row to the log table. Any exception here is swallowed and closes the shared
		/// connection, so later calls run against a closed connection.
		/// </summary>
		public void DebugOut(string address, string data)
		{
			try
			{
				lock (dbconnection)
				{
					using (SqliteCommand command = new SqliteCommand("insert into log (address, output) values(:address, :output)", dbconnection))
					{
						command.Parameters.Add(":address", address);
						command.Parameters.Add(":output", data);
						command.ExecuteNonQuery();
					}
				}
			}
			catch
			{
				dbconnection.Close();
			}
		}

		/// <summary>
		/// Answers a call-record request for the sender's bare JID, or for the fixed local owner
		/// name when the IQ has no From. The Total attribute holds the full count for that address,
		/// while at most 150 of the newest records are attached as children, so Total can be larger
		/// than the number of records sent. The IQ is then turned around, marked as a result and
		/// sent after the lock is released.
		/// </summary>
		public void SendCDR(agsXMPP.protocol.client.IQ iq)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select count(*) from callrecords where address=:address", dbconnection))
				{
					if (iq.From == null)
						command.Parameters.Add(":address", "prinonia");
					else
						command.Parameters.Add(":address", iq.From.Bare);
					iq.Query.Attributes.Add("Total", command.ExecuteScalar().ToString());
				}
				using (SqliteCommand command = new SqliteCommand("select callrecordid, serverid, address, [name], number, duration, [timestamp], disposition, notes from callrecords where address=:address order by [timestamp] desc LIMIT 0,150", dbconnection))
				{
					if (iq.From == null)
						command.Parameters.Add(":address", "prinonia");
					else
						command.Parameters.Add(":address", iq.From.Bare);
					SqliteDataReader reader = command.ExecuteReader();
					while (reader.Read())
					{
						SyneVio.Objects.CallRecord rec = new SyneVio.Objects.CallRecord();
						rec.Id = reader.GetString(0);
						rec.Name = reader.GetString(3);
						rec.Number = reader.GetString(4);
						// Duration is read as an int and the timestamp as text, in the order the
						// stored columns allow.
						rec.Duration = reader.GetInt32(5);
						rec.Disposition = reader.GetString(7);
						rec.TimeStamp = reader.GetString(6);
						iq.Query.ChildNodes.Add(rec);
					}
					reader.Close();
				}
			}
			iq.SwitchDirection();
			iq.Type = agsXMPP.protocol.client.IqType.result;
			PRINONIAService.ServiceStatics.Connections.Send(iq);
		}

		/// <summary>
		/// Fills one SettingsManager from the request in a fixed order: variables, then notes, then
		/// endpoints. Each loader receives the shared connection, and no lock is taken here.
		/// </summary>
		public SyneVio.Objects.SettingsManager LoadSettings(agsXMPP.protocol.client.IQ iq, string address)
		{
			SyneVio.Objects.SettingsManager sm = new SyneVio.Objects.SettingsManager();
			PRINONIAService.ServiceStatics.DebugOut("prinonia@service.example", "Loading notes for " + address);
			PRINONIA.Loader.LoadVariables(iq, dbconnection, sm);
			PRINONIA.Loader.LoadNotes(iq, dbconnection, sm);
			PRINONIA.Loader.LoadEndPoints(iq, dbconnection, sm);
			return sm;
		}

		public void InitSettings()
		{

		}

		/// <summary>
		/// Returns null when the address has no mobile with that device id. Otherwise it returns a
		/// device filled from the six selected columns. Name and status are not read.
		/// </summary>
		public SyneVio.Objects.MobileDevice GetMobile(string address, string deviceid)
		{
			lock (dbconnection)
			{
				PRINONIAService.ServiceStatics.DebugOut("prinonia@service.example", "Retrieving mobile \"" + deviceid + "\" for " + address);
				using (SqliteCommand command = new SqliteCommand("select deviceid, number, connectedaction, connectedtimeout, disconnectedaction, disconnectedtimeout from mobiles where address=:address and deviceid=:deviceid", dbconnection))
				{
					command.Parameters.Add(":address", address);
					command.Parameters.Add(":deviceid", deviceid);
					SqliteDataReader reader = command.ExecuteReader();
					SyneVio.Objects.MobileDevice d = null;
					if (reader.Read())
					{
						d = new SyneVio.Objects.MobileDevice();
						d.DeviceID = reader.GetString(0);
						d.Number = reader.GetString(1);
						d.ConnectedAction = reader.GetString(2);
						d.ConnectedTimeOut = reader.GetInt32(3);
						d.DisconnectedAction = reader.GetString(4);
						d.DisconnectedTimeOut = reader.GetInt32(5);
						reader.Close();
					}
					reader.Close();
					return d;
				}
			}
		}

		/// <summary>
		/// All nine parameters are bound before the query text is set, so one command serves either
		/// branch. GetMobile decides between them: a missing address and deviceid pair is inserted,
		/// otherwise the existing row is updated in place. GetMobile takes its own lock, and each
		/// branch then locks separately for its write.
		/// </summary>
		public void SaveMobile(string address, SyneVio.Objects.MobileDevice mobile)
		{
			using (SqliteCommand command = new SqliteCommand("", dbconnection))
			{
				command.Parameters.Add(":address", address);
				command.Parameters.Add(":deviceid", mobile.DeviceID);
				command.Parameters.Add(":name", mobile.Name);
				command.Parameters.Add(":number", mobile.Number);
				command.Parameters.Add(":connectedaction", mobile.ConnectedAction);
				command.Parameters.Add(":connectedtimeout", mobile.ConnectedTimeOut);
				command.Parameters.Add(":disconnectedaction", mobile.DisconnectedAction);
				command.Parameters.Add(":disconnectedtimeout", mobile.DisconnectedTimeOut);
				command.Parameters.Add(":status", mobile.Status);
				if (GetMobile(address, mobile.DeviceID) == null)
				{
					lock (dbconnection)
					{
						command.CommandText = "insert into mobiles (address, deviceid, name, number, connectedaction, connectedtimeout, disconnectedaction, disconnectedtimeout, status) values(:address, :deviceid, :name, :number, :connectedaction, :connectedtimeout, :disconnectedaction, :disconnectedtimeout, :status)";
						command.ExecuteNonQuery();
					}
				}
				else
				{
					lock (dbconnection)
					{
						command.CommandText = "update mobiles set [name]=:name, number=:number, connectedaction=:connectedaction, connectedtimeout=:connectedtimeout, disconnectedaction=:disconnectedaction, disconnectedtimeout=:disconnectedtimeout, status=:status where address=:address and deviceid=:deviceid";
						command.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Picks the channel of the address's endpoint with the lowest priority value, or null when
		/// the address has none. GetSetting uses this for "ConnectChannel".
		/// </summary>
		public string GetActiveEndPoint(string address)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select channel from endpoints where address=:address order by priority asc limit 1", dbconnection))
				{
					command.Parameters.Add(":address", address);
					object obj = command.ExecuteScalar();
					string result = (obj == null) ? null : obj.ToString();
					return result;
				}
			}
		}

		/// <summary>
		/// If endpointid is 0, the address is ignored; an empty or automatic channel falls back to the local channel
		/// </summary>
		public string GetEndPoint(string endpointid, string address)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select channel from endpoints where address=:address and endpointid=:endpointid limit 1", dbconnection))
				{
					command.Parameters.Add(":endpointid", endpointid);
					command.Parameters.Add(":address", address);
					if (endpointid == "0")
						command.CommandText = "select channel from endpoints where endpointid=:endpointid limit 1";
					object obj = command.ExecuteScalar();
					if (obj == null || (string)obj == "" || (string)obj == "Automatic")
						obj = "Local/" + PRINONIAService.ServiceStatics.Connections.ConnectUsername + "@prinonia";
					string result = obj.ToString();
					return result;
				}
			}
		}

		/// <summary>
		/// Updates or inserts a setting keyed by SaveName and address. The :value parameter is
		/// added only after the existence check, since the select does not use it. When a row
		/// already exists its value is updated and no second row is created.
		/// </summary>
		public void SaveSetting(string address, SyneVio.Objects.VariablePro v)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select value from settings where name=:name and address=:address", dbconnection))
				{
					command.Parameters.Add(":address", address);
					command.Parameters.Add(":name", v.SaveName);
					object result = command.ExecuteScalar();
					command.Parameters.Add(":value", v.Value);
					if (result == null)
					{
						command.CommandText = "insert into settings (address, name, value) values(:address, :name, :value)";
						command.ExecuteNonQuery();
					}
					else
					{
						command.CommandText = "update settings set value=:value where name=:name and address=:address";
						command.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Manages only the single endpoint row with endpointid 0. The serverid argument is not
		/// used, and an inserted row always gets serverid 0. delete takes precedence and removes
		/// that row whether or not it exists. Otherwise the row is inserted when absent and
		/// overwritten with the given address, channel, owned flag (stored as 1 or 0), priority and
		/// name when present.
		/// </summary>
		public void UpdateChannel(int serverid, string address, string channel, bool owned, int priority, string name, bool delete)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select serverid from endpoints where endpointid=0 limit 1", dbconnection))
				{
					object obj = command.ExecuteScalar();
					command.Parameters.Add(":address", address);
					command.Parameters.Add(":channel", channel);
					command.Parameters.Add(":owned", owned ? 1 : 0);
					command.Parameters.Add(":priority", priority);
					command.Parameters.Add(":name", name);
					if (obj == null && !delete)
					{
						command.CommandText = "insert into endpoints (endpointid, serverid, address, channel, owned, priority, [name]) values(0, 0, :address, :channel, :owned, :priority, :name)";
						command.ExecuteNonQuery();
					}
					else
						if (delete)
						{
							command.CommandText = "delete from endpoints where endpointid=0";
							command.ExecuteNonQuery();
						}
						else
						{
							command.CommandText = "update endpoints set address=:address, channel=:channel, owned=:owned, priority=:priority, name=:name where endpointid=0";
							command.ExecuteNonQuery();
						}
				}
			}
		}

		/// <summary>
		/// Reads the credentials of server row 0. Both outputs stay null and false is returned when
		/// that row does not exist.
		/// </summary>
		public bool GetServerCredentials(out string address, out string password)
		{
			address = null;
			password = null;
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select address, password from servers where serverid=0", dbconnection))
				{
					bool result = false;
					SqliteDataReader reader = command.ExecuteReader();
					if (reader.Read())
					{
						address = reader.GetString(0);
						password = reader.GetString(1);
						reader.Close();
						result = true;
					}
					reader.Close();
					return result;
				}
			}
		}

		/// <summary>
		/// Updates or inserts server row 0 only. Its existence is checked first, so repeated calls
		/// update the one row and never add a second.
		/// </summary>
		public void UpdateServerCredentials(string address, string password)
		{
			lock (dbconnection)
			{
				using (SqliteCommand command = new SqliteCommand("select serverid from servers where serverid=0 limit 1", dbconnection))
				{
					object obj = command.ExecuteScalar();
					command.Parameters.Add(":address", address);
					command.Parameters.Add(":password", password);
					if (obj == null)
					{
						command.CommandText = "insert into servers (serverid, address, password) values(0, :address, :password)";
						command.ExecuteNonQuery();
					}
					else
					{
						command.CommandText = "update servers set address=:address, password=:password where serverid=0";
						command.ExecuteNonQuery();
					}
				}
			}
		}

		#endregion
	}
}
