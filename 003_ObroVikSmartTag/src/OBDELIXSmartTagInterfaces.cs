/*
 * Declares the interop surface of the smart-tag component. The public delegates and enums carry
 * its ClickOnce, error, recognition, action, property-page and initialization events. The internal
 * Fusion enums, structs and IUnknown interfaces serve the global assembly cache. The IDispatch
 * interfaces mirror the Office smart tag recognizer, action, recognizer-site and property-bag
 * contracts. The ComImport interfaces have no implementation: the runtime binds each one to the
 * COM interface with its Guid, so member order (IUnknown) and DispIds (IDispatch) must match the
 * native definitions. PreserveSig members return the HRESULT as an int instead of throwing, so
 * callers must check it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;


#pragma warning disable 1591

namespace ObroVik.SmartTag {
#region TypedEvents

    /// <summary>
    /// ComVisible(false) keeps these delegates and enums out of any type library exported when the
    /// assembly is registered for COM.
    /// </summary>
    [ComVisible(false)]
    public delegate void OBDELIXClickOnceUI_EventHandler(object sender, OBDELIXClickOnceUIEventArgs e);    

    /// <summary>
    /// Each action is a distinct bit, so actions combine. For example, Install | Register is 0x11,
    /// and (action &amp; Update) != 0 tests for one of them.
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum OBDELIXClickOnceAction
    {
        Install = 0x00000001,
        Uninstall = 0x00000002,
        PreviousVersion = 0x00000004,
        Update = 0x00000008,
        Register = 0x00000010,
        Unregister = 0x00000020
    };

    [ComVisible(false)]
    public delegate void OBDELIXClickOnceAction_EventHandler(object sender, OBDELIXClickOnceAction action);

    /// <summary>
    /// The error handler takes only the event arguments, with no sender parameter.
    /// </summary>
    [ComVisible(false)]
    public delegate void OBDELIXError_EventHandler(OBDELIXErrorEventArgs e);

    /// <summary>
    /// ktList is zero and has no bit of its own, so (kind &amp; ktList) != 0 is false for every
    /// value. A list kind is recognized by kind == ktList or by ktCustom not being set.
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum OBDELIXSmartTagKindType
    {
        ktList = 0x00000000,
        ktCustom = 0x00000001
    };

    [ComVisible(false)]
    public delegate void OBDELIXSmartTagAction_EventHandler(object sender, OBDELIXSmartTagActionEventArgs e);

    [ComVisible(false)]
    public delegate void OBDELIXSmartTagPropertyPage_EventHandler(object sender, int localeID);

    [ComVisible(false)]
    public delegate void OBDELIXSmartTagRecognize_EventHandler(object sender, OBDELIXSmartTagRecognizeEventArgs e);

    /// <summary>
    /// The commit callback receives only the start index and length of the text span.
    /// </summary>
    [ComVisible(false)]
    public delegate void OBDELIXSmartTagCommitProc_EventHandler(int index, int length);

    [ComVisible(false)]
    public delegate void OBDELIXSmartTagInitialize_EventHandler(object sender, string applicationName);

#endregion

#region private enums


  /// <summary>
  /// Bits for IAssemblyName.IsEqual's dwCmpFlags; each bit selects one part of the assembly name to
  /// compare.
  /// </summary>
  enum ASM_CMP_FLAGS
  {
    ASM_CMPF_NAME = 0x1,
    ASM_CMPF_MAJOR_VERSION = 0x2,
    ASM_CMPF_MINOR_VERSION = 0x4,
    ASM_CMPF_BUILD_NUMBER = 0x8,
    ASM_CMPF_REVISION_NUMBER = 0x10,
    ASM_CMPF_PUBLIC_KEY_TOKEN = 0x20,
    ASM_CMPF_CULTURE = 0x40,
    ASM_CMPF_CUSTOM = 0x80,
    /// <summary>
    /// OR-ing the eight bits 0x1 through 0x80 gives 0xFF. ASM_CMPF_DEFAULT at 0x100 lies outside
    /// that mask.
    /// </summary>
    ASM_CMPF_ALL = (ASM_CMPF_NAME | ASM_CMPF_MAJOR_VERSION | ASM_CMPF_MINOR_VERSION | ASM_CMPF_BUILD_NUMBER | ASM_CMPF_REVISION_NUMBER | ASM_CMPF_PUBLIC_KEY_TOKEN | ASM_CMPF_CULTURE | ASM_CMPF_CUSTOM),
    ASM_CMPF_DEFAULT = 0x100
  } 

  /// <summary>
  /// Bits for GetDisplayName's dwDisplayFlags that choose which parts appear in the display string.
  /// For example, VERSION | CULTURE | PUBLIC_KEY_TOKEN is 0x7.
  /// </summary>
  enum ASM_DISPLAY_FLAGS
  {
    ASM_DISPLAYF_VERSION = 0x1,
    ASM_DISPLAYF_CULTURE = 0x2,
    ASM_DISPLAYF_PUBLIC_KEY_TOKEN = 0x4,
    ASM_DISPLAYF_PUBLIC_KEY = 0x8,
    ASM_DISPLAYF_CUSTOM = 0x10,
    ASM_DISPLAYF_PROCESSORARCHITECTURE = 0x20,
    ASM_DISPLAYF_LANGUAGEID = 0x40
  }

  /// <summary>
  /// The implicit values run from 0 to 20 in declaration order and serve as the propertyId for
  /// GetProperty and SetProperty, so reordering the members would read a different property.
  /// ASM_NAME_MAX_PARAMS is 20, the count of the members before it.
  /// </summary>
  enum ASM_NAME
  {
    ASM_NAME_PUBLIC_KEY,
    ASM_NAME_PUBLIC_KEY_TOKEN,
    ASM_NAME_HASH_VALUE,
    ASM_NAME_NAME,
    ASM_NAME_MAJOR_VERSION,
    ASM_NAME_MINOR_VERSION,
    ASM_NAME_BUILD_NUMBER,
    ASM_NAME_REVISION_NUMBER,
    ASM_NAME_CULTURE,
    ASM_NAME_PROCESSOR_ID_ARRAY,
    ASM_NAME_OSINFO_ARRAY,
    ASM_NAME_HASH_ALGID,
    ASM_NAME_ALIAS,
    ASM_NAME_CODEBASE_URL,
    ASM_NAME_CODEBASE_LASTMOD,
    ASM_NAME_NULL_PUBLIC_KEY,
    ASM_NAME_NULL_PUBLIC_KEY_TOKEN,
    ASM_NAME_CUSTOM,
    ASM_NAME_NULL_CUSTOM,
    ASM_NAME_MVID,
    ASM_NAME_MAX_PARAMS
  }

  enum CREATE_ASM_NAME_OBJ_FLAGS
  {
    CANOF_PARSE_DISPLAY_NAME = 0x1,
    CANOF_SET_DEFAULT_VALUES = 0x2
  }

  /// <summary>
  /// Sequential layout keeps the fields in declared order. CharSet.Unicode together with LPWStr
  /// passes both strings as pointers to wide-character strings, as the native structure expects.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
  struct FUSION_INSTALL_REFERENCE
  {
    public uint cbSize;
    public uint dwFlags;
    public Guid guidScheme;
    [MarshalAs(UnmanagedType.LPWStr)]public string szIdentifier;
    [MarshalAs(UnmanagedType.LPWStr)]public string szNonCannonicalData;
  }

#endregion private enums

#region private interfaces

  /// <summary>
  /// With an IUnknown interface, calls go by vtable slot in declaration order, so these five
  /// methods must keep this order.
  /// </summary>
  [ComImport]
  [Guid("E707DCDE-D1CD-11D2-BAB9-00C04F8ECEAE")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  interface IAssemblyCache
  {
    /// <summary>
    /// The HRESULT comes back as the int result, and pulDisposition reports the uninstall outcome
    /// separately.
    /// </summary>
    [PreserveSig]
    int UninstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, IntPtr pvReserved, out uint pulDisposition);
    /// <summary>
    /// The ASSEMBLY_INFO is passed as a raw IntPtr, so the caller places the struct in unmanaged
    /// memory itself and reads the result back from there.
    /// </summary>
    [PreserveSig]
    int QueryAssemblyInfo(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, IntPtr pAsmInfo);
    [PreserveSig]
    int CreateAssemblyCacheItem(uint dwFlags, IntPtr pvReserved, out IntPtr ppAsmItem, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);
    [PreserveSig]
    int CreateAssemblyScavenger(out Object ppAsmScavenger);
    [PreserveSig]
    int InstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath, IntPtr pvReserved);
  }

  /// <summary>
  /// Also IUnknown-based, so the member order fixes the vtable slots.
  /// </summary>
  [ComImport]
  [Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  interface IAssemblyName
  {
    [PreserveSig]
    int SetProperty(uint propertyId, IntPtr pvProperty, uint cbProperty);
    [PreserveSig]
    int GetProperty(uint propertyId, out IntPtr pvProperty, ref uint pcbProperty);
    /// <summary>
    /// This is an ordinary COM method that fills its vtable slot; it is unrelated to the .NET
    /// finalizer.
    /// </summary>
    [PreserveSig]
    int Finalize();
    [PreserveSig]
    int GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string szDisplayName, ref uint pccDisplayName, uint dwDisplayFlags);
    [PreserveSig]
    int BindToObject(ref Guid refIID, IntPtr pUnkSink, IntPtr pUnkContext, [MarshalAs(UnmanagedType.LPWStr)] string szCodeBase, Int64 llFlags, IntPtr pvReserved, uint cbReserved, out IntPtr ppv);
    [PreserveSig]
    int GetName(ref uint lpcwBuffer, [MarshalAs(UnmanagedType.LPWStr)]out string pwzName);
    [PreserveSig]
    int GetVersion(out uint pdwVersionHi, out uint pdwVersionLow);
    /// <summary>
    /// dwCmpFlags takes ASM_CMP_FLAGS bits, such as ASM_CMPF_ALL (0xFF).
    /// </summary>
    [PreserveSig]
    int IsEqual([MarshalAs(UnmanagedType.Interface)]IAssemblyName pName, uint dwCmpFlags);
    [PreserveSig]
    int Clone([MarshalAs(UnmanagedType.Interface)]out IAssemblyName pName);
  }

  [ComImport]
  [Guid("582DAC66-E678-449f-ABA6-6FAAEC8A9394")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  interface IInstallReferenceItem
  {
    [PreserveSig]
    int GetReference(out IntPtr ppRefData, uint dwFlags, IntPtr pvReserved);
  }

  [ComImport]
  [Guid("56B1A988-7C0C-4aa2-8639-C3EB5A90226F")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  interface IInstallReferenceEnum
  {
    [PreserveSig]
    int GetNextInstallReferenceItem(
    [Out][MarshalAs(UnmanagedType.Interface)] out IInstallReferenceItem ppRefItem,
    int dwFlags,
    IntPtr pvReserved);
  }

  /// <summary>
  /// Marshaled in declared order, with the path crossing as a wide-character string pointer.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
  internal struct ASSEMBLY_INFO
  {
      public uint cbAssemblyInfo;    // size of this structure for future expansion
      public uint dwAssemblyFlags;
      public ulong uliAssemblySizeInKB;
      [MarshalAs(UnmanagedType.LPWStr)] public string pszCurrentAssemblyPathBuf;
      public uint cchBuf;             // size of path buf.
  }

#endregion private interfaces

#region SmartTag

  /// <summary>
  /// Distinct powers of two from 0x1 to 0x20. The value is passed to Recognize and Recognize2 as
  /// dataType and crosses as its integer value.
  /// </summary>
  [ComVisible(false)]
  public enum IF_TYPE
  {
    IF_TYPE_CHAR = 0x00000001,
    IF_TYPE_SINGLE_WD = 0x00000002,
    IF_TYPE_REGEXP = 0x00000004,
    IF_TYPE_PARA = 0x00000008,
    IF_TYPE_CELL = 0x00000010,
    IF_TYPE_RUN = 0x00000020
  }

  /// <summary>
  /// The host calls this IDispatch interface by DispId, so the DispIds 1 to 11, not the member
  /// order, decide which method a call reaches. Strings cross as BSTRs.
  /// </summary>
  [ComImport]
  [Guid("3B744D8F-B8A5-11D3-B2CF-00500489D6A3")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(false)]
  public interface ISmartTagAction 
  {
    [DispId(1)]
    string ProgId
    {
      [return:MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// C# has no properties with parameters, so the COM properties indexed by locale or ID are
    /// declared as get_ methods; the DispId still routes each call.
    /// </summary>
    [DispId(2)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_Name(int localeID);

    [DispId(3)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_Desc(int localeID);

    [DispId(4)]
    int SmartTagCount { get; }

    [DispId(5)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_SmartTagName(int smartTagID);

    [DispId(6)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_SmartTagCaption(int smartTagID, int localeID);
    
    /// <summary>
    /// get_VerbCount and get_VerbID take a smart-tag name, and get_VerbID also an index. The
    /// caption, name and invoke members after them take a verb ID instead.
    /// </summary>
    [DispId(7)]
    int get_VerbCount([MarshalAs(UnmanagedType.BStr)] string smartTagName);

    [DispId(8)]
    int get_VerbID([MarshalAs(UnmanagedType.BStr)] string smartTagName, int verbIndex);

    [DispId(9)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_VerbCaptionFromID(int verbID, [MarshalAs(UnmanagedType.BStr)] string applicationName, int localeID);

    [DispId(10)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_VerbNameFromID(int verbID);

    /// <summary>
    /// The target crosses as an IDispatch pointer and the properties as an ISmartTagProperties
    /// interface pointer; text and xml are BSTRs.
    /// </summary>
    [DispId(11)]
    void InvokeVerb(int verbID,
      [MarshalAs(UnmanagedType.BStr)]string applicationName,
      [MarshalAs(UnmanagedType.IDispatch)]Object target,
      [MarshalAs(UnmanagedType.Interface)]ISmartTagProperties properties,
      [MarshalAs(UnmanagedType.BStr)]string text,
      [MarshalAs(UnmanagedType.BStr)]string xml);
  }

  /// <summary>
  /// DispIds start at 12, right after ISmartTagAction's last one (11), so one class can implement
  /// both interfaces without the IDs clashing.
  /// </summary>
  [ComImport]
  [Guid("5073BDEB-E480-4024-887E-22923C004444")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(false)]
  public interface ISmartTagAction2
  {
    [DispId(12)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string get_VerbCaptionFromID2(
      int verbID, 
      [MarshalAs(UnmanagedType.BStr)]string applicationName, 
      int localeID,
      [MarshalAs(UnmanagedType.Interface)]ISmartTagProperties properties,
      [MarshalAs(UnmanagedType.BStr)]string text,
      [MarshalAs(UnmanagedType.BStr)]string xml,
      [MarshalAs(UnmanagedType.IDispatch)]Object target);

    [DispId(13)]
    void InvokeVerb2(int verbID,
      [MarshalAs(UnmanagedType.BStr)]string applicationName,
      [MarshalAs(UnmanagedType.IDispatch)]Object target,
      [MarshalAs(UnmanagedType.Interface)]ISmartTagProperties properties,
      [MarshalAs(UnmanagedType.BStr)]string text,
      [MarshalAs(UnmanagedType.BStr)]string xml,
      int localeID);

    /// <summary>
    /// Booleans on these COM members marshal as VARIANT_BOOL by default.
    /// </summary>
    [DispId(14)]
    bool get_IsCaptionDynamic(int verbID, [MarshalAs(UnmanagedType.BStr)] string applicationName, int localeID);
    [DispId(15)]
    bool get_ShowSmartTagIndicator(int verbID, [MarshalAs(UnmanagedType.BStr)] string applicationName, int localeID);
    /// <summary>
    /// SmartTagInitialize has DispId 16 here and in ISmartTagRecognizer2.
    /// OBDELIXSmartTagInitialize_EventHandler carries the same applicationName.
    /// </summary>
    [DispId(16)]
    void SmartTagInitialize([MarshalAs(UnmanagedType.BStr)] string applicationName);
  }

  /// <summary>
  /// The recognizer's IDispatch members use DispIds 1 to 7; the first six match ISmartTagAction's
  /// naming members in name and DispId.
  /// </summary>
  [ComImport]
  [Guid("3C6C0440-A27D-11D3-BD33-D80C46980A07")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(false)]
  public interface ISmartTagRecognizer
  {
    [DispId(1)]
    string ProgId
    {
      [return:MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [DispId(2)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_Name(int localeID);

    [DispId(3)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_Desc(int localeID);

    [DispId(4)]
    int SmartTagCount
    {
      get;
    }

    [DispId(5)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_SmartTagName(int smartTagID);

    [DispId(6)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_SmartTagDownloadURL(int smartTagID);
    
    
    /// <summary>
    /// The recognizer receives the text, its IF_TYPE, the locale and a site object. That site's
    /// CommitSmartTag takes a smart-tag name, a start, a length and a property bag.
    /// </summary>
    [DispId(7)]
    void Recognize([MarshalAs(UnmanagedType.BStr)]string text, IF_TYPE dataType, int localeID, [MarshalAs(UnmanagedType.Interface)]ISmartTagRecognizerSite recognizerSite);
  }

  [ComImport]
  [Guid("D4C62D17-6162-41DE-BE24-5B1D3F529CC3")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(false)]
  public interface ISmartTagRecognizer2
  {
    /// <summary>
    /// Recognize2 adds the application name and uses the extended site, whose CommitSmartTag2
    /// returns an int.
    /// </summary>
    [DispId(8)]
    void Recognize2(
      [MarshalAs(UnmanagedType.BStr)]string text, 
      IF_TYPE dataType, 
      int localeID, 
      [MarshalAs(UnmanagedType.Interface)]ISmartTagRecognizerSite2 recognizerSite2, 
      [MarshalAs(UnmanagedType.BStr)]string applicationName, 
      [MarshalAs(UnmanagedType.Interface)]ISmartTagTokenList tokenList);

    /// <summary>
    /// Property-page support is queried and shown per smartTagID and localeID.
    /// </summary>
    [DispId(9)]
    bool get_PropertyPage(int smartTagID, int localeID);
    [DispId(10)]
    void DisplayPropertyPage(int smartTagID, int localeID);
    [DispId(16)]
    void SmartTagInitialize([MarshalAs(UnmanagedType.BStr)] string applicationName);
  }

  /// <summary>
  /// GetNewPropertyBag returns an ISmartTagProperties, which is the same type that CommitSmartTag
  /// then takes.
  /// </summary>
  [ComImport]
  [Guid("9BF068D0-B735-11D3-B2CF-00500489D6A3")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(false)]
  public interface ISmartTagRecognizerSite
  {
    [DispId(1)]
    [return:MarshalAs(UnmanagedType.Interface)]
    ISmartTagProperties GetNewPropertyBag();
    
    [DispId(2)]
    void CommitSmartTag(
      [MarshalAs(UnmanagedType.BStr)]string smartTagName,
      int start,
      int length,
      [MarshalAs(UnmanagedType.Interface)]ISmartTagProperties properties);
  }

  /// <summary>
  /// Extends the site with CommitSmartTag2 at DispId 3. It has the same parameters as
  /// CommitSmartTag but returns an int instead of nothing.
  /// </summary>
  [ComImport]
  [Guid("347958C0-E86F-4865-97C8-BED31E4C28E0")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(false)]
  public interface ISmartTagRecognizerSite2 : ISmartTagRecognizerSite
  {
    [DispId(3)]
    int CommitSmartTag2(
      [MarshalAs(UnmanagedType.BStr)]string smartTagName,
      int start,
      int length,
      [MarshalAs(UnmanagedType.Interface)]ISmartTagProperties properties);
  }

  /// <summary>
  /// A string key/value bag. get_Read and Write work by key, and Count with get_KeyFromIndex and
  /// get_ValueFromIndex lets callers walk the entries by index.
  /// </summary>
  [ComImport]
  [Guid("54F37842-CDD7-11D3-B2D4-00500489D6A3")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(false)]
	
  public interface ISmartTagProperties
  {
    [DispId(1)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_Read([MarshalAs(UnmanagedType.BStr)]string key);

    [DispId(2)]
    void Write([MarshalAs(UnmanagedType.BStr)]string key, [MarshalAs(UnmanagedType.BStr)]string value);

    [DispId(3)]
    int Count
    {
      get;
    }

    [DispId(4)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_KeyFromIndex(int index);

    [DispId(5)]
    [return:MarshalAs(UnmanagedType.BStr)]
    string get_ValueFromIndex(int index);
  }



  #endregion SmartTag

} 

#pragma warning restore 1591
