/*
 * Declares the shared change-event delegate, the interface for editors embedded in list-view
 * cells, and enums for list-view change kinds, column and grid state, regions, sorting, hover,
 * registration mode and Office host application. It contains type declarations only, with no
 * behavior.
 */
using System.Windows.Forms;


namespace ObroVik.SmartTag
{
  #region handlers


  internal delegate void OBDELIXChangedEventHandler(object source, OBDELIXListviewChangedEventArgs e);

  #endregion handlers

  internal enum OBDELIXListViewActivatedEmbeddedTypes
  {
    None = 0,
    UserType = 1,
    TextBox = 2,
    ComboBox = 3,
    DateTimePicker = 4
  }

  /// <summary>
  /// Each change kind has a fixed number, so code that stores or compares these values as integers
  /// depends on them not being renumbered.
  /// </summary>
  internal enum OBDELIXListViewChangedTypes
  {
    GeneralInvalidate = 0,
    SubItemChanged = 1,
    SubItemCollectionChanged = 2,
    ItemChanged = 3,
    ItemCollectionChanged = 4,
    ColumnChanged = 5,
    ColumnCollectionChanged = 6,
    FocusedChanged = 7,
    SelectionChanged = 8,
    ColumnStateChanged = 9
  }

  internal enum OBDELIXListViewColumnStates
  {
    csNone = 0,
    csPressed = 1,
    csHot = 2
  }

  internal enum OBDELIXListViewControlStyles
  {
    Normal,
    SuperFlat,
    XP
  }

  /// <summary>
  /// An embedded editor exposes the item, sub-item and list it belongs to. Load receives those same
  /// three objects and reports success as a bool, ReturnText gives the edited text, and Unload ends
  /// the edit.
  /// </summary>
  internal interface OBDELIXListViewEmbeddedControl
  {
    OBDELIXListViewItem Item { get; set; }
    OBDELIXListViewSubItem SubItem { get; set; }
    OBDELIXListView ListControl { get;  set; }
    string ReturnText();
    bool Load(OBDELIXListViewItem item, OBDELIXListViewSubItem subItem, OBDELIXListView listctrl);
    void Unload();
  }

  internal enum OBDELIXListViewGridLineStyles
  {
    gridNone,
    gridDashed,
    gridSolid
  }

  /// <summary>
  /// These are plain values, not bits: gridBoth is 0, not gridVertical | gridHorizontal, which
  /// would be 3 and matches no member.
  /// </summary>
  internal enum OBDELIXListViewGridLines
  {
    gridBoth = 0,
    gridVertical = 1,
    gridHorizontal = 2
  }

  internal enum OBDELIXListViewGridTypes
  {
    gridNormal = 0,
    gridOnExists = 1
  }

  internal enum OBDELIXListViewListRegion
  {
    header = 0,
    client = 1,
    nonclient = 2
  }

  internal enum OBDELIXListViewListStates
  {
    stateNone = 0,
    stateSelecting = 1,
    stateColumnSelect = 2,
    stateColumnResizing = 3
  }

  internal enum OBDELIXListViewSortDirections
  {
    SortAscending = 0,
    SortDescending = 1
  }

  internal enum OBDELIXListViewSortTypes
  {
    None = 0,
    InsertionSort = 1,
    MergeSort = 2,
    QuickSort = 3
  }

  internal enum HoverTypes
  {
    HoverStart,
    HoverEnd
  }

  internal enum OBDELIXMode
  {
    Unknown,
    Register,
    Unregister
  }

  /// <summary>
  /// Each application has its own bit, so hosts can be combined: ohaExcel | ohaWord is 0x3.
  /// ohaUnknown (0) means that no bit is set.
  /// </summary>
  internal enum OBDELIXOfficeHostApp
  {
    ohaUnknown = 0,
    ohaExcel = 0x00000001,
    ohaWord = 0x00000002,
    ohaOutlook = 0x00000004,
    ohaPowerPoint = 0x00000008,
    ohaAccess = 0x00000010,
    ohaProject = 0x00000020,
    ohaFrontPage = 0x00000040,
    ohaMapPoint = 0x00000080,
    ohaVisio = 0x00000100,
    ohaPublisher = 0x00000200
  }
}
