/*
 * Exposes a COM-visible smart tag action class with a fixed GUID and no generated class interface,
 * binding the base implementation to SmartTagModule through its constructor.
 */
using ObroVik.SmartTag;

namespace PRINONIAOffice
{
  /// <summary>
  /// ADD-IN Express smart tag action.
  /// </summary>
  [System.Runtime.InteropServices.GuidAttribute("FC52AE16-9F4D-4F99-8B3E-522A79AD8C4E")]
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
  public class SmartTagActionImpl : ObroVik.SmartTag.OBDELIXSmartTagActionImpl
  {
    public SmartTagActionImpl()
      : base(typeof(PRINONIAOffice.SmartTagModule))
		{
		}
  }
}
