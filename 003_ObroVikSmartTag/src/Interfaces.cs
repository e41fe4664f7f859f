/*
 * Declares managed views of late-bound COM automation interfaces. They let the code read a smart
 * tag host's tokens, each token's key/value properties and token lists, and walk a project's
 * configuration manager, configurations and property collections. Every interface is ComImport
 * with InterfaceIsIDispatch, so each member call is routed through IDispatch::Invoke using its
 * DispId, not a vtable slot. The Guid is the interface ID the runtime asks for when a COM object
 * is cast to the interface. The types lead into one another: a project yields its configuration
 * manager and properties, the manager yields configurations, and properties yield single property
 * objects.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

// ReSharper disable InconsistentNaming

namespace ObroVik.SmartTag 
{
    #region ISmartTagToken

    /// <summary>
    /// ComVisible(false) keeps this imported definition out of any type library exported from the
    /// assembly, since the code only consumes it. The Guid must equal the host's interface ID, or
    /// casting a token object to this interface throws InvalidCastException.
    /// </summary>
    [ ComImport ]
	[ ComVisible(false) ]
	[ Guid("9BF068D0-B736-11D3-B2CF-00500489D6A5")]
    [ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
	public interface ISmartTagToken 
	{
		/// <summary>
		/// DispId is repeated on the property and its accessor; keep both equal when editing,
		/// because dispatch finds the member by this number, not by name or by its position in the
		/// interface.
		/// </summary>
		[ DispId(1) ]
		int Start { [ DispId(1) ] get; }

		[ DispId(2) ]
		int Length { [ DispId(2) ] get; }

		/// <summary>
		/// BStr tells the marshaler the host returns a BSTR, which arrives as a managed string.
		/// </summary>
		[ DispId(3) ]
		string Text { [ DispId(3) ] [return: MarshalAs(UnmanagedType.BStr)] get; }

		/// <summary>
		/// Interface marshaling wraps the returned pointer in a runtime callable wrapper typed as
		/// the key/value collection below.
		/// </summary>
		[ DispId(4) ]
		ISmartTagTokenProperties Properties { [ DispId(4) ] [return: MarshalAs(UnmanagedType.Interface)] get; }
	}
	
    #endregion

	#region ISmartTagTokenProperties

    [ ComImport ]
	[ ComVisible(false) ]
	[ Guid("9BF068D0-B736-11D3-B2CF-00500489D6A6")]
	[ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
	public interface ISmartTagTokenProperties 
	{
		/// <summary>
		/// Looks a value up by its string key. DispId 2 is not declared here, so the numbering
		/// jumps from this indexer to Count.
		/// </summary>
		[ DispId(1) ]
		string this[string Key] { [ DispId(1) ] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[ DispId(3) ]
		int Count { [ DispId(3) ] get; }

		/// <summary>
		/// C# has no named indexed properties, so these two readers are declared as methods named
		/// get_KeyFromIndex and get_ValueFromIndex that take the index. Calling both with the same
		/// index, within the bound given by Count, reads one key and its value.
		/// </summary>
		[ DispId(4) ]
		[ return: MarshalAs(UnmanagedType.BStr) ]
		string get_KeyFromIndex(int index);
		[ DispId(5) ]
		[ return: MarshalAs(UnmanagedType.BStr) ]
		string get_ValueFromIndex(int index);
	}

    #endregion

	#region ISmartTagTokenList

    [ ComImport ]
	[ ComVisible(false) ]
	[ Guid("9BF068D0-B736-11D3-B2CF-00500489D6A4")]
	[ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
	public interface ISmartTagTokenList
	{
		/// <summary>
		/// Tokens are fetched one at a time by integer index under DispId 1; Count under DispId 2
		/// bounds the loop, since no enumerator is declared.
		/// </summary>
		[ DispId(1) ]
		ISmartTagToken this[int Index] { [ DispId(1) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

		[ DispId(2) ]
		int Count { [ DispId(2) ] get; }
	}

    #endregion

	#region Undocumented Visual Studio.net interfaces. Not accessible from Smart Tags.

	/// <summary>
	/// Internal, so only this assembly sees it. Members typed object return host objects that have
	/// no declaration here and can only be used late-bound.
	/// </summary>
	[ ComImport ]
    [ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
    [ Guid("90813589-FE21-4AA4-A2E5-053FD274E980") ]
    internal interface IVSConfiguration
    {
        [ DispId(1) ]
        object DTE { [ DispId(1) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(2) ]
        IVSConfigurationManager Collection { [ DispId(2) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(3) ]
        string ConfigurationName { [ DispId(3) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(4) ]
        string PlatformName { [ DispId(4) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(5) ]
        vsConfigurationType Type { [ DispId(5) ] get; }

        /// <summary>
        /// Owner, Object and the extender indexer marshal as IDispatch, so the result is a plain
        /// dispatch object, while Interface-marshaled members hand back the pointer as is.
        /// </summary>
        [ DispId(6) ]
        object Owner { [ DispId(6) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        [ DispId(7) ]
        IVSProperties Properties { [ DispId(7) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }
        [ DispId(8) ]
        bool IsBuildable { [ DispId(8) ] get; }
        [ DispId(9) ]
        bool IsRunable { [ DispId(9) ] get; }
        [ DispId(10) ]
        bool IsDeployable { [ DispId(10) ] get; }
        [ DispId(11) ]
        object Object { [ DispId(11) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }
        [ DispId(12) ]
        object this[ string ExtenderName ] { [ DispId(12) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        /// <summary>
        /// Struct marshals the return as a VARIANT, so the managed object is whatever the variant
        /// holds and callers must check its runtime type.
        /// </summary>
        [ DispId(13) ]
        object ExtenderNames { [ DispId(13) ][ return: MarshalAs(UnmanagedType.Struct) ] get; }

        [ DispId(14) ]
        string ExtenderCATID { [ DispId(14) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(15) ]
        object OutputGroups { [ DispId(15) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }
    }

	[ ComImport ]
    [ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
    [ Guid("9043FDA1-345B-4364-900F-BC8598EB8E4F") ]
    internal interface IVSConfigurationManager
    {
        [ DispId(1) ]
        object DTE { [ DispId(1) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(2) ]
        object Parent { [ DispId(2) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        /// <summary>
        /// DispId -4 is DISPID_NEWENUM, which lets foreach over this interface reach the server's
        /// enumerator; the custom marshaler turns the returned IEnumVARIANT into an IEnumerator.
        /// </summary>
        [ DispId(-4) ]
        [ return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler)) ]
        System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 is DISPID_VALUE, the collection's default member. The index travels as a
        /// VARIANT, so a number or a configuration name can be passed. Platform is a BSTR marked
        /// Optional so callers may leave it out.
        /// </summary>
        [ DispId(0) ]
        [ return: MarshalAs(UnmanagedType.Interface) ]
        IVSConfiguration Item([ In ][ MarshalAs(UnmanagedType.Struct) ] object index, [ Optional ][ MarshalAs(UnmanagedType.BStr) ] string Platform);

        [ DispId(3) ]
        int Count { [ DispId(3) ] get; }

        [ DispId(4) ]
        [ return: MarshalAs(UnmanagedType.Interface) ]
        object ConfigurationRow([ MarshalAs(UnmanagedType.BStr) ] string Name);

        /// <summary>
        /// Both names go over as BSTRs and Propagate as a bool; the new row comes back untyped
        /// because no row interface is declared here.
        /// </summary>
        [ DispId(5) ]
        [ return: MarshalAs(UnmanagedType.Interface) ]
        object AddConfigurationRow([ MarshalAs(UnmanagedType.BStr) ] string NewName, [ MarshalAs(UnmanagedType.BStr) ] string ExistingName, [ In ] bool Propagate);

        [ DispId(6) ]
        void DeleteConfigurationRow([ MarshalAs(UnmanagedType.BStr) ] string Name);

        [ DispId(7) ]
        object ConfigurationRowNames { [ DispId(7) ][ return: MarshalAs(UnmanagedType.Struct) ] get; }

        [ DispId(8) ]
        [ return: MarshalAs(UnmanagedType.Interface) ]
        object Platform([ MarshalAs(UnmanagedType.BStr) ] string Name);

        [ DispId(9) ]
        [ return: MarshalAs(UnmanagedType.Interface) ]
        object AddPlatform([ MarshalAs(UnmanagedType.BStr) ] string NewName, [ MarshalAs(UnmanagedType.BStr) ] string ExistingName, [ In ] bool Propagate);

        [ DispId(10) ]
        void DeletePlatform([ MarshalAs(UnmanagedType.BStr) ] string Name);

        [ DispId(11) ]
        object PlatformNames { [ DispId(11) ][ return: MarshalAs(UnmanagedType.Struct) ] get; }

        [ DispId(12) ]
        object SupportedPlatforms { [ DispId(12) ][ return: MarshalAs(UnmanagedType.Struct) ] get; }

        /// <summary>
        /// Typed as IVSConfiguration, so the active configuration's name, platform and properties
        /// can be read without a further cast.
        /// </summary>
        [ DispId(13) ]
        IVSConfiguration ActiveConfiguration { [ DispId(13) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }
    }

	/// <summary>
	/// Apart from Name at 0, the project's DispIds form a sparse range from 109 and from 200. A
	/// member must keep its host number exactly, since a gap is never filled by the next member.
	/// </summary>
	[ ComImport ]
    [ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
    [ Guid("866311E6-C887-4143-9833-645F5B93F6F1") ]
    internal interface IVSProject
    {
        /// <summary>
        /// Name is the default member, DispId 0, and is read-write; the setter passes the new name
        /// in as a BSTR.
        /// </summary>
        [ DispId(0) ]
        string Name { [ DispId(0) ][ return: MarshalAs(UnmanagedType.BStr) ] get; [ DispId(0) ][ param: In ][ param: MarshalAs(UnmanagedType.BStr) ] set; }

        [ DispId(109) ]
        string FileName { [ DispId(109) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        /// <summary>
        /// IsDirty and Saved are read-write flags under separate DispIds, so setting one does not
        /// go through the other's dispatch member.
        /// </summary>
        [ DispId(110) ]
        bool IsDirty { [ DispId(110) ] get; [ DispId(110) ][ param: In ] set; }

        [ DispId(123) ]
        object Collection { [ DispId(123) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(127) ]
        void SaveAs([ In ][ MarshalAs(UnmanagedType.BStr) ] string NewFileName);

        [ DispId(200) ]
        object DTE { [ DispId(200) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(201) ]
        string Kind { [ DispId(201) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(202) ]
        object ProjectItems { [ DispId(202) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(203) ]
        IVSProperties Properties { [ DispId(203) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(204) ]
        string UniqueName { [ DispId(204) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(205) ]
        object Object { [ DispId(205) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        [ DispId(206) ]
        object this[ string ExtenderName ] { [ DispId(206) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        [ DispId(207) ]
        object ExtenderNames { [ DispId(207) ][ return: MarshalAs(UnmanagedType.Struct) ] get; }

        [ DispId(208) ]
        string ExtenderCATID { [ DispId(208) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(209) ]
        string FullName { [ DispId(209) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(210) ]
        bool Saved { [ DispId(210) ] get; [ DispId(210) ][ param: In ] set; }

        /// <summary>
        /// Entry point from a project to its configurations: the returned manager gives Item,
        /// enumeration and ActiveConfiguration.
        /// </summary>
        [ DispId(213) ]
        IVSConfigurationManager ConfigurationManager { [ DispId(213) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(214) ]
        object Globals { [ DispId(214) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        /// <summary>
        /// The file name is an optional BSTR, so Save can be called with no argument.
        /// </summary>
        [ DispId(215) ]
        void Save([ Optional ][ MarshalAs(UnmanagedType.BStr) ] string FileName);

        [ DispId(216) ]
        object ParentProjectItem { [ DispId(216) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(217) ]
        object CodeModel { [ DispId(217) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(218) ]
        void Delete();
    }

    [ ComImport ]
    [ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
    [ Guid("4CC8CCF5-A926-4646-B17F-B4940CAED472") ]
    internal interface IVSProperties
    {
        /// <summary>
        /// Default member, DispId 0; a VARIANT index lets a caller pass either a position or a
        /// property name.
        /// </summary>
        [ DispId(0) ]
        [ return: MarshalAs(UnmanagedType.Interface) ]
        IVSProperty Item([ In ][ MarshalAs(UnmanagedType.Struct) ] object index);

        [ DispId(1) ]
        object Application { [ DispId(1) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        [ DispId(2) ]
        object Parent { [ DispId(2) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        [ DispId(40) ]
        int Count { [ DispId(40) ] get; }

        /// <summary>
        /// Same enumeration hook as the configuration manager's; the enumerator yields items as
        /// object, so each must be cast to IVSProperty before use.
        /// </summary>
        [ DispId(-4) ]
        [ return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler)) ]
        IEnumerator GetEnumerator();

        [ DispId(100) ]
        object DTE { [ DispId(100) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }
    }

    [ ComImport ]
    [ InterfaceType(ComInterfaceType.InterfaceIsIDispatch) ]
    [ Guid("7B988E06-2581-485E-9322-04881E0600D0") ]
    internal interface IVSProperty
    {
        /// <summary>
        /// Value is read and written as a VARIANT in both directions, so any automation-compatible
        /// value can be stored.
        /// </summary>
        [ DispId(0) ]
        object Value { [ DispId(0) ][ return: MarshalAs(UnmanagedType.Struct) ] get; [ DispId(0) ][ param: In ][ param: MarshalAs(UnmanagedType.Struct) ] set; }

        /// <summary>
        /// Shares DispId 0 with Value, giving a method-call form for assigning the same dispatch
        /// member as the Value setter.
        /// </summary>
        [ DispId(0) ]
        void let_Value([ In ][ MarshalAs(UnmanagedType.Struct) ] object lppvReturn);

        /// <summary>
        /// An indexer with four VARIANT indices under DispId 3; C# callers must supply all four
        /// arguments on every access.
        /// </summary>
        [ DispId(3) ]
        object this[ object Index1, object Index2, object Index3, object Index4 ] { [ DispId(3) ][ return: MarshalAs(UnmanagedType.Struct) ] get; [ DispId(3) ][ param: In ][ param: MarshalAs(UnmanagedType.Struct) ] set; }

        [ DispId(4) ]
        short NumIndices { [ DispId(4) ] get; }

        [ DispId(1) ]
        object Application { [ DispId(1) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; }

        [ DispId(2) ]
        IVSProperties Parent { [ DispId(2) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        [ DispId(40) ]
        string Name { [ DispId(40) ][ return: MarshalAs(UnmanagedType.BStr) ] get; }

        [ DispId(42) ]
        IVSProperties Collection { [ DispId(42) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }

        /// <summary>
        /// The getter returns an IDispatch object, but the setter passes its argument as IUnknown,
        /// so any COM object can be assigned.
        /// </summary>
        [ DispId(45) ]
        object Object { [ DispId(45) ][ return: MarshalAs(UnmanagedType.IDispatch) ] get; [ DispId(45) ][ param: In ][ param: MarshalAs(UnmanagedType.IUnknown) ] set; }

        [ DispId(100) ]
        object DTE { [ DispId(100) ][ return: MarshalAs(UnmanagedType.Interface) ] get; }
    }

	#endregion
}
