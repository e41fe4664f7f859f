/*
 * Wraps a SortedList of int keys and string values and passes its members straight through, but
 * through ICustomTypeDescriptor it reports, instead of its ordinary properties, one descriptor per
 * installed culture whose LCID GetPropertyNameForDelphiSupport maps to a non-empty name. That
 * descriptor set is built on the first GetProperties call and cached in props. Every other
 * descriptor query is forwarded to TypeDescriptor with the custom-descriptor lookup turned off.
 * GetPropertyOwner returns this instance, so the culture descriptors act on this object. The list
 * given to the second constructor is used as is, so its owner and this object share it.
 */
namespace ObroVik.SmartTag
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class OBDELIXLocalizedList : System.ComponentModel.ICustomTypeDescriptor, System.ICloneable, System.IDisposable
	{
		/// <summary>
		/// Set by the first Dispose call so later calls skip clearing the list.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Cache of culture descriptors, null until either GetProperties overload runs; both
		/// overloads fill and return this same field, so the set is built once per instance.
		/// </summary>
		private System.ComponentModel.PropertyDescriptorCollection props;
		/// <summary>
		/// Keys are ordered by the SortedList's default comparer, so positional members such as
		/// GetByIndex and GetKey follow ascending key order.
		/// </summary>
		private System.Collections.SortedList list;

		public OBDELIXLocalizedList()
		{
			this.list = new System.Collections.SortedList();
		}

		/// <summary>
		/// Stores the caller's list itself, so later changes made through either reference show in
		/// both; a null list makes every member that touches it throw NullReferenceException.
		/// </summary>
		public OBDELIXLocalizedList(System.Collections.SortedList list)
		{
			this.list = list;
		}

		/// <summary>
		/// Clears the wrapped list only on the first call, which also empties a list shared through
		/// the second constructor; repeated calls do nothing more than suppress finalization again.
		/// </summary>
		public void Dispose()
		{
			if (!this.disposed)
			{
				this.disposed = true;
				this.list.Clear();
			}
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// SortedList.Clone makes a shallow copy, so the clone gets its own key order and entries
		/// and a null props cache, while the string values are shared references.
		/// </summary>
		public object Clone()
		{
			return new OBDELIXLocalizedList(this.list.Clone() as System.Collections.SortedList);
		}

		/// <summary>
		/// Get returns null for a missing key, since SortedList's indexer yields null and the cast
		/// passes it through; set adds the key if absent or replaces its value.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string this[int key]
		{
			get { return (string)this.list[key]; }
			set { this.list[key] = value; }
		}

		/// <summary>
		/// Setting a capacity below Count makes SortedList throw ArgumentOutOfRangeException.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public int Capacity
		{
			get { return this.list.Capacity; }
			set { this.list.Capacity = value; }
		}

		[System.ComponentModel.Browsable(false)]
		public int Count
		{
			get { return this.list.Count; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool IsFixedSize
		{
			get { return this.list.IsFixedSize; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool IsReadOnly
		{
			get { return this.list.IsReadOnly; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool IsSynchronized
		{
			get { return this.list.IsSynchronized; }
		}

		[System.ComponentModel.Browsable(false)]
		public System.Collections.ICollection Keys
		{
			get { return this.list.Keys; }
		}

		[System.ComponentModel.Browsable(false)]
		public object SyncRoot
		{
			get { return this.list.SyncRoot; }
		}

		[System.ComponentModel.Browsable(false)]
		public System.Collections.ICollection Values
		{
			get { return this.list.Values; }
		}

		public void Clear()
		{
			this.list.Clear();
		}

		/// <summary>
		/// Throws ArgumentException if the key is already present; use the indexer to overwrite
		/// instead.
		/// </summary>
		public void Add(int key, string value)
		{
			this.list.Add(key, value);
		}

		/// <summary>
		/// Narrows the key so it is stored as an int like every other key; for example 5L becomes 5
		/// and matches later int lookups, while 3000000000L makes Convert.ToInt32 throw
		/// OverflowException before anything is added.
		/// </summary>
		public void Add(long key, string value)
		{
			this.list.Add(System.Convert.ToInt32(key), value);
		}

		/// <summary>
		/// The key should be an int: comparing a boxed long with stored int keys makes
		/// Int32.CompareTo throw ArgumentException, although on an empty list no comparison happens
		/// and the call returns false.
		/// </summary>
		public bool ContainsKey(object key)
		{
			return this.list.ContainsKey(key);
		}

		public void CopyTo(System.Array array, int arrayIndex)
		{
			this.list.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Index is a position in ascending key order, from 0 to Count - 1; outside that range
		/// SortedList throws ArgumentOutOfRangeException.
		/// </summary>
		public string GetByIndex(int index)
		{
			return (string)this.list.GetByIndex(index);
		}

		/// <summary>
		/// The cast assumes int keys, which Add guarantees; a list supplied through the second
		/// constructor with other key types would make it throw InvalidCastException.
		/// </summary>
		public int GetKey(int index)
		{
			return (int)this.list.GetKey(index);
		}

		/// <summary>
		/// Returns SortedList's view of the keys rather than a snapshot, so it reflects later
		/// changes to this list.
		/// </summary>
		public System.Collections.IList GetKeyList()
		{
			return this.list.GetKeyList();
		}

		public System.Collections.IList GetValueList()
		{
			return this.list.GetValueList();
		}

		/// <summary>
		/// Returns -1 when the key is absent, so callers must test before using the result with
		/// GetByIndex.
		/// </summary>
		public int IndexOfKey(int key)
		{
			return this.list.IndexOfKey(key);
		}

		/// <summary>
		/// Searches values in key order and returns the position of the first match, or -1 if none
		/// matches.
		/// </summary>
		public int IndexOfValue(string value)
		{
			return this.list.IndexOfValue(value);
		}

		/// <summary>
		/// A missing key is silently ignored.
		/// </summary>
		public void Remove(int key)
		{
			this.list.Remove(key);
		}

		/// <summary>
		/// Later entries shift down one position, so indexes taken before the call no longer point
		/// at the same keys.
		/// </summary>
		public void RemoveAt(int index)
		{
			this.list.RemoveAt(index);
		}

		public void SetByIndex(int index, string value)
		{
			this.list.SetByIndex(index, value);
		}

		public void TrimToSize()
		{
			this.list.TrimToSize();
		}

		/// <summary>
		/// Passing true makes TypeDescriptor skip this object's own custom descriptor, which keeps
		/// these forwarded queries from calling back into this instance.
		/// </summary>
		System.ComponentModel.TypeConverter System.ComponentModel.ICustomTypeDescriptor.GetConverter()
		{
			return System.ComponentModel.TypeDescriptor.GetConverter(this, true);
		}

		System.ComponentModel.EventDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetEvents(System.Attribute[] attributes)
		{
			return System.ComponentModel.TypeDescriptor.GetEvents(this, attributes, true);
		}

		System.ComponentModel.EventDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetEvents()
		{
			return System.ComponentModel.TypeDescriptor.GetEvents(this, true);
		}

		string System.ComponentModel.ICustomTypeDescriptor.GetComponentName()
		{
			return System.ComponentModel.TypeDescriptor.GetComponentName(this, true);
		}

		/// <summary>
		/// The culture descriptors read and write against this instance, since it is the owner
		/// handed back for every descriptor.
		/// </summary>
		object System.ComponentModel.ICustomTypeDescriptor.GetPropertyOwner(System.ComponentModel.PropertyDescriptor pd)
		{
			return this;
		}

		System.ComponentModel.AttributeCollection System.ComponentModel.ICustomTypeDescriptor.GetAttributes()
		{
			return System.ComponentModel.TypeDescriptor.GetAttributes(this, true);
		}

		/// <summary>
		/// The attributes filter is not applied here; the call returns the same cached set as the
		/// parameterless overload.
		/// </summary>
		System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetProperties(System.Attribute[] attributes)
		{
			if (this.props == null) 
			{
				this.props = new System.ComponentModel.PropertyDescriptorCollection(new System.ComponentModel.PropertyDescriptor[]{});

				// Enumerates every culture the runtime knows, so the descriptor set depends on the
				// cultures installed where it runs.
				System.Globalization.CultureInfo[] cultures = 
					System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);

				string propName;
				for (int i = 0; i < cultures.Length; i++) 
				{
					// A culture whose LCID is not in the switch gets the empty name and is
					// skipped; for example a culture with LCID 0x0409 yields "EnglishUnitedStates"
					// and gets a descriptor, one outside the table gets none.
					propName = GetPropertyNameForDelphiSupport(cultures[i].LCID);
					if (propName != string.Empty) 
					{
						this.props.Add(new OBDELIXGlobalizedPropertyDescriptor(cultures[i], propName));
					}
				}
			}
			return this.props;
		}

		/// <summary>
		/// Builds the same cached set as the filtered overload, so whichever overload runs first
		/// fills props for both.
		/// </summary>
		System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetProperties()
		{
			if (this.props == null) 
			{
				this.props = new System.ComponentModel.PropertyDescriptorCollection(new System.ComponentModel.PropertyDescriptor[]{});

				System.Globalization.CultureInfo[] cultures = 
					System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);

				string propName;
				for (int i = 0; i < cultures.Length; i++) 
				{
					propName = GetPropertyNameForDelphiSupport(cultures[i].LCID);
					if (propName != string.Empty) 
					{
						this.props.Add(new OBDELIXGlobalizedPropertyDescriptor(cultures[i], propName));
					}
				}
			}
			return this.props;
		}

		object System.ComponentModel.ICustomTypeDescriptor.GetEditor(System.Type editorBaseType)
		{
			return System.ComponentModel.TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		System.ComponentModel.PropertyDescriptor System.ComponentModel.ICustomTypeDescriptor.GetDefaultProperty()
		{
			return System.ComponentModel.TypeDescriptor.GetDefaultProperty(this, true);
		}

		System.ComponentModel.EventDescriptor System.ComponentModel.ICustomTypeDescriptor.GetDefaultEvent()
		{
			return System.ComponentModel.TypeDescriptor.GetDefaultEvent(this, true);
		}

		string System.ComponentModel.ICustomTypeDescriptor.GetClassName()
		{
			return System.ComponentModel.TypeDescriptor.GetClassName(this, true);
		}

		/// <summary>
		/// Maps an LCID to a fixed property name by exact match only; there is no fallback from a
		/// specific LCID to its neutral entry, so each entry must be listed separately.
		/// </summary>
		private string GetPropertyNameForDelphiSupport(int lcid)
		{
			switch (lcid)
			{
				case 0x0001: 
					return "Arabic";
				case 0x0401: 
					return "ArabicSaudiArabia";
				case 0x0801: 
					return "ArabicIraq";
				case 0x0c01: 
					return "ArabicEgypt";
				case 0x1001: 
					return "ArabicLibya";
				case 0x1401: 
					return "ArabicAlgeria";
				case 0x1801: 
					return "ArabicMorocco";
				case 0x1c01: 
					return "ArabicTunisia";
				case 0x2001: 
					return "ArabicOman";
				case 0x2401: 
					return "ArabicYemen";
				case 0x2801: 
					return "ArabicSyria";
				case 0x2c01: 
					return "ArabicJordan";
				case 0x3001: 
					return "ArabicLebanon";
				case 0x3401: 
					return "ArabicKuwait";
				case 0x3801: 
					return "ArabicUAE";
				case 0x3c01: 
					return "ArabicBahrain";
				case 0x4001: 
					return "ArabicQatar";
				case 0x0002: 
					return "Bulgarian";
				case 0x0402: 
					return "BulgarianBulgaria";
				case 0x0003: 
					return "Catalan";
				case 0x0403: 
					return "CatalanCatalan";
				case 0x0004: 
					return "ChineseSimplified";
				case 0x0404: 
					return "ChineseTaiwan";
				case 0x0804: 
					return "ChinesePeopleRepublicChina";
				case 0x0c04: 
					return "ChineseHongKongSAR";
				case 0x1004: 
					return "ChineseSingapore";
				case 0x1404: 
					return "ChineseMacauSAR";
				case 0x7c04: 
					return "ChineseTraditional";
				case 0x0005: 
					return "Czech";
				case 0x0405: 
					return "CzechCzechRepublic";
				case 0x0006: 
					return "Danish";
				case 0x0406: 
					return "DanishDenmark";
				case 0x0007: 
					return "German";
				case 0x0407: 
					return "GermanGermany";
				case 0x0807: 
					return "GermanSwitzerland";
				case 0x0c07: 
					return "GermanAustria";
				case 0x1007: 
					return "GermanLuxembourg";
				case 0x1407: 
					return "GermanLiechtenstein";
				case 0x0008: 
					return "Greek";
				case 0x0408: 
					return "GreekGreece";
				case 0x0009: 
					return "English";
				case 0x0409: 
					return "EnglishUnitedStates";
				case 0x0809: 
					return "EnglishUnitedKingdom";
				case 0x0c09: 
					return "EnglishAustralia";
				case 0x1009: 
					return "EnglishCanada";
				case 0x1409: 
					return "EnglishNewZealand";
				case 0x1809: 
					return "EnglishIreland";
				case 0x1c09: 
					return "EnglishSouthAfrica";
				case 0x2009: 
					return "EnglishJamaica";
				case 0x2409: 
					return "EnglishCaribbean";
				case 0x2809: 
					return "EnglishBelize";
				case 0x2c09: 
					return "EnglishTrinidadTobago";
				case 0x3009: 
					return "EnglishZimbabwe";
				case 0x3409: 
					return "EnglishRepublicPhilippines";
				case 0x000a: 
					return "Spanish";
				case 0x080a: 
					return "SpanishMexico";
				case 0x0c0a: 
					return "SpanishSpain";
				case 0x100a: 
					return "SpanishGuatemala";
				case 0x140a: 
					return "SpanishCostaRica";
				case 0x180a: 
					return "SpanishPanama";
				case 0x1c0a: 
					return "SpanishDominicanRepublic";
				case 0x200a: 
					return "SpanishVenezuela";
				case 0x240a: 
					return "SpanishColombia";
				case 0x280a: 
					return "SpanishPeru";
				case 0x2c0a: 
					return "SpanishArgentina";
				case 0x300a: 
					return "SpanishEcuador";
				case 0x340a: 
					return "SpanishChile";
				case 0x380a: 
					return "SpanishUruguay";
				case 0x3c0a: 
					return "SpanishParaguay";
				case 0x400a: 
					return "SpanishBolivia";
				case 0x440a: 
					return "SpanishElSalvador";
				case 0x480a: 
					return "SpanishHonduras";
				case 0x4c0a: 
					return "SpanishNicaragua";
				case 0x500a: 
					return "SpanishPuertoRico";
				case 0x000b: 
					return "Finnish";
				case 0x040b: 
					return "FinnishFinland";
				case 0x000c: 
					return "French";
				case 0x040c: 
					return "FrenchFrance";
				case 0x080c: 
					return "FrenchBelgium";
				case 0x0c0c: 
					return "FrenchCanada";
				case 0x100c: 
					return "FrenchSwitzerland";
				case 0x140c: 
					return "FrenchLuxembourg";
				case 0x180c: 
					return "FrenchPrincipalityMonaco";
				case 0x000d: 
					return "Hebrew";
				case 0x040d: 
					return "HebrewIsrael";
				case 0x000e: 
					return "Hungarian";
				case 0x040e: 
					return "HungarianHungary";
				case 0x000f: 
					return "Icelandic";
				case 0x040f: 
					return "IcelandicIceland";
				case 0x0010: 
					return "Italian";
				case 0x0410: 
					return "ItalianItaly";
				case 0x0810: 
					return "ItalianSwitzerland";
				case 0x0011: 
					return "Japanese";
				case 0x0411: 
					return "JapaneseJapan";
				case 0x0012: 
					return "Korean";
				case 0x0412: 
					return "KoreanKorea";
				case 0x0013: 
					return "Dutch";
				case 0x0413: 
					return "DutchNetherlands";
				case 0x0813: 
					return "DutchBelgium";
				case 0x0014: 
					return "Norwegian";
				case 0x0414: 
					return "NorwegianBokmalNorway";
				case 0x0814: 
					return "NorwegianNynorskNorway";
				case 0x0015: 
					return "Polish";
				case 0x0415: 
					return "PolishPoland";
				case 0x0016: 
					return "Portuguese";
				case 0x0416: 
					return "PortugueseBrazil";
				case 0x0816: 
					return "PortuguesePortugal";
				case 0x0018: 
					return "Romanian";
				case 0x0418: 
					return "RomanianRomania";
				case 0x0019: 
					return "Russian";
				case 0x0419: 
					return "RussianRussia";
				case 0x001a: 
					return "Croatian";
				case 0x041a: 
					return "CroatianCroatia";
				case 0x081a: 
					return "SerbianLatinSerbia";
				case 0x0c1a: 
					return "SerbianCyrillicSerbia";
				case 0x001b: 
					return "Slovak";
				case 0x041b: 
					return "SlovakSlovakia";
				case 0x001c: 
					return "Albanian";
				case 0x041c: 
					return "AlbanianAlbania";
				case 0x001d: 
					return "Swedish";
				case 0x041d: 
					return "SwedishSweden";
				case 0x081d: 
					return "SwedishFinland";
				case 0x001e: 
					return "Thai";
				case 0x041e: 
					return "ThaiThailand";
				case 0x001f: 
					return "Turkish";
				case 0x041f: 
					return "TurkishTurkey";
				case 0x0020: 
					return "Urdu";
				case 0x0420: 
					return "UrduIslamicRepublicofPakistan";
				case 0x0021: 
					return "Indonesian";
				case 0x0421: 
					return "IndonesianIndonesia";
				case 0x0022: 
					return "Ukrainian";
				case 0x0422: 
					return "UkrainianUkraine";
				case 0x0023: 
					return "Belarusian";
				case 0x0423: 
					return "BelarusianBelarus";
				case 0x0024: 
					return "Slovenian";
				case 0x0424: 
					return "SlovenianSlovenia";
				case 0x0025: 
					return "Estonian";
				case 0x0425: 
					return "EstonianEstonia";
				case 0x0026: 
					return "Latvian";
				case 0x0426: 
					return "LatvianLatvia";
				case 0x0027: 
					return "Lithuanian";
				case 0x0427: 
					return "LithuanianLithuania";
				case 0x0029: 
					return "Farsi";
				case 0x0429: 
					return "FarsiIran";
				case 0x002a: 
					return "Vietnamese";
				case 0x042a: 
					return "VietnameseVietNam";
				case 0x002b: 
					return "Armenian";
				case 0x042b: 
					return "ArmenianArmenia";
				case 0x002c: 
					return "Azeri";
				case 0x042c: 
					return "AzeriLatinAzerbaijan";
				case 0x082c: 
					return "AzeriCyrillicAzerbaijan";
				case 0x002d: 
					return "Basque";
				case 0x042d: 
					return "BasqueBasque";
				case 0x002f: 
					return "FYROMacedonian";
				case 0x042f: 
					return "FYROMacedonianFormerYugoslavRepublicMacedonia";
				case 0x0036: 
					return "Afrikaans";
				case 0x0436: 
					return "AfrikaansSouthAfrica";
				case 0x0037: 
					return "Georgian";
				case 0x0437: 
					return "GeorgianGeorgia";
				case 0x0038: 
					return "Faeroese";
				case 0x0438: 
					return "FaroeseFaroeIslands";
				case 0x0039: 
					return "Hindi";
				case 0x0439: 
					return "HindiIndia";
				case 0x003e: 
					return "Malay";
				case 0x043e: 
					return "MalayMalaysia";
				case 0x083e: 
					return "MalayBruneiDarussalam";
				case 0x003f: 
					return "Kazakh";
				case 0x043f: 
					return "KazakhKazakhstan";
				case 0x0040: 
					return "Kyrgyz";
				case 0x0440: 
					return "KyrgyzKyrgyzstan";
				case 0x0041: 
					return "Swahili";
				case 0x0441: 
					return "SwahiliKenya";
				case 0x0043: 
					return "Uzbek";
				case 0x0443: 
					return "UzbekLatinUzbekistan";
				case 0x0843: 
					return "UzbekCyrillicUzbekistan";
				case 0x0044: 
					return "Tatar";
				case 0x0444: 
					return "TatarRussia";
				case 0x0046: 
					return "Punjabi";
				case 0x0446: 
					return "PunjabiIndia";
				case 0x0047: 
					return "Gujarati";
				case 0x0447: 
					return "GujaratiIndia";
				case 0x0049: 
					return "Tamil";
				case 0x0449: 
					return "TamilIndia";
				case 0x004a: 
					return "Telugu";
				case 0x044a: 
					return "TeluguIndia";
				case 0x004b: 
					return "Kannada";
				case 0x044b: 
					return "KannadaIndia";
				case 0x004e: 
					return "Marathi";
				case 0x044e: 
					return "MarathiIndia";
				case 0x004f: 
					return "Sanskrit";
				case 0x044f: 
					return "SanskritIndia";
				case 0x0050: 
					return "Mongolian";
				case 0x0450: 
					return "MongolianMongolia";
				case 0x0056: 
					return "Galician";
				case 0x0456: 
					return "GalicianGalician";
				case 0x0057: 
					return "Konkani";
				case 0x0457: 
					return "KonkaniIndia";
				case 0x005a: 
					return "Syriac";
				case 0x045a: 
					return "SyriacSyria";
				case 0x0065: 
					return "Divehi";
				case 0x0465: 
					return "DivehiMaldives";
				// The empty string is the signal the GetProperties loops test for to leave a
				// culture out.
				default: 
					return "";
			}
		}
	}
}
