namespace ObroVik.SmartTag {
	using System;
	using Microsoft.Win32;
	using System.Runtime.InteropServices;
	using System.Collections;
	using System.Windows.Forms;
	using System.IO;
	using System.Reflection;

	/// <summary>
	///  OBDELIXSmartTagActionImpl class. For internal use.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("C8EEF694-E009-49ec-ADCD-A47EBDF1803F")]
	public class OBDELIXSmartTagActionImpl : ISmartTagAction, ISmartTagAction2, IDisposable {
		private bool disposed;
		private SortedList smartTags;
		private int tagCount;
		private OBDELIXSmartTagModule module;

		/// <summary>
		///  Initializes a new instance of the class.
		/// </summary>
		public OBDELIXSmartTagActionImpl(Type moduleType) {
			// One module instance is shared by every instance of this class, and only the first
			// constructor creates it. If creation fails, or the type is not an OBDELIXSmartTagModule,
			// the module stays null and the instance has no tags.
			if (OBDELIXSmartTagGlobal.SmartTagModule == null) {
				try {
					OBDELIXSmartTagGlobal.SmartTagModule = Activator.CreateInstance(moduleType) as OBDELIXSmartTagModule;
				}
				catch (Exception e) {
					MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			this.module = OBDELIXSmartTagGlobal.SmartTagModule;
			if (this.module != null) {
				this.smartTags = new SortedList();
				if (this.module.GetContainer() != null) {
					for (int i = 0; i < this.module.GetContainer().Components.Count; i++) {
						if (this.module.GetContainer().Components[i] is OBDELIXSmartTag) {
							this.tagCount++;
							// Keys start at 1 and run without gaps, in component order. The
							// indexer and the loops over 1..Count depend on this layout.
							this.smartTags[this.tagCount] = this.module.GetContainer().Components[i];
						}
					}
				}
			}
		}

		/// <summary>
		///  Destructor.
		/// </summary>
		~OBDELIXSmartTagActionImpl() {
			this.Dispose();
		}

		/// <summary>
		///  Cleans up all resources associated with the object.
		/// </summary>
		public void Dispose() {
			if (!this.disposed) {
				this.disposed = true;
				if (this.module != null) {
					// The module disposed here is the same instance held in
					// OBDELIXSmartTagGlobal.SmartTagModule.
					this.smartTags.Clear();
					this.module.Dispose();
				}
			}
			// Runs on every call, including repeated ones. Cleanup itself happens at most once
			// because of the disposed flag.
			GC.SuppressFinalize(this);
		}

		private OBDELIXSmartTag this[int key] {
			get {
				// The key is 1-based. Out-of-range keys, including 0 and negatives, return null
				// instead of throwing.
				if (key > 0 && key <= this.smartTags.Count) {
					return this.smartTags[key] as OBDELIXSmartTag;
				}
				return null;
			}
		}

		private int SmartTagsCount {
			get {return this.smartTags.Count;}
		}

		/// <summary>
		///  Provides a SmartTagModule instance to use in conjunction applications.
		/// </summary>
		public OBDELIXSmartTagModule SmartTagModule {
			get {return this.module;}
		}

		private int GetOfficeVersion() {
			try {
				using (OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey (@"Excel.Application\CurVer", false)) {
					if (key.CurrentKey != null) {
						// The CurVer default value looks like "Excel.Application.16", and the text
						// after the last dot gives 16. A suffix that is not a number throws inside
						// the try, the error is reported, and the method returns 9.
						string s = key.CurrentKey.GetValue("", "Excel.Application.9").ToString();
						int n = s.LastIndexOf(".");
						if (n >= 0) {
							s = s.Remove(0, n+1);
							return Convert.ToInt32(s);
						}
					}
				}

				using (OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey (@"Word.Application\CurVer", false)) {
					if (key.CurrentKey != null) {
						string s = key.CurrentKey.GetValue("", "Word.Application.9").ToString();
						int n = s.LastIndexOf(".");
						if (n >= 0) {
							s = s.Remove(0, n+1);
							return Convert.ToInt32(s);
						}
					}
				}
			}
			catch (Exception e) {
				this.module.DoError(this, e);
			}
			// Returned when neither CurVer key exists or neither value contains a dot.
			return 9;
		}

		/// <summary>
		///  Retrieves the SmartTag caption from the SmartTag list index using specified locale ID.
		/// </summary>
		/// <param name="smartTagID">A SmartTag index</param>
		/// <param name="localeID">The unique ID of the locale to use</param>
		/// <returns>A SmartTag caption</returns>
		string ISmartTagAction.get_SmartTagCaption(int smartTagID, int localeID) {
			if (this.module != null) {
				OBDELIXSmartTag tag = this[smartTagID];
				if (tag != null) {
					// An empty caption for the requested locale falls back to the locale 0 entry.
					string s = tag.Caption[localeID];
					if ((s != null) && (s != string.Empty)) {
						return s;
					}
					return tag.Caption[0];
				}
			}
			return null;
		}

		/// <summary>
		///  Returns the name of the specified SmartTag with format: libraryname#smarttagname 
		///  where libraryname is the namespace of the SmartTag, and smarttagname is the name of the SmartTag.  
		/// </summary>
		/// <param name="smartTagID">A SmartTag index</param>
		/// <returns>Fully-qualified name of SmartTag</returns>
		string ISmartTagAction.get_SmartTagName(int smartTagID) {
			if (this.module != null) {
				OBDELIXSmartTag tag = this[smartTagID];
				if (tag != null) {
					// The other methods rebuild the name in this same "NamespaceURI#OBDELIXTag" form
					// to look tags up. All places must keep the same format.
					return this.module.NamespaceURI + "#" + tag.OBDELIXTag;
				}
			}
			return null;
		}

		/// <summary>
		///  Returns the number of items in the specified SmartTag's item list.
		/// </summary>
		/// <param name="smartTagName">the name of the SmartTag to check</param>
		/// <returns>The number of items in the item list of the specified SmartTag</returns>
		int ISmartTagAction.get_VerbCount(string smartTagName) {
			for (int i = 1; i <= this.smartTags.Count; i++) {
				OBDELIXSmartTag smartTag = this.smartTags[i] as OBDELIXSmartTag;
				if (smartTagName == this.module.NamespaceURI + "#" + smartTag.OBDELIXTag) {
					try {
						// ActionNeeded is raised before the count is read, so handlers can still
						// fill or change Actions. If a handler throws, the error goes to DoError
						// and the count is still returned.
						smartTag.DoActionNeeded(smartTag, EventArgs.Empty);
					}
					catch (System.Exception e) {
						this.module.DoError(this, OBDELIXExternalException.Wrap(e));
					}
					return smartTag.Actions.Count;
				}
			}
			return 0;
		}

		/// <summary>
		///  Retrieves the SmartTag library description using the specified locale ID.
		/// </summary>
		/// <param name="localeID">The unique ID of the locale to use</param>
		/// <returns>SmartTag library description</returns>
		string ISmartTagAction.get_Desc(int localeID) {
			if (this.module != null) {
				string s = this.module.Description[localeID];
				if ((s != null) && (s != string.Empty)) {
					return s;
				}
				return this.module.Description[0];
			}
			return null;
		}

		/// <summary>
		///  Retrieves the unique identifier for the SmartTag item in the list for the specified 
		///  SmartTag and item index.
		/// </summary>
		/// <param name="smartTagName">A fully qualified SmartTag name</param>
		/// <param name="verbIndex">The index in the specified SmartTag's item list of the item which we require the unique identifier for.</param>
		/// <returns>Unique identifier for specified SmartTag item list item</returns>
		int ISmartTagAction.get_VerbID(string smartTagName, int verbIndex) {
			for (int i = 1; i <= this.smartTags.Count; i++) {
				OBDELIXSmartTag smartTag = this.smartTags[i] as OBDELIXSmartTag;
				if (smartTagName == this.module.NamespaceURI + "#" + smartTag.OBDELIXTag) {
					// Verb IDs are assigned here, not when the tag is built, as tag position * 100
					// + 1-based verb index. For example, the 2nd tag's 3rd verb gets 203. The IDs
					// stay distinct only while each tag has fewer than 100 actions. The caption,
					// name and invoke lookups by ID can only find verbs that have passed through
					// here.
					smartTag.Actions[verbIndex-1].VerbID = i*100 + verbIndex;
					return smartTag.Actions[verbIndex-1].VerbID;
				}
			}
			return 0;
		}

		/// <summary>
		///  Retrieves the SmartTag library name using the specified locale ID.
		/// </summary>
		/// <param name="localeID">The unique ID of the locale to use</param>
		/// <returns>SmartTag library name</returns>
		string ISmartTagAction.get_Name(int localeID) {
			if (this.module != null) {
				string s = this.module.LibraryName[localeID];
				if ((s != null) && (s != string.Empty)) {
					return s;
				}
				return this.module.LibraryName[0];
			}
			return null;
		}

		/// <summary>
		///  Retrieves the caption of the item with a specified unique identifier.
		/// </summary>
		/// <param name="verbID">A unique identifier for an item</param>
		/// <param name="applicationName">The name of the application that is invoking this method.</param>
		/// <param name="localeID">The unique ID of the locale to use</param>
		/// <returns>The caption of the item in the list</returns>
		string ISmartTagAction.get_VerbCaptionFromID(int verbID, string applicationName, int localeID) {
			string s;
			OBDELIXSmartTag smartTag;
			for (int i = 1; i <= this.smartTags.Count; i++) {
				smartTag = this.smartTags[i] as OBDELIXSmartTag;
				for (int j = 0; j < smartTag.Actions.Count; j++) {
					// The search is linear and the first action with a matching VerbID wins.
					if (smartTag.Actions[j].VerbID == verbID) {
						s = smartTag.Actions[j].Caption[localeID];
						if ((s != null) && (s != string.Empty)) {
							return s;
						}
						return smartTag.Actions[j].Caption[0];
					}
				}
			}
			return null;
		}

		/// <summary>
		///  Called when the item in the SmartTag item list for which the method being  
		///  requested has the specified unique identifier. 
		/// </summary>
		/// <param name="verbID">A unique identifier for an item</param>
		/// <param name="applicationName">The name of the application that is invoking this method</param>
		/// <param name="target">An object that represents the text that is recognized and tagged by the smart tag. Represents a Range object for Word, and for Access represents the recognized and tagged Field, Table, Query, Report, or UserDefined object.</param>
		/// <param name="properties">The properties of the recognized text</param>
		/// <param name="text">The text in the document that is recognized and tagged as a SmartTag. Not used if applicationName is Access.</param>
		/// <param name="xml">the cell reference in R1C1 notation at which the SmartTag is invoked.  An empty string passed in for Word or Access. </param>
		void ISmartTagAction.InvokeVerb(int verbID, string applicationName, object target, ISmartTagProperties properties, string text, string xml) {
			OBDELIXSmartTag smartTag = null;
			OBDELIXSmartTagAction smartTagAction = null;
			for (int i = 1; i <= this.smartTags.Count; i++) {
				smartTag = this.smartTags[i] as OBDELIXSmartTag;
				for (int j = 0; j < smartTag.Actions.Count; j++) {
					if (smartTag.Actions[j].VerbID == verbID) {
						smartTagAction = smartTag.Actions[j];
						break;
					}
				}
				if (smartTagAction != null) {
					break;
				}
			}
			if (smartTagAction != null) { 
				try {
					// This older interface gives no locale, so 0 is passed.
					smartTagAction.DoClick(smartTagAction, new OBDELIXSmartTagActionEventArgs(applicationName, target, text, xml, 0));
				}
				catch (System.Exception e) {
					this.module.DoError(this, OBDELIXExternalException.Wrap(e));
				}
			}
		}

		/// <summary>
		///  Returns the unique name for an item for a specified unique identifier for an item.  
		/// </summary>
		/// <param name="verbID">A unique identifier for an item</param>
		/// <returns>the OBDELIXTag of the smart tag item</returns>
		string ISmartTagAction.get_VerbNameFromID(int verbID) {
			for (int i = 1; i <= this.smartTags.Count; i++) {
				OBDELIXSmartTag smartTag = this.smartTags[i] as OBDELIXSmartTag;
				for (int j = 0; j < smartTag.Actions.Count; j++) {
					if (smartTag.Actions[j].VerbID == verbID) {
						return smartTag.Actions[j].OBDELIXTag;
					}
				}
			}
			return null;
		}

		/// <summary>
		///  Returns the number of SmartTags in the library
		/// </summary>
		int ISmartTagAction.SmartTagCount {
			// This equals the number of OBDELIXSmartTag components found in the constructor.
			get {return this.tagCount;}
		}

		/// <summary>
		///  Returns a class name for the ISmartTagAction implementation in the .NET assembly
		/// </summary>
		string ISmartTagAction.ProgId {
			// The ProgId is the implementing type's full name.
			get {return this.GetType().FullName;}
		}

		/// <summary>
		/// Determines whether the SmartTag indicator, which is a button with a drop-down arrow displayed beneath the smart tag,
		/// should be shown for the specified recognized SmartTag that appears in the text.
		/// </summary>
		/// <param name="VerbID">The identifier for the recognized SmartTag to evaluate</param>
		/// <param name="ApplicationName">The name of the application that is invoking this method</param>
		/// <param name="LocaleID">The current locale ID for the recognized SmartTag.</param>
		/// <returns>True, if the action isn't obvious and the smart tag indicator should be shown for the smart tag, otherwise false</returns>
		bool ISmartTagAction2.get_ShowSmartTagIndicator(int VerbID, string ApplicationName, int LocaleID) {
			// The indicator is shown for every verb.
			return true;
		}

		/// <summary>
		/// Determines whether the SmartTag name will be a dynamic string, when the user will never see the name.
		/// Called only when ShowSmartTagIndicator property returns false.
		/// </summary>
		/// <param name="VerbID">The identifier for the recognized SmartTag to evaluate</param>
		/// <param name="ApplicationName">The name of the application that is invoking this method</param>
		/// <param name="LocaleID">The current locale ID for the recognized SmartTag.</param>
		/// <returns>True, if the SmartTag name will be a dynamic string, otherwise false.</returns>
		bool ISmartTagAction2.get_IsCaptionDynamic(int VerbID, string ApplicationName, int LocaleID) {
			return true;
		}

		/// <summary>
		/// Retrieves the caption of the menu item with the specified unique identifier.
		/// </summary>
		/// <param name="verbID">A unique identifier for an item in the SmartTag item list.</param>
		/// <param name="applicationName">The name of the application that is invoking this method</param>
		/// <param name="localeID">The current locale ID for the recognized SmartTag</param>
		/// <param name="properties">The properties of the recognized text</param>
		/// <param name="text">The text in the document that is recognized and tagged as a SmartTag.</param>
		/// <param name="xml">The cell reference in R1C1 notation at which the SmartTag is invoked. An empty string passed in for Word or Access applications.</param>
		/// <param name="target">An object that represents the text that is recognized and tagged by the SmartTag. Represents a Range object for Word, and for Access represents the recognized and tagged Field, Table, Query, Report, or UserDefined object.</param>
		/// <returns>The caption of the menu item in the item list, which is the string that appears for the menu item in the SmartTag item list.</returns>
		string ISmartTagAction2.get_VerbCaptionFromID2(int verbID, string applicationName, int localeID, ISmartTagProperties properties, string text, string xml, object target)		{
			// The extra context parameters are ignored, and the caption comes from ID and locale
			// only.
			return ((ISmartTagAction)this).get_VerbCaptionFromID(verbID, applicationName, localeID);
		}

		/// <summary>
		/// Accepts the verbID as an argument, and runs any code associated with the verb when it is invoked from either the SmartTag menu item,
		/// or the SmartTag list in the task pane for specified SmartTag.
		/// </summary>
		/// <param name="verbID">A unique identifier for an item in the SmartTag item list.</param>
		/// <param name="applicationName">The name of the application that is invoking this method</param>
		/// <param name="target">An object that represents the text that is recognized and tagged by the SmartTag.
		/// Represents a Range object for Word, and for Access represents the recognized and tagged Field, Table,
		/// Query, Report, or UserDefined object.</param>
		/// <param name="properties">The properties of the recognized text</param>
		/// <param name="text">The text in the document that is recognized and tagged as a SmartTag.</param>
		/// <param name="xml">The cell reference in R1C1 notation at which the SmartTag is invoked. An empty string passed in for Word or Access applications.</param>
		/// <param name="localeID">The current locale ID for the recognized SmartTag</param>
		void ISmartTagAction2.InvokeVerb2(int verbID, string applicationName, object target, ISmartTagProperties properties, string text, string xml, int localeID) {
			OBDELIXSmartTag smartTag = null;
			OBDELIXSmartTagAction smartTagAction = null;
			for (int i = 1; i <= this.smartTags.Count; i++) {
				smartTag = this.smartTags[i] as OBDELIXSmartTag;
				for (int j = 0; j < smartTag.Actions.Count; j++) {
					if (smartTag.Actions[j].VerbID == verbID) {
						smartTagAction = smartTag.Actions[j];
						break;
					}
				}
				if (smartTagAction != null) {
					break;
				}
			}
			if (smartTagAction != null) { 
				try {
					smartTagAction.DoClick(smartTagAction, new OBDELIXSmartTagActionEventArgs(applicationName, target, text, xml, localeID));
				}
				catch (System.Exception e) {
					this.module.DoError(this, OBDELIXExternalException.Wrap(e));
				}
			}
		}

		/// <summary>
		/// Performs the initialization process required to implement SmartTag behaviors that match the application object model,
		/// document context, and workbook context
		/// </summary>
		void ISmartTagAction2.SmartTagInitialize(string applicationName) {
		}

		/// <summary>
		///  Registry settings
		/// </summary>
		[ComRegisterFunction()]
		public static void Register(Type t) {
			string guid = string.Empty;
			// Only attributes declared directly on the type are searched. Without a Guid
			// attribute, nothing is written.
			foreach (Attribute at in t.GetCustomAttributes(false)) {
				if (Globals.CompareOBDELIXStrings(at.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute")) {
					guid = (at as GuidAttribute).Value;
					break;
				}
			}
			if (guid != string.Empty) {
				// A per-user registration is tried first, and the machine-wide CLSID key only when
				// the per-user key is absent.
				OBDELIXRegistry key = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\Classes\CLSID\{" + guid + "}", true);
				if (key.CurrentKey == null) {
					key = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID\{" + guid + "}", true);
				}
				if (key.CurrentKey != null) {
					try {
						using (OBDELIXRegistry server = OBDELIXRegistry.OpenSubKey (key, "InprocServer32", true)) {
							if (server.CurrentKey != null) {
								bool loaderFound = false;

								string p = string.Empty;
								// The CodeBase already stored at registration is preferred over
								// the assembly's own CodeBase.
								p = (string)server.CurrentKey.GetValue("CodeBase", string.Empty);
								if (p == string.Empty) {
									p = t.Assembly.CodeBase;
								}
								p = p.Replace("file:///", string.Empty);
								p = Path.GetDirectoryName(p);

								// The shared loader name is checked before the assembly-specific
								// "adxloader.<name>.dll".
								string f = Path.Combine(p, "adxloader.dll");
								loaderFound = File.Exists(f);
								if (!loaderFound) {
									f = Path.Combine(p, "adxloader." + t.Assembly.GetName().Name + ".dll");
									loaderFound = File.Exists(f);
								}
								if (loaderFound) {
									// Points the in-process server at the loader library instead
									// of the runtime.
									server.CurrentKey.SetValue("", f);
									string publicKey = string.Empty;
									byte[] tk = t.Assembly.GetName().GetPublicKeyToken();
									if (tk != null) {
										for(int i=0;i<tk.GetLength(0);i++) {
											// Each token byte becomes two uppercase hex digits, so
											// bytes 0x0A, 0xFF give "0AFF".
											publicKey += string.Format("{0:X2}", tk[i]);
										}
									}
									if (publicKey != string.Empty) {
										// Without a public key token, only the simple assembly
										// name is written.
										server.CurrentKey.SetValue("Assembly", t.Assembly.GetName().Name + ", PublicKeyToken=" + publicKey);
									}
									else {
										server.CurrentKey.SetValue("Assembly", t.Assembly.GetName().Name);
									}
									server.CurrentKey.DeleteSubKey(t.Assembly.GetName().Version.ToString(4), false);
									// When the loader is used, the CLSID key's default value is
									// replaced with this fixed GUID string.
									key.CurrentKey.SetValue("", "{28BC6F38-ECB1-4B54-B3F3-BFC87E75CAC2}");
								}
								else {
									string s = (string)server.CurrentKey.GetValue("", string.Empty);
									// A bare "mscoree.dll" is expanded to its full path in the
									// system folder. Other values are left as they are.
									if (Globals.CompareOBDELIXStrings(s, "mscoree.dll")) {
										server.CurrentKey.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
									}
								}
							}
						}
					}
					finally {
						// Closes the CLSID key even if a registry write throws. The InprocServer32
						// key is released by its using block.
						key.CurrentKey.Close();
					}
				}
			}
		}
	}
}
