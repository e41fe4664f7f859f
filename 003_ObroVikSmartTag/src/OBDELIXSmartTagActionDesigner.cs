using System;
using System.ComponentModel;
using System.ComponentModel.Design; 
using System.Windows.Forms;

namespace ObroVik.SmartTag
{
	internal class OBDELIXSmartTagActionDesigner :ComponentDesigner {
		private OBDELIXSmartTagAction smartTagAction;

		public override void Initialize( IComponent component ) {
			base.Initialize (component);
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			// Placement is refused unless the root component is an OBDELIXSmartTagModule.
			if (!(host.RootComponent is OBDELIXSmartTagModule)) {
				throw new Exception("It isn't possible to place the OBDELIXSmartTagAction component here!");
			}

			this.smartTagAction = component as OBDELIXSmartTagAction;

			// A default OBDELIXTag is built from the site name. A three-character prefix is dropped,
			// and names shorter than three characters throw. For example, "abcSmartTagAction1"
			// becomes "SmartTagAction1", match at i = 0, then " Smart Tag Action1".
			string tagName = smartTagAction.Site.Name.Remove(0,3);
			int i = Globals.IndexOfOBDELIXString(tagName, "SmartTag");
			if(i != -1)
			{
				tagName = tagName.Insert(i," ");
				tagName = tagName.Replace("SmartTag","Smart Tag");
				// i + 10 is the position right after " Smart Tag", the inserted space plus nine
				// characters.
				if(tagName.Length > i + 10)
				{
					tagName = tagName.Insert(i + 10," ");
				}
				
			}
			smartTagAction.OBDELIXTag = "My " + tagName;
		}

		protected override void Dispose(bool disposing){
			base.Dispose(disposing);
		}
	}
}
