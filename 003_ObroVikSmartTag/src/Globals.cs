/*
 * Holds shared helpers and constants for a smart tag component that works with host applications.
 * An event-args class carries the details of a performed smart tag action. Globals does
 * case-insensitive string work under one shared culture, lists installed runtime folders, and
 * checks whether a host application is registered. For that check, Globals.IndexOfApp turns a host
 * value into an index into the parallel name and ProgID arrays in Consts.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Globalization;

namespace ObroVik.SmartTag
{
	#region OBDELIXSmartTagActionEventArgs
	/// <summary>
	/// Contains information about the smart tag action performed.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)] 
	public class OBDELIXSmartTagActionEventArgs: EventArgs
	{
		private string appName;
		private object targetObj;
		private string text;
		private string xml;
		private int localeID;
		/// <summary>
		/// Initializes an instance of the OBDELIXSmartTagActionEventArgs class.
		/// </summary>
		/// <param name="appName">A string representing the name of the host application.</param>
		/// <param name="targetObj">An object representing the target object of the smart tag action.</param>
		/// <param name="text">A string representing the name of the smart tag label whose action is performed.</param>
		/// <param name="xml">A string representing the name of the XML element mapped to the smart tag.</param>
		/// <param name="localeID">An integer representing the current locale ID.</param>
		public OBDELIXSmartTagActionEventArgs(string appName, 
			object targetObj, 
			string text, 
			string xml, 
			int localeID)
		{
			// The constructor stores each argument unchecked, so null strings or a null target
			// pass through unchanged to the read-only properties.
			this.appName = appName;
			this.targetObj = targetObj;
			this.text = text;
			this.xml = xml;
			this.localeID = localeID;
		}
		/// <summary>
		/// Gets the name of the host Office application. (Read-only)
		/// </summary>
		public string AppName
		{
			get
			{
				return appName;
			}
		}
		/// <summary>
		/// Gets the target object of the smart tag action. (Read-only)
		/// </summary>
		public object TargetObj
		{
			get
			{
				return targetObj;
			}
		}
		/// <summary>
		/// Gets the text of the smart tag label whose action is performed. (Read-only)
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
		}
		/// <summary>
		/// Gets the XML element mapped to the smart tag. (Read-only)
		/// </summary>
		public string Xml
		{
			get
			{
				return xml;
			}
		}
		/// <summary>
		/// Gets the current locale ID. (Read-only)
		/// </summary>
		public int LocaleID
		{
			get
			{
				return localeID;
			}
		}
	}
	#endregion

	/// <summary>
	/// Every helper here reads OBDELIXCultureInfo on each call, so case-insensitive matching and
	/// casing do not vary with the user's regional settings.
	/// </summary>
	internal class Globals
	{
		/// <summary>
		/// This field is public and writable; assigning another culture changes the result of every
		/// comparison, search and case conversion below.
		/// </summary>
		public static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;

		public static bool CompareOBDELIXStrings(string str1, string str2)
		{
			// Compares with ignoreCase true, so "Excel" and "EXCEL" match; two null strings
			// compare equal, while null against any string does not.
			if(string.Compare(str1, str2, true, OBDELIXCultureInfo) == 0) 
				return true;
			else
				return false;
		}

		public static int IndexOfOBDELIXString(string source, string str)
		{
			// Returns the zero-based position of the first case-insensitive match, or -1 when str
			// does not occur in source.
			return OBDELIXCultureInfo.CompareInfo.IndexOf(source, str, 
				System.Globalization.CompareOptions.IgnoreCase);
		}

		public static int IndexOfOBDELIXString(string source, string str, int startPos)
		{
			// Searches from startPos to the end of source, which lets a caller resume after an
			// earlier match.
			return OBDELIXCultureInfo.CompareInfo.IndexOf(source, str, startPos, 
				System.Globalization.CompareOptions.IgnoreCase);
		}
    
		public static string ToUpperOBDELIXString(string source)
		{
			return source.ToUpper(OBDELIXCultureInfo);
		}
    
		public static char ToUpperOBDELIXChar(char ch)
		{
			return Char.ToUpper(ch, OBDELIXCultureInfo);
		}
    
		public static string ToLowerOBDELIXString(string source)
		{
			return source.ToLower(OBDELIXCultureInfo);
		}
    
		public static char ToLowerOBDELIXChar(char ch)
		{
			return Char.ToLower(ch, OBDELIXCultureInfo);
		}

		/// <summary>
		/// Returns folder names such as "v2.0.50727" for each runtime folder under the registered
		/// install root that holds CONFIG\machine.config; any exception is swallowed, so the list
		/// may be empty or hold only the folders added before the failure.
		/// </summary>
		public static System.Collections.ArrayList GetFrameworkVersions()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			try 
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
				{
					if (reg.CurrentKey != null)
					{
						// A missing InstallRoot value falls back to an empty string, which skips
						// the folder scan.
						string dotNetRoot = (string) reg.CurrentKey.GetValue("InstallRoot", string.Empty);
						if (dotNetRoot != string.Empty)
						{
							// The "v?.*" pattern keeps only folders whose names start with "v",
							// one character and a dot; the machine.config test then drops folders
							// without a configuration.
							string[] folders = System.IO.Directory.GetDirectories(dotNetRoot , "v?.*");
							for(int i = 0; i < folders.Length; i++)
								if (System.IO.File.Exists(System.IO.Path.Combine(folders[i], @"CONFIG\machine.config")))
									list.Add(System.IO.Path.GetFileName(folders[i]));
						}
					}
				}
			} 
			catch 
			{
			}
			return list;
		}

		/// <summary>
		/// Finds where the field named by host.ToString() sits among its type's public static
		/// fields, and that position indexes the Consts arrays. If ToString names no such field,
		/// GetField yields null and the result is -1.
		/// </summary>
		public static int IndexOfApp(OBDELIXOfficeHostApp host)
		{
			System.Reflection.FieldInfo[] fi = host.GetType().GetFields(
				System.Reflection.BindingFlags.Public | 
				System.Reflection.BindingFlags.Static | 
				System.Reflection.BindingFlags.GetField);
			return System.Array.IndexOf(fi, 
				host.GetType().GetField(host.ToString(), 
				System.Reflection.BindingFlags.Public | 
				System.Reflection.BindingFlags.Static | 
				System.Reflection.BindingFlags.GetField));
		}

		public static bool IsHostAppInstalled(OBDELIXOfficeHostApp host)
		{
			#region installed or not
			// First tries the ProgID without a version suffix, such as "Excel.Application".
			Type t = Type.GetTypeFromProgID(Consts.obdelixOfficeProgIDs[Globals.IndexOfApp(host)], false);
			if(t == null)
			{
				try 
				{
					// Used only when that lookup fails. The subkey names under this key are read
					// as version numbers so a versioned ProgID can be tried.
					using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office", false)) 
					{
						if (reg.CurrentKey != null)
						{
							double maxVer = 0;
							double ver = 0;
							string[] subkeys = reg.CurrentKey.GetSubKeyNames();
							for(int i = 0; i < subkeys.Length; i++)
							{
								// Reset on each pass so a subkey that fails to parse is not
								// compared using the previous subkey's value.
								ver = 0;
								try 
								{
									// Parses with invariant rules, so "11.0" gives 11 and "12.0"
									// gives 12, while names like "Common" throw and are skipped.
									ver = System.Convert.ToDouble(subkeys[i], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
								}
								catch{}
								if(ver > maxVer)
									maxVer = ver;
							}
							// Zero means no subkey parsed as a positive number, so no versioned
							// lookup is tried. With a maximum of 12 the ProgID becomes
							// "Excel.Application.12". Because maxVer.ToString() follows the
							// current culture, 12.5 may print as "12,5", and Replace turns that
							// into "12.5".
							if(maxVer != 0)
								t = Type.GetTypeFromProgID(Consts.obdelixOfficeProgIDs[Globals.IndexOfApp(host)] + "." + maxVer.ToString().Replace(",", "."), false);
						}
					}
				} 
				catch 
				{}
			}
			// True when either lookup found a registered type; registry errors are swallowed and
			// fall through to false unless the first lookup had already succeeded.
			return t != null;
			#endregion
		}
	}

	internal class Consts
	{
		/// <summary>
		/// Start mode names used as string constants.
		/// </summary>
		public static readonly string[] obdelixStartModeNames = new string[] { "FIRSTSTART", "NORMAL", "UNINSTALL" };
		/// <summary>
		/// These three arrays and obdelixOfficeProgIDs are parallel and indexed by IndexOfApp; entry 0
		/// is "(None)".
		/// </summary>
		public static readonly string[] obdelixOfficeAppNames = new string[] { "(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "Microsoft Project", "FrontPage", "Microsoft MapPoint", "Visio", "Microsoft Publisher" };
		/// <summary>
		/// Key names match the display names except at some indexes, for example "MS Project"
		/// against "Microsoft Project" at index 6, so callers must pick the array that fits their
		/// use.
		/// </summary>
		public static readonly string[] obdelixOfficeAppKeys = new string[] { "(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "MS Project", "FrontPage", "MapPoint", "Visio", "Publisher" };
		public static readonly string[] obdelixOfficeProgIDs = new string[] { "(None)", "Excel.Application", "Word.Application", "Outlook.Application", "PowerPoint.Application", "Access.Application", "MSProject.Application", "FrontPage.Application", "MapPoint.Application", "Visio.Application", "Publisher.Application" }; 
		/// <summary>
		/// These interface IDs have no braces, unlike the application IDs below, which include
		/// them.
		/// </summary>
		public const string SmartTagRecognizerID = "3C6C0440-A27D-11D3-BD33-D80C46980A07";
		public const string SmartTagPropertiesID = "54F37842-CDD7-11D3-B2D4-00500489D6A3";
		public const string SmartTagRecognizerSiteID = "9BF068D0-B735-11D3-B2CF-00500489D6A3";
		public const string SmartTagActionID = "3B744D8F-B8A5-11D3-B2CF-00500489D6A3";
		public const string SmartTagRecognizerSite2ID = "347958C0-E86F-4865-97C8-BED31E4C28E0";
		public const string SmartTagTokenPropertiesID = "9BF068D0-B736-11D3-B2CF-00500489D6A6";
		public const string SmartTagTokenListID = "9BF068D0-B736-11D3-B2CF-00500489D6A4";
		public const string SmartTagTokenID = "9BF068D0-B736-11D3-B2CF-00500489D6A5";
		public const string SmartTagRecognizer2ID = "D4C62D17-6162-41DE-BE24-5B1D3F529CC3";
		public const string SmartTagAction2ID = "5073BDEB-E480-4024-887E-22923C004444";
		// Setup
		public const string OBDELIXLibraryID = "00000000-0000-0000-0000-000000000000";
		public const string CreateITypeLibID = "00020406-0000-0000-C000-000000000046";
		public const string AssemblyCacheID = "E707DCDE-D1CD-11D2-BAB9-00C04F8ECEAE";
		public const string AssemblyNameID = "CD193BC0-B4BC-11d2-9833-00C04FC31D2E";
		public const string InstallReferenceItemID = "582DAC66-E678-449F-ABA6-6FAAEC8A9394";
		public const string InstallReferenceEnumID = "56B1A988-7C0C-4AA2-8639-C3EB5A90226F";
		// Apps IDs
		public const string ExcelID = "{00020813-0000-0000-C000-000000000046}";
		public const string WordID = "{00020905-0000-0000-C000-000000000046}";
		public const string OutlookID = "{00062FFF-0000-0000-C000-000000000046}";
		public const string PowerPointID = "{91493440-5A91-11CF-8700-00AA0060263B}";
		public const string AccessID = "{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}";
		public const string ProjectID = "{A7107640-94DF-1068-855E-00DD01075445}";
		public const string FrontPageID = "{3824BCD5-7042-11CE-8E17-0020AF9F9648}";
		public const string MapPointID = "{15A40120-24D2-4FDB-8155-5F65FCE7017F}";
		public const string VisioID = "{00021A98-0000-0000-C000-000000000046}";
		public const string PublisherID = "{0002123C-0000-0000-C000-000000000046}";
		// Registry
		public const string obdelixProductRegKey = @"SOFTWARE\Add-in Express\OBDELIX NET 3 Professional\";
		public const string obdelixInstRegKey = @"SOFTWARE\Add-in Express\InstalledProducts\";
		public const string obdelixProductInstRegKey = @"SOFTWARE\Add-in Express\InstalledProducts\Add-in Express 2007 for .NET\";
		/// <summary>
		/// Composite format templates for string.Format. Here {0} and {1} are filled in that order
		/// to build a key under the Office AddIns branch.
		/// </summary>
		public const string obdelixAddInRegKey = @"Software\Microsoft\Office\{0}\AddIns\{1}";
		/// <summary>
		/// Same shape as the template above but without the Office segment, so the key sits
		/// directly under Software\Microsoft\{0}.
		/// </summary>
		public const string obdelixMapPointAndVisioRegKey = @"Software\Microsoft\{0}\AddIns\{1}";
		/// <summary>
		/// The template appends ".0" itself, so {0} takes only the major version: 12 gives
		/// Software\Microsoft\Office\12.0\Excel\Options.
		/// </summary>
		public const string obdelixExcelAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Excel\Options";
		public const string obdelixWordAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Word\Options";
	}
}
