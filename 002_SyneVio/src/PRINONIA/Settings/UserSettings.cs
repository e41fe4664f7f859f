/*
 * Builds a static list of PRINONIA settings. InitSettings registers each setting with its display
 * text, default value and whether it can be edited. Each registration reads any stored value from
 * the global, per-user or service store chosen by its location. A setting that offers choices is
 * kept as one comma list: the first item is the current value and the other items are the options.
 * GetVariable looks entries up by save name, SaveSettings writes back those that report a change,
 * and CheckRemoteSettings walks the list with an index that lasts between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PRINONIA.Settings
{
    /// <summary>
    /// Manages PRINONIA user settings
    /// </summary>
    public static class UserSettings
    {
        public static bool IsInitialized = false;
        /// <summary>
        /// Shared by every method here: InitSettings appends to it and GetVariable may append to
        /// it. Lookups return the first entry whose save name matches, so a second InitSettings
        /// call adds entries that lookups never reach.
        /// </summary>
        public static List<SyneVio.Objects.VariablePro> Variables = new List<SyneVio.Objects.VariablePro>();
        public static string Username = "";
        /// <summary>
        /// Position of CheckRemoteSettings in Variables. -1 means no entry has been visited yet,
        /// and no shown code sets it back.
        /// </summary>
        private static int checkindex = -1;

        /// <summary>
        /// Load all settings from a stored configuration
        /// </summary>

        public static void InitSettings()
        {
            // The four-argument overload passes no default, so Value stays null unless the store
            // holds a value.
            VariableAdd(SyneVio.Objects.Location.LocalGlobal, "", "InstallDate", false);
            VariableAdd(SyneVio.Objects.Location.LocalGlobal, "", "InstallTime", false);
            VariableAdd(SyneVio.Objects.Location.LocalGlobal, "Full Name", "LicenseFullName", false);
            VariableAdd(SyneVio.Objects.Location.LocalGlobal, "Company", "LicenseCompany", false);

            // A default with commas is a choice list: the first item is the value and the rest are
            // the options offered, so "yes,Yes,No" holds "yes" with the options Yes and No.
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Can PRINONIA check for updates?", "Update", "yes,Yes,No", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Apply updates automatically or manually?", "UpdateMode", "manual,Automatic,Manual", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "Address", "", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "Password", "", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "PasswordRemember", "PasswordRemember", "yes", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "ConnectAuto", "ConnectAuto", "yes", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Use 3D graphics", "Use3D", "no,Yes,No", false);

            //place the rectangles for the forms so they are all being defined on the same monitor
            double left;
            double top;
            double x;
            double y;

            // Both default window positions are measured from the top-right of the primary
            // screen's working area. Example: a working area at 0,0 that is 1920 wide gives left =
            // 1920 - 145 - 70 = 1705 and top = 35.
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            left = workingArea.Left + workingArea.Width - 145 - 70;
            top = workingArea.Top + 35;

            // Login and Deskbar get the same default position, rounded to an integer and stored as
            // text like every other value.
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "LoginLeft", Convert.ToInt32(left).ToString(), false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "LoginTop", Convert.ToInt32(top).ToString(), false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "DeskbarLeft", Convert.ToInt32(left).ToString(), false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "DeskbarTop", Convert.ToInt32(top).ToString(), false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "DeskarCollapsed", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "DeskbarOpacity", "1", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "DeskbarAutoCollapseExpand", "no", false);

            // The roster default sits 30 px further left and 15 px lower than the login default;
            // in the 1920-wide example, x = 1675 and y = 50.
            x = workingArea.Left + workingArea.Width - 145 - 100;
            y = workingArea.Top + 50;

            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RosterLeft", Convert.ToInt32(x).ToString(), false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RosterTop", Convert.ToInt32(y).ToString(), false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RosterWidth", "225", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RosterHeight", "600", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RecentCallsLeft", "0", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RecentCallsTop", "0", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RecentCallsWidth", "500", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "", "RecentCallsHeight", "400", false);

            VariableAdd(SyneVio.Objects.Location.LocalUser, "Always On Top", "MainAlwaysOnTop", "yes,Yes,No", false);

            VariableAdd(SyneVio.Objects.Location.LocalUser, "Use Outlook to enhance caller ID", "OutlookCallerID", "yes,Yes,No", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Index Outlook contacts", "OutlookSearch", "yes,Yes,No", false);

            // ConnectService and ConnectServer are the only entries in this method registered as
            // user-editable.
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Service", "ConnectService", "Asterisk,Asterisk,Asterisk (AA50),Switchvox", true);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Use Thunderbird to enhance caller ID", "ThunderbirdCallerID", "yes,Yes,No", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Index Thunderbird contacts", "ThunderbirdSearch", "yes,Yes,No", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Server", "ConnectServer", "Automatic", true, "Enter the IP address or host name for your Asterisk server here.\r\nYou may also override the default port. i.e. 192.168.0.2:500");

            VariableAdd(SyneVio.Objects.Location.LocalUser, "ContactsIndexed", "ContactsIndexed", "No", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Encryption", "ConnectEncryption", "StartTLS,None,StartTLS,SSL", false);
            VariableAdd(SyneVio.Objects.Location.LocalUser, "Resource", "ConnectResource", "PRINONIA", false);

            // A Service setting is read from the service data store under the "prinonia" section,
            // not from the local stores.
            VariableAdd(SyneVio.Objects.Location.Service, "CRM", "ConnectCRMPath", "", false, "This is the path to your CRM. i.e. http://sugarcrm.internal/?lookup=$cidnumber");
        }

        /// <summary>
        /// In these overloads, an omitted default becomes null and an omitted tooltip becomes null.
        /// An omitted usereditable becomes true. Each overload forwards to the six-argument form.
        /// </summary>
        private static void VariableAdd(SyneVio.Objects.Location location, string displaytext, string savename, bool usereditable)
        {
            VariableAdd(location, displaytext, savename, null, usereditable, null);
        }

        private static void VariableAdd(SyneVio.Objects.Location location, string displaytext, string savename)
        {
            VariableAdd(location, displaytext, savename, null, true, null);
        }

        private static void VariableAdd(SyneVio.Objects.Location location, string displaytext, string savename, string tooltip)
        {
            VariableAdd(location, displaytext, savename, null, true, tooltip);
        }

        private static void VariableAdd(SyneVio.Objects.Location location, string displaytext, string savename, string defaultvalue, bool usereditable)
        {
            VariableAdd(location, displaytext, savename, defaultvalue, usereditable, null);
        }

        /// <summary>
        /// Fills a VariablePro from the arguments, then replaces its default with any value stored
        /// for its location. IsSet records whether a stored value was found. For a location outside
        /// the three cases no store is read and IsSet is left as constructed.
        /// </summary>
        private static void VariableAdd(SyneVio.Objects.Location location, string displaytext, string savename, string defaultvalue, bool usereditable, string tooltip)
        {
            SyneVio.Objects.VariablePro v = new SyneVio.Objects.VariablePro();
            v.Location = location;
            v.SaveName = savename;
            v.Value = defaultvalue;
            v.UserEditable = usereditable;
            v.DisplayName = displaytext;
            v.ToolTip = tooltip;

            string setting = null;
            switch (v.Location)
            {
                case SyneVio.Objects.Location.LocalGlobal:
                    setting = SyneVio.Statics.DataGlobal.GetSetting("prinonia", savename);
                    v.IsSet = (setting != null);
                    break;
                case SyneVio.Objects.Location.LocalUser:
                    setting = SyneVio.Statics.Data.GetSetting(savename);
                    v.IsSet = (setting != null);
                    break;
                case SyneVio.Objects.Location.Service:
                    setting = PRINONIAService.ServiceStatics.Data.GetSetting("prinonia", savename);
                    v.IsSet = (setting != null);
                    break;
            }

            // A stored value holds only the selection, so the options after the first comma of the
            // default are appended again. Example: stored "no" with default "yes,Yes,No" becomes
            // "no,Yes,No".
            if (setting != null)
            {
                //add the setting from the possible dropdown description
                if (defaultvalue != null && defaultvalue.Contains(","))
                {
                    setting = setting + "," + defaultvalue.Substring(defaultvalue.IndexOf(",") + 1);
                }
                v.Value = setting;
            }

            Variables.Add(v);
        }

        /// <summary>
        /// Only entries whose HasChanged is true are passed to SaveChanges; unchanged entries are
        /// not written.
        /// </summary>
        public static void SaveSettings()
        {
            for (int i = 0; i < Variables.Count; i++)
            {
                SyneVio.Objects.VariablePro v = Variables[i];
                if (v.HasChanged)
                {
                    v.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Steps through each stored variable in turn
        /// </summary>
        /// <returns></returns>

        public static bool CheckRemoteSettings()
        {
            // Each call advances the shared index and calls itself once for every remaining entry,
            // so one call visits every entry from the current position and returns true. Because
            // the index is never reset, later calls return true at once.
            checkindex++;

            if (checkindex < Variables.Count)
            {
                SyneVio.Objects.VariablePro v = Variables[checkindex];
                return CheckRemoteSettings();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Linear search by SaveName that returns the first match. On a miss it logs a debug line
        /// and appends a new VariablePro with only SaveName set, so callers never receive null and
        /// later calls find the same entry.
        /// </summary>
        public static SyneVio.Objects.VariablePro GetVariable(string setting)
        {
            //search current items for setting
            for (int i = 0; i < Variables.Count; i++)
            {
                SyneVio.Objects.VariablePro v = Variables[i];
                if (v.SaveName == setting)
                {
                    return v;
                }
            }
            //setting couldn't be found, create a temp setting
            SyneVio.Statics.DebugOut("No setting by that name was found, creating one now. (" + setting + ")");
            SyneVio.Objects.VariablePro v1 = new SyneVio.Objects.VariablePro();
            v1.SaveName = setting;
            Variables.Add(v1);
            return v1;
        }

        /// <summary>
        /// Returns fixed answers for the two setting names it checks and null for any other name.
        /// </summary>
        public static string GetDeviceVariable(string address, string setting)
        {
            if (setting == "ForwardAway") { return "yes"; } else if (setting == "ForwardTo") { return "anumber"; }
            return null;
        }
    }
}
