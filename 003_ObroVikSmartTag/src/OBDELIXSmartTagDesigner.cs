using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design; 
using System.Windows.Forms;

namespace ObroVik.SmartTag
{
	internal class OBDELIXSmartTagDesigner :ComponentDesigner
	{
		private OBDELIXSmartTag smartTag;

		/// <summary>
		/// A collection of components associated with this designer component.
		/// </summary>
		public override ICollection AssociatedComponents {
			get {
				// The designer treats the tag's actions together with the tag, for example when
				// copying it.
				ArrayList list = new ArrayList(smartTag.Actions.Count); 
				foreach(OBDELIXSmartTagAction component in smartTag.Actions){ 
					list.Add(component);
				}
				return list;
			}
		}

		public override void Initialize( IComponent component) {
			base.Initialize (component);
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			smartTag = component as OBDELIXSmartTag;
				
			// Placement is refused unless the design surface's root is an OBDELIXSmartTagModule.
			// Throwing here stops the component from being added.
			if (!(host.RootComponent is OBDELIXSmartTagModule)) {
				throw new Exception("It isn't possible to place the OBDELIXSmartTag component here!");
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}
	}
}
