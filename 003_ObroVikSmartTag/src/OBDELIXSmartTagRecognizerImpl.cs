/*
 * Connects designer-configured smart tags to the host's COM smart tag recognizer interfaces, and
 * provides the registration, installer and designer helpers they need. The recognizer collects
 * every smart tag component from a shared module's container into a 1-based sorted list. For each
 * call to recognize text, it either searches list-type tags' words in lowercased text or hands
 * custom tags a callback that commits matches. A property descriptor maps language names to LCIDs
 * so localized strings can be edited per culture. The installer forwards install events to a
 * module, and the action component carries a caption, a space-free tag and a Click event.
 */
namespace ObroVik.SmartTag
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using System.Collections;
	using System.Reflection;
	using System.Globalization;

	/// <summary>
	/// Summary description for OBDELIXSmartTagRecognizerImpl.
	/// </summary>
	[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[Guid("608F0D86-E228-4a5e-BBE2-481E243FA7C0")]
	public class OBDELIXSmartTagRecognizerImpl : ISmartTagRecognizer, ISmartTagRecognizer2, IDisposable
	{
		#region Developer code
		/// <summary>
		/// Set by the first Dispose call, so later calls, including the one from the finalizer,
		/// skip finalization and clearing.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Keys run from 1 to the tag count in container order; the indexer and both recognize
		/// loops depend on that contiguous 1-based numbering.
		/// </summary>
		private SortedList smartTags;
		/// <summary>
		/// Counts tags added in the constructor and is also the last key used, so it equals
		/// smartTags.Count right after construction.
		/// </summary>
		private int tagCount = 0;
		private OBDELIXSmartTagModule module = null;
		/// <summary>
		/// Holds the site and tag name for the custom-recognizer callbacks, since the callback
		/// receives only an index and a length. Each custom tag overwrites them before its
		/// DoRecognize runs.
		/// </summary>
		private object currentRecognizerSite = null;
		private string currentOBDELIXTag = null;
			
		// ISmartTagRecognizer implementation
		public OBDELIXSmartTagRecognizerImpl(Type moduleType)
		{
			// The module is shared through OBDELIXSmartTagGlobal, so it is created only by the first
			// recognizer. If creation fails, the module stays null and every member below falls
			// back to null or empty results.
			if (OBDELIXSmartTagGlobal.SmartTagModule == null)
			{
				try
				{
					OBDELIXSmartTagGlobal.SmartTagModule = Activator.CreateInstance(moduleType) as OBDELIXSmartTagModule;
				}
				catch(Exception ex)
				{ MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error); }
			}

			// Every recognizer shares the one global module, whether it was created here or
			// earlier.
			module = OBDELIXSmartTagGlobal.SmartTagModule;

			if (module != null)
			{
				// The list is created only when a module exists, so every member that reads
				// smartTags either checks module first or runs only in that case.
				smartTags = new SortedList();
				if (module.GetContainer() != null)
				{
					for (int i = 0; i < module.GetContainer().Components.Count; i++)
					{
						// Only OBDELIXSmartTag components become tags; other components in the
						// container are skipped and do not use up a key.
						if (module.GetContainer().Components[i] is OBDELIXSmartTag)
						{
							tagCount++;
							smartTags[tagCount] = module.GetContainer().Components[i];
						}
					}
				}

				// For version 10, initialization runs here with an empty application name. For
				// other versions it waits for ISmartTagRecognizer2.SmartTagInitialize, which
				// passes the host's application name.
				if (GetOfficeVersion() == 10)
				{
					// Smart tag recognizer initialization
					try
					{
						module.DoRecognizerInitialize(this, "");
					}
					catch (Exception ex)
					{ module.DoError(this, OBDELIXExternalException.Wrap(ex)); }
				}
			}
		}

		~OBDELIXSmartTagRecognizerImpl()
		{
			Dispose();
		}

		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;	
				if (module != null)
				{
					// Releases the resources held by the smart tag recognizer
					try
					{
						// The module is told about finalization before the tag list is cleared, so
						// its handler can still see the tags.
						module.DoRecognizerFinalize(this);
					}
					catch (Exception ex)
					{ module.DoError(this, OBDELIXExternalException.Wrap(ex)); }

					smartTags.Clear();
					module.Dispose();
				}
			}
			// Called outside the disposed check, so repeated Dispose calls are harmless here.
			GC.SuppressFinalize(this);
		}

		private OBDELIXSmartTag this[Int32 key]
		{
			get	
			{	
				// Keys 0, negative, or above Count give null, which callers treat as "no such
				// tag".
				if (key > 0 && key <= smartTags.Count)
					return smartTags[key] as OBDELIXSmartTag;
				else
					return null;
			}
		}

		private Int32 SmartTagsCount
		{
			get	{	return smartTags.Count;	}
		}

		public OBDELIXSmartTagModule SmartTagModule
		{
			get	{	return module;	}
		}

		private int GetOfficeVersion()
		{
			try
			{
				// The version comes from the CurVer default value, read from Excel first and then
				// from Word.
				using (OBDELIXRegistry kExcel = OBDELIXRegistry.ClassesRoot.OpenKey(@"Excel.Application\CurVer", false))
				{
					if (kExcel.CurrentKey != null)
					{
						// When the key exists without a default value, the fallback text yields 9.
						String version = kExcel.CurrentKey.GetValue("", "Excel.Application.9").ToString();
						// The text after the last dot is the version number; for example
						// "Excel.Application.11" becomes "11", then 11. A non-numeric tail makes
						// Convert.ToInt32 throw, which is reported through DoError and leads to 9.
						int f = version.LastIndexOf(".");
						if (f >= 0)
						{
							version = version.Remove(0, f + 1);
							return Convert.ToInt32(version);
						}
					}
				}

				using (OBDELIXRegistry kWord = OBDELIXRegistry.ClassesRoot.OpenKey(@"Word.Application\CurVer", false))
				{
					if (kWord.CurrentKey != null)
					{
						String version = kWord.CurrentKey.GetValue("", "Word.Application.9").ToString();
						int f = version.LastIndexOf(".");
						if (f >= 0)
						{
							version = version.Remove(0, f + 1);
							return Convert.ToInt32(version);
						}
					}
				}
				
			}
			catch (Exception ex)
			{
				module.DoError(this, ex);
			}

			// Reached when neither key exists, when a value has no dot, or after an exception.
			return 9;
		}

		#region ISmartTagRecognizer Members

		string ISmartTagRecognizer.get_SmartTagName(int smartTagID)
		{
			if (module != null)
			{
				OBDELIXSmartTag tag = this[smartTagID];
				if (tag != null)
				{
					// The tag name is the module's namespace URI and the tag's own name joined by
					// "#", the same form the recognize methods use when committing.
					return module.NamespaceURI + "#" + tag.OBDELIXTag;
				}
			}
			
			return null;
		}

		string ISmartTagRecognizer.get_Desc(int localeID)
		{
			if (module != null)
			{
				// A missing or empty entry for the requested locale falls back to entry 0.
				string value = module.Description[localeID];
				if ((value != null) && (value != string.Empty))
					return value;
				else
					return module.Description[0];
			}
		
			return null;
		}

		string ISmartTagRecognizer.get_SmartTagDownloadURL(int smartTagID)
		{
			OBDELIXSmartTag tag = this[smartTagID];
		
			if (tag != null)
			{
				// Unlike the other members, this one does not check module; the indexer would fail
				// on a null smartTags, but the host asks only after SmartTagCount reported tags.
				return tag.DownloadURL;
			}
			
			return null;
		}

		string ISmartTagRecognizer.get_Name(int localeID)
		{
			if (module != null)
			{
				// Same fallback as get_Desc: locale entry first, entry 0 when that is missing or
				// empty.
				string value = module.LibraryName[localeID];
				if ((value != null) && (value != string.Empty))
					return value;
				else
					return module.LibraryName[0];
			}
			
			return null;
		}

		private void CommitProc(int index, int length)
		{ 
			// Positions are 1-based, so an index of 0 or less, or an empty length, commits
			// nothing.
			if (length > 0 && index > 0)
			{
				ISmartTagRecognizerSite localRecognizerSite = currentRecognizerSite as ISmartTagRecognizerSite;
				ISmartTagProperties iTags = localRecognizerSite.GetNewPropertyBag();
				localRecognizerSite.CommitSmartTag(module.NamespaceURI + "#" + currentOBDELIXTag, index, length, iTags);
			} 
		}

		void ISmartTagRecognizer.Recognize(string text, IF_TYPE dataType, int localeID, ISmartTagRecognizerSite recognizerSite)
		{
			string recognizedWord;
			int foundTextIndex;
			int foundTextLength;
			OBDELIXSmartTag tag;
			ISmartTagProperties iTags;

			// A localeID of 0 uses the invariant culture; any other value must be an LCID that
			// CultureInfo accepts, or the constructor throws.
			CultureInfo culture = CultureInfo.InvariantCulture;
			if (localeID != 0)
				culture = new CultureInfo(localeID);

			// Matching is case-insensitive because both the text and each word are lowercased with
			// the same culture, while reported positions still refer to the original text.
			string normalText = text.ToLower(culture);
			if (module == null)
				return;

			// Tags are visited in key order, so matches from earlier tags are committed first.
			for (int iTag = 1; iTag <= smartTags.Count; iTag++)
			{
				tag = smartTags[iTag] as OBDELIXSmartTag;
				switch (tag.Kind)
				{
					case OBDELIXSmartTagKindType.ktList:
					{
						for (int iWords = 0; iWords < tag.RecognizedWords.Count; iWords++)
						{
							recognizedWord = tag.RecognizedWords[iWords].ToLower(culture);
							// The +1 turns the search result into the 1-based position that
							// CommitSmartTag receives; any result below 0 becomes 0 or less and
							// skips the loop.
							foundTextIndex = Globals.IndexOfOBDELIXString(normalText, recognizedWord) + 1;
							foundTextLength = recognizedWord.Length;
							// Each pass commits one occurrence, so a word that appears three times
							// yields three smart tags.
							while (foundTextIndex > 0)
							{
								iTags = recognizerSite.GetNewPropertyBag();
								recognizerSite.CommitSmartTag(module.NamespaceURI + "#" + tag.OBDELIXTag, foundTextIndex, foundTextLength, iTags);
								// The next search starts right after the match, and only while that
								// is still inside the text. For example, "cat" found at result 2
								// is reported at 3 with length 3, and the next search starts at 5.
								if (foundTextIndex - 1 + foundTextLength < normalText.Length)
									foundTextIndex = Globals.IndexOfOBDELIXString(normalText, recognizedWord, foundTextIndex - 1 + foundTextLength) + 1;
								else
									foundTextIndex = 0;
							}
						}
						break;
					}
				
					case OBDELIXSmartTagKindType.ktCustom:
					{
						try
						{
							// The callback reads these fields instead of parameters, so they must
							// be set before DoRecognize and stay valid only until the next custom
							// tag overwrites them.
							currentRecognizerSite = recognizerSite;
							currentOBDELIXTag = tag.OBDELIXTag;
							// The application name is empty and the token list null here, since
							// this interface supplies neither.
							OBDELIXSmartTagRecognizeEventArgs e = new OBDELIXSmartTagRecognizeEventArgs(text, dataType, localeID, "", null, new OBDELIXSmartTagCommitProc_EventHandler(CommitProc));
							tag.DoRecognize(tag, e);
						}
						catch (Exception ex)
						{ module.DoError(this, OBDELIXExternalException.Wrap(ex)); }

						break;
					}
				}	
			}	
		}

		int ISmartTagRecognizer.SmartTagCount
		{
			// Returns the count found in the constructor, which is 0 when the module could not be
			// created.
			get	{	return tagCount; }
		}

		string ISmartTagRecognizer.ProgId
		{ 
			// The ProgID is the runtime type's full name, so a derived class reports its own name.
			get	{	return this.GetType().FullName;	}
		}

		#endregion

		#region ISmartTagRecognizer2 Members

		/// <summary>
		/// Works like CommitProc but for sites stored by Recognize2.
		/// </summary>
		private void CommitProc2(int index, int length)
		{ 
			if (length > 0 && index > 0)
			{
				ISmartTagRecognizerSite localRecognizerSite = currentRecognizerSite as ISmartTagRecognizerSite2;
				ISmartTagProperties iTags = localRecognizerSite.GetNewPropertyBag();
				localRecognizerSite.CommitSmartTag(module.NamespaceURI + "#" + currentOBDELIXTag, index, length, iTags);
			} 
		}

		/// <summary>
		/// Follows Recognize step for step; the differences are the application name and token list
		/// passed to custom tags, and that each list commit is guarded on its own.
		/// </summary>
		void ISmartTagRecognizer2.Recognize2(string text, IF_TYPE dataType, int localeID, ISmartTagRecognizerSite2 recognizerSite2, string applicationName, ISmartTagTokenList tokenList)
		{
			string recognizedWord;
			int foundTextIndex;
			int foundTextLength;
			OBDELIXSmartTag tag;
			ISmartTagProperties iTags;

			CultureInfo culture = CultureInfo.InvariantCulture;
			if (localeID != 0)
				culture = new CultureInfo(localeID);

			string normalText = text.ToLower(culture);
			if (module == null)
				return;

			for (int iTag = 1; iTag <= smartTags.Count; iTag++)
			{
				tag = smartTags[iTag] as OBDELIXSmartTag;
				
				switch (tag.Kind)
				{
					case OBDELIXSmartTagKindType.ktList:
					{
						for (int iWords = 0; iWords < tag.RecognizedWords.Count; iWords++)
						{
							recognizedWord = tag.RecognizedWords[iWords].ToLower(culture);
							foundTextIndex = Globals.IndexOfOBDELIXString(normalText, recognizedWord) + 1;
							foundTextLength = recognizedWord.Length;
							while (foundTextIndex > 0)
							{
								// A failed commit is reported and scanning continues, so one bad
								// match does not drop the later ones.
								try
								{
									iTags = recognizerSite2.GetNewPropertyBag();
									recognizerSite2.CommitSmartTag(module.NamespaceURI + "#" + tag.OBDELIXTag, foundTextIndex, foundTextLength, iTags);
								}
								catch (Exception ex)
								{ module.DoError(this, ex); }

								if (foundTextIndex - 1 + foundTextLength < normalText.Length)
									foundTextIndex = Globals.IndexOfOBDELIXString(normalText, recognizedWord, foundTextIndex - 1 + foundTextLength) + 1;
								else
									foundTextIndex = 0;
							} 
						} 
						break; 
					} 
	                
					case OBDELIXSmartTagKindType.ktCustom:
					{ 
						try
						{ 
							// Sets the shared fields that CommitProc2 uses to commit on this site.
							currentRecognizerSite = recognizerSite2;
							currentOBDELIXTag = tag.OBDELIXTag;
							OBDELIXSmartTagRecognizeEventArgs e = new OBDELIXSmartTagRecognizeEventArgs(text, dataType, localeID, applicationName, tokenList, new OBDELIXSmartTagCommitProc_EventHandler(CommitProc2));
							tag.DoRecognize(tag, e);
						}
						catch (Exception ex)
						{ module.DoError(this, OBDELIXExternalException.Wrap(ex)); }

						break; 
					}
				} 
			}
		}

		void ISmartTagRecognizer2.DisplayPropertyPage(int smartTagID, int localeID)
		{	
			if (module != null)
			{
				OBDELIXSmartTag tag = this[smartTagID];
				if (tag != null)
				{
					try
					{
						// The tag's handler gets the locale so it can show a property page in that
						// language.
						tag.DoPropertyPage(tag, localeID);
					}
					catch (Exception ex)
					{ module.DoError(this, OBDELIXExternalException.Wrap(ex)); }
				}
			}
		}

		bool ISmartTagRecognizer2.get_PropertyPage(int smartTagID, int LocaleID)	
		{
			if (module != null)
			{
				OBDELIXSmartTag tag = this[smartTagID];
				if (tag != null)
				{
					return tag.IsPropertyPage;
				}
			}
			
			// With no module or no matching tag the answer is true.
			return true;
		}

		void ISmartTagRecognizer2.SmartTagInitialize(string applicationName)
		{
			if (module != null)
			{
				try
				{
					// This is where initialization happens for hosts other than version 10, now
					// with the host's application name.
					module.DoRecognizerInitialize(this, applicationName);
				}
				catch (Exception ex)
				{ module.DoError(this, OBDELIXExternalException.Wrap(ex)); }
			}
		}

		/// <summary>
		/// Runs during COM registration of the type and rewrites the registered class entries.
		/// </summary>
		[ComRegisterFunction]
		public static void Register(Type t)	
		{
			string clsid = string.Empty;
			// The CLSID comes from the type's Guid attribute, found by comparing attribute type
			// names; without one, nothing is registered.
			foreach (Attribute attribute in t.GetCustomAttributes(false))
			{
				if (Globals.CompareOBDELIXStrings(attribute.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute"))
				{
					clsid = (attribute as GuidAttribute).Value;
					break;
				}
			}

			if (clsid != string.Empty)
			{
				// Per-user class registration is tried first; the machine-wide CLSID key is used
				// only when that is missing.
				OBDELIXRegistry kCLSID = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\Classes\CLSID\{" + clsid + "}", true);
				if (kCLSID.CurrentKey == null)
					kCLSID = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID\{" + clsid + "}", true);
			
				if (kCLSID.CurrentKey != null)
				{
					try
					{
						OBDELIXRegistry kInprocServer32 = OBDELIXRegistry.OpenSubKey(kCLSID, "InprocServer32", true);
						try
						{
							if (kInprocServer32.CurrentKey != null)
							{
								bool loaderFound = false;
								string codeBase = string.Empty;
								// The CodeBase value from registration is preferred; the
								// assembly's own code base is used when it is empty.
								codeBase = (string) kInprocServer32.CurrentKey.GetValue("CodeBase", string.Empty);
								if (codeBase == string.Empty)
									codeBase = t.Assembly.CodeBase;
								// Removing the file URI prefix and taking the directory leaves the
								// folder where the loader files are looked for.
								codeBase = codeBase.Replace("file:///", string.Empty);
								codeBase = System.IO.Path.GetDirectoryName(codeBase);

								// A shared loader file name is checked first, then one that
								// includes the assembly name.
								string p = System.IO.Path.Combine(codeBase, "adxloader.dll");
								loaderFound = System.IO.File.Exists(p);
								if (!loaderFound)
								{
									p = System.IO.Path.Combine(codeBase, "adxloader." + t.Assembly.GetName().Name + ".dll");
									loaderFound = System.IO.File.Exists(p);
								}

								if (loaderFound)
								{
									// With a loader present, the in-process server becomes the
									// loader file instead of the runtime.
									kInprocServer32.CurrentKey.SetValue("", p);
									
									string token = string.Empty;
									byte[] pbToken = t.Assembly.GetName().GetPublicKeyToken();
									if (pbToken != null)
									{
										int i = 0; 
										// Each token byte becomes two uppercase hex digits; for
										// example bytes 0xB7 and 0x7A give "B77A".
										while (i < pbToken.GetLength(0))
										{
											token += string.Format("{0:X2}", pbToken[i]);
											i++;
										}
									}

									if (token != string.Empty)
									{
										kInprocServer32.CurrentKey.SetValue("Assembly", t.Assembly.GetName().Name + ", PublicKeyToken=" + token);
									}
									else
									{
										kInprocServer32.CurrentKey.SetValue("Assembly", t.Assembly.GetName().Name);
									}
									// Removes any subkey named after the four-part assembly
									// version, if one exists.
									kInprocServer32.CurrentKey.DeleteSubKey(t.Assembly.GetName().Version.ToString(4), false);
									kCLSID.CurrentKey.SetValue("", "{42DF579F-66E2-476E-B25E-D321E582F4C2}");
								}
								else
								{
									// Without a loader, a bare "mscoree.dll" entry is expanded to
									// the full path in the system folder; any other value is left
									// alone.
									string value = (string) kInprocServer32.CurrentKey.GetValue("", string.Empty);
									if (Globals.CompareOBDELIXStrings(value, "mscoree.dll"))
										kInprocServer32.CurrentKey.SetValue("", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
								}
								
							} 
						} 
						finally
						{
							if (kInprocServer32 != null)
								kInprocServer32.Dispose();
						}
					}
					finally
					{
						// Closed in a finally block, so the CLSID key is released even when the
						// InprocServer32 handling throws.
						kCLSID.CurrentKey.Close();
					}
				}
			}
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Summary description for OBDELIXGlobalizedPropertyDescriptor.
	/// </summary>
	internal class OBDELIXGlobalizedPropertyDescriptor : PropertyDescriptor
	{
		/// <summary>
		/// The culture supplies the display name and description; the name selects the LCID used to
		/// read and write the list.
		/// </summary>
		private CultureInfo culture;
		private string name;

		/// <summary>
		/// The property name is also the key into GetLCIDForDelphiSupport, so it must be one of the
		/// names listed there to read or write anything.
		/// </summary>
		public OBDELIXGlobalizedPropertyDescriptor(CultureInfo culture, string name) : base(name, new System.Attribute[] {})
		{
			this.culture = culture;
			this.name = name;
		}

		public override bool CanResetValue(object component)
		{
			// Resetting is always allowed and means setting this culture's entry to "".
			return true;
		}

		public override Type ComponentType
		{ get	{ return typeof(OBDELIXLocalizedList); } }

		public override string DisplayName
		{ get	{ return culture.DisplayName; } }

		public override string Description
		{ get	{ return culture.ToString() + " (LCID="+ culture.LCID.ToString() + ")"; } }
				
		/// <summary>
		/// Returns "" for an unknown name, for a component that is not an OBDELIXLocalizedList, or when
		/// reading throws.
		/// </summary>
		public override object GetValue(object component)
		{
			try
			{
				if (component is OBDELIXLocalizedList)
				{
					OBDELIXLocalizedList parent = component as OBDELIXLocalizedList;
					// The descriptor's name, not its culture, decides which list entry is read;
					// for example "GermanGermany" reads parent[1031].
					int lcid = GetLCIDForDelphiSupport(this.Name);
					if (lcid > -1)
						return parent[lcid];
					else
						return "";
				}
			}
			catch
			{}

			return "";
		}

		public override bool IsReadOnly
		{ get	{	return false; }	}

		public override string Name
		{ get	{	return name; } }
		
		public override Type PropertyType
		{ get	{	return typeof(string); } }
		
		public override void ResetValue(object component)
		{
			try
			{
				if (component is OBDELIXLocalizedList)
				{
					OBDELIXLocalizedList parent = component as OBDELIXLocalizedList;
					int lcid = GetLCIDForDelphiSupport(this.Name);
					if (lcid > -1)
						parent[lcid] = "";
				}
			}
			catch
			{}
		}
		
		/// <summary>
		/// Always false, so the designer does not treat these values as needing serialization
		/// through this descriptor.
		/// </summary>
		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
		
		/// <summary>
		/// Unknown names, other component types, and errors from the list or the cast are silently
		/// ignored.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			try
			{
				if (component is OBDELIXLocalizedList)
				{
					OBDELIXLocalizedList parent = component as OBDELIXLocalizedList;
					int lcid = GetLCIDForDelphiSupport(this.Name);
					if (lcid > -1)
						parent[lcid] = (string) value;
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Maps a language name to a number: a bare language name returns a small value, while a
		/// language with a region returns a larger one, for example "English" gives 9 and
		/// "EnglishUnitedStates" gives 1033.
		/// </summary>
		private int GetLCIDForDelphiSupport(string name)
		{
			switch(name)
			{
				case "Arabic":
					return 1;
				case "ArabicSaudiArabia":
					return 1025;
				case "ArabicIraq":
					return 2049;
				case "ArabicEgypt":
					return 3073;
				case "ArabicLibya":
					return 4097;
				case "ArabicAlgeria":
					return 5121;
				case "ArabicMorocco":
					return 6145;
				case "ArabicTunisia":
					return 7169;
				case "ArabicOman":
					return 8193;
				case "ArabicYemen":
					return 9217;
				case "ArabicSyria":
					return 10241;
				case "ArabicJordan":
					return 11265;
				case "ArabicLebanon":
					return 12289;
				case "ArabicKuwait":
					return 13313;
				case "ArabicUAE":
					return 14337;
				case "ArabicBahrain":
					return 15361;
				case "ArabicQatar":
					return 16385;
				case "Bulgarian":
					return 2;
				case "BulgarianBulgaria":
					return 1026;
				case "Catalan":
					return 3;
				case "CatalanCatalan":
					return 1027;
				case "ChineseSimplified":
					return 4;
				case "ChineseTaiwan":
					return 1028;
				case "ChinesePeopleRepublicChina":
					return 2052;
				case "ChineseHongKongSAR":
					return 3076;
				case "ChineseSingapore":
					return 4100;
				case "ChineseMacauSAR":
					return 5124;
				case "ChineseTraditional":
					return 31748;
				case "Czech":
					return 5;
				case "CzechCzechRepublic":
					return 1029;
				case "Danish":
					return 6;
				case "DanishDenmark":
					return 1030;
				case "German":
					return 7;
				case "GermanGermany":
					return 1031;
				case "GermanSwitzerland":
					return 2055;
				case "GermanAustria":
					return 3079;
				case "GermanLuxembourg":
					return 4103;
				case "GermanLiechtenstein":
					return 5127;
				case "Greek":
					return 8;
				case "GreekGreece":
					return 1032;
				case "English":
					return 9;
				case "EnglishUnitedStates":
					return 1033;
				case "EnglishUnitedKingdom":
					return 2057;
				case "EnglishAustralia":
					return 3081;
				case "EnglishCanada":
					return 4105;
				case "EnglishNewZealand":
					return 5129;
				case "EnglishIreland":
					return 6153;
				case "EnglishSouthAfrica":
					return 7177;
				case "EnglishJamaica":
					return 8201;
				case "EnglishCaribbean":
					return 9225;
				case "EnglishBelize":
					return 10249;
				case "EnglishTrinidadTobago":
					return 11273;
				case "EnglishZimbabwe":
					return 12297;
				case "EnglishRepublicPhilippines":
					return 13321;
				case "Spanish":
					return 10;
				case "SpanishMexico":
					return 2058;
				case "SpanishSpain":
					return 3082;
				case "SpanishGuatemala":
					return 4106;
				case "SpanishCostaRica":
					return 5130;
				case "SpanishPanama":
					return 6154;
				case "SpanishDominicanRepublic":
					return 7178;
				case "SpanishVenezuela":
					return 8202;
				case "SpanishColombia":
					return 9226;
				case "SpanishPeru":
					return 10250;
				case "SpanishArgentina":
					return 11274;
				case "SpanishEcuador":
					return 12298;
				case "SpanishChile":
					return 13322;
				case "SpanishUruguay":
					return 14346;
				case "SpanishParaguay":
					return 15370;
				case "SpanishBolivia":
					return 16394;
				case "SpanishElSalvador":
					return 17418;
				case "SpanishHonduras":
					return 18442;
				case "SpanishNicaragua":
					return 19466;
				case "SpanishPuertoRico":
					return 20490;
				case "Finnish":
					return 11;
				case "FinnishFinland":
					return 1035;
				case "French":
					return 12;
				case "FrenchFrance":
					return 1036;
				case "FrenchBelgium":
					return 2060;
				case "FrenchCanada":
					return 3084;
				case "FrenchSwitzerland":
					return 4108;
				case "FrenchLuxembourg":
					return 5132;
				case "FrenchPrincipalityMonaco":
					return 6156;
				case "Hebrew":
					return 13;
				case "HebrewIsrael":
					return 1037;
				case "Hungarian":
					return 14;
				case "HungarianHungary":
					return 1038;
				case "Icelandic":
					return 15;
				case "IcelandicIceland":
					return 1039;
				case "Italian":
					return 16;
				case "ItalianItaly":
					return 1040;
				case "ItalianSwitzerland":
					return 2064;
				case "Japanese":
					return 17;
				case "JapaneseJapan":
					return 1041;
				case "Korean":
					return 18;
				case "KoreanKorea":
					return 1042;
				case "Dutch":
					return 19;
				case "DutchNetherlands":
					return 1043;
				case "DutchBelgium":
					return 2067;
				case "Norwegian":
					return 20;
				case "NorwegianBokmalNorway":
					return 1044;
				case "NorwegianNynorskNorway":
					return 2068;
				case "Polish":
					return 21;
				case "PolishPoland":
					return 1045;
				case "Portuguese":
					return 22;
				case "PortugueseBrazil":
					return 1046;
				case "PortuguesePortugal":
					return 2070;
				case "Romanian":
					return 24;
				case "RomanianRomania":
					return 1048;
				case "Russian":
					return 25;
				case "RussianRussia":
					return 1049;
				case "Croatian":
					return 26;
				case "CroatianCroatia":
					return 1050;
				case "SerbianLatinSerbia":
					return 2074;
				case "SerbianCyrillicSerbia":
					return 3098;
				case "Slovak":
					return 27;
				case "SlovakSlovakia":
					return 1051;
				case "Albanian":
					return 28;
				case "AlbanianAlbania":
					return 1052;
				case "Swedish":
					return 29;
				case "SwedishSweden":
					return 1053;
				case "SwedishFinland":
					return 2077;
				case "Thai":
					return 30;
				case "ThaiThailand":
					return 1054;
				case "Turkish":
					return 31;
				case "TurkishTurkey":
					return 1055;
				case "Urdu":
					return 32;
				case "UrduIslamicRepublicofPakistan":
					return 1056;
				case "Indonesian":
					return 33;
				case "IndonesianIndonesia":
					return 1057;
				case "Ukrainian":
					return 34;
				case "UkrainianUkraine":
					return 1058;
				case "Belarusian":
					return 35;
				case "BelarusianBelarus":
					return 1059;
				case "Slovenian":
					return 36;
				case "SlovenianSlovenia":
					return 1060;
				case "Estonian":
					return 37;
				case "EstonianEstonia":
					return 1061;
				case "Latvian":
					return 38;
				case "LatvianLatvia":
					return 1062;
				case "Lithuanian":
					return 39;
				case "LithuanianLithuania":
					return 1063;
				case "Farsi":
					return 41;
				case "FarsiIran":
					return 1065;
				case "Vietnamese":
					return 42;
				case "VietnameseVietNam":
					return 1066;
				case "Armenian":
					return 43;
				case "ArmenianArmenia":
					return 1067;
				case "Azeri":
					return 44;
				case "AzeriLatinAzerbaijan":
					return 1068;
				case "AzeriCyrillicAzerbaijan":
					return 2092;
				case "Basque":
					return 45;
				case "BasqueBasque":
					return 1069;
				case "FYROMacedonian":
					return 47;
				case "FYROMacedonianFormerYugoslavRepublicMacedonia":
					return 1071;
				case "Afrikaans":
					return 54;
				case "AfrikaansSouthAfrica":
					return 1078;
				case "Georgian":
					return 55;
				case "GeorgianGeorgia":
					return 1079;
				case "Faeroese":
					return 56;
				case "FaroeseFaroeIslands":
					return 1080;
				case "Hindi":
					return 57;
				case "HindiIndia":
					return 1081;
				case "Malay":
					return 62;
				case "MalayMalaysia":
					return 1086;
				case "MalayBruneiDarussalam":
					return 2110;
				case "Kazakh":
					return 63;
				case "KazakhKazakhstan":
					return 1087;
				case "Kyrgyz":
					return 64;
				case "KyrgyzKyrgyzstan":
					return 1088;
				case "Swahili":
					return 65;
				case "SwahiliKenya":
					return 1089;
				case "Uzbek":
					return 67;
				case "UzbekLatinUzbekistan":
					return 1091;
				case "UzbekCyrillicUzbekistan":
					return 2115;
				case "Tatar":
					return 68;
				case "TatarRussia":
					return 1092;
				case "Punjabi":
					return 70;
				case "PunjabiIndia":
					return 1094;
				case "Gujarati":
					return 71;
				case "GujaratiIndia":
					return 1095;
				case "Tamil":
					return 73;
				case "TamilIndia":
					return 1097;
				case "Telugu":
					return 74;
				case "TeluguIndia":
					return 1098;
				case "Kannada":
					return 75;
				case "KannadaIndia":
					return 1099;
				case "Marathi":
					return 78;
				case "MarathiIndia":
					return 1102;
				case "Sanskrit":
					return 79;
				case "SanskritIndia":
					return 1103;
				case "Mongolian":
					return 80;
				case "MongolianMongolia":
					return 1104;
				case "Galician":
					return 86;
				case "GalicianGalician":
					return 1110;
				case "Konkani":
					return 87;
				case "KonkaniIndia":
					return 1111;
				case "Syriac":
					return 90;
				case "SyriacSyria":
					return 1114;
				case "Divehi":
					return 101;
				case "DivehiMaldives":
					return 1125;
				default:
					// An unknown name returns -1, which makes GetValue return "" and makes
					// SetValue and ResetValue do nothing.
					return -1;
			}
		}
	}

	/// <summary>
	/// Summary description for OBDELIXSmartTagInstaller.
	/// </summary>
	[RunInstaller(true)]
	[ToolboxItem(false)]
	[Guid("E0990215-8EBB-44b9-A2A1-8B76BE1BEC4A")]
	public class OBDELIXSmartTagInstaller : System.Configuration.Install.Installer
	{
	#region Developer code
		/// <summary>
		/// Created in the constructor; when creation fails it stays null and every install handler
		/// does nothing.
		/// </summary>
		private OBDELIXSmartTagModule stModule;
		/// <summary>
		/// Disposed in Dispose only when it is not null.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent runs first, so the event handlers are attached even when the module
		/// cannot be created.
		/// </summary>
		public OBDELIXSmartTagInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
				
			try
			{
				stModule = new OBDELIXSmartTagModule();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		[Browsable(false)]
		public override string HelpText
		{
			get {	return "Add-in Express .NET Smart Tag installer";	}
		}

		private void OBDELIXSmartTagInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			if (stModule != null)
			{
				// Install events are forwarded to the module along with the installer's Context,
				// so the module can read install parameters.
				stModule.DoAfterInstall(Context);
			}
		}

		private void OBDELIXSmartTagInstaller_BeforeUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			if (stModule != null)
			{
				stModule.DoBeforeUninstall(Context);
			}
		}

		private void OBDELIXSmartTagInstaller_BeforeRollback(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			if (stModule != null)
			{
				stModule.DoBeforeRollback(Context);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Attaches the three handlers that forward rollback, uninstall and install events to the
		/// module.
		/// </summary>
		private void InitializeComponent()
		{
			this.BeforeRollback += new System.Configuration.Install.InstallEventHandler(this.OBDELIXSmartTagInstaller_BeforeRollback);
			this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.OBDELIXSmartTagInstaller_BeforeUninstall);
			this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.OBDELIXSmartTagInstaller_AfterInstall);
		}
		#endregion
	#endregion

	}

	/// <summary>
	/// Summary description for OBDELIXSmartTagAction.
	/// </summary>
	[ComVisible(false)]
	[DesignTimeVisible(false)]
	[ToolboxItem(false)]
	[DesignerSerializer( typeof(OBDELIXLocalizedStringsCodeDomSerializer), typeof(CodeDomSerializer))]
	[Designer(typeof(OBDELIXSmartTagActionDesigner))]
	public sealed class OBDELIXSmartTagAction : System.ComponentModel.Component
	{
		#region Developer code
		private bool disposed;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Set through SetCollection; Dispose removes the action from this collection.
		/// </summary>
		private OBDELIXSmartTagActionCollection collection;
		private OBDELIXLocalizedList caption;
		/// <summary>
		/// Internal identifier that other code in the assembly sets and reads through VerbID.
		/// </summary>
		private int verbID = 0;

		private string obdelixTag = "";

		#region Event OBDELIXSmartTagAction_EventHandler
		[Description("Occurs when the user clicks the action item in the smart tag context menu.")]
		public event ObroVik.SmartTag.OBDELIXSmartTagAction_EventHandler Click;
		#endregion

		/// <summary>
		/// Adding to the container first lets the container dispose the action with its other
		/// components.
		/// </summary>
		public OBDELIXSmartTagAction(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		public OBDELIXSmartTagAction()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The caption is cleared and the action removed from its collection only once,
				// even if Dispose is called again.
				if (!disposed)
				{
					disposed = true;	

					caption.Clear();
					if (collection != null)
					{
						collection.Remove(this);
					}
				}				
			}
			
			base.Dispose(disposing);		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();	
			caption = new ObroVik.SmartTag.OBDELIXLocalizedList();
		}

		[DefaultValue("")]
		[Description("A string value that uniquely identifies the smart tag action.")]
		[Browsable(true)]
		public string OBDELIXTag
		{
			get	{ return obdelixTag; }
			// Spaces are removed on assignment, so "Open Item" is stored as "OpenItem".
			set	{ obdelixTag = value.Replace(" ", ""); }
		}

		[Description("The caption of the smart tag action.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[TypeConverter(typeof(OBDELIXLocalizedStringsConverter))]
		public OBDELIXLocalizedList Caption
		{
			get { return caption; }
			set 
			{ 
				// A null assignment is replaced with an empty list, so Caption is never null after
				// any assignment.
				caption = value;
				if (caption == null)
					caption = new OBDELIXLocalizedList();
			}
		}

		internal int VerbID
		{
			get	{ return verbID; }
			set	{ verbID = value; }
		}

		internal void SetCollection(OBDELIXSmartTagActionCollection collection)
		{
			this.collection = collection;
		}

		internal bool IsDesignMode
		{ get	{ return DesignMode; } 	}

		/// <summary>
		/// Raises Click only when handlers are attached, passing the sender and arguments through
		/// unchanged.
		/// </summary>
		internal void DoClick(object sender, OBDELIXSmartTagActionEventArgs e)
		{
			if (Click != null)
				Click(sender, e);
		}
		#endregion
	}
}
