/*
 * Registers a COM smart tag module that finds phone-number-like text in Office documents and
 * offers two dial actions on each match. The designer setup builds one tag holding both actions
 * and hooks the recognize handler. That handler commits every regex match in the incoming text,
 * and each action passes the matched text to Helper.Dial. Registration hands the module type and
 * its recognizer and action types to the base class.
 */
using System;
using System.ComponentModel;
using ObroVik.SmartTag;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SyneVio;

namespace PRINONIAOffice {
	[
	Guid("C86ED0E2-9FCF-4694-98C1-0E00E89FBBC7"),
	ProgId("PRINONIAOffice.SmartTagModule")
	]
	public class SmartTagModule : OBDELIXSmartTagModule	{
		/// <summary>
		/// Separators are any non-digit except '&lt;', so "555.123.4567" and "(555) 123-4567" both
		/// match, and bare runs such as "15551234567" match through 1?\d{10}.
		/// </summary>
		public const string DefaultRegex = @"(((1\s*)?\d{3}[^\d<]\d{3}[^\d<]\d{4})|(\(\d{3}\)\s*\d{3}[^\d<]\d{4})|(\+?\d\s*\(\d{3}\)\s*\d{3}[^\d<]\d{4})|(\+?\d[^\d<]\d{3}[^\d<]\d{3}[^\d<]\d{4})|(\d\s*\(\d{3}\)[^\d(<]*\(\d{3}[^\d<]\d{4}\))|(\d-\d{3}(-\w+)+)|(1?\d{10})|(0\d{4}\s*?\d{6})|(\+\d{2,3}\s*[\-\.]?\d{1,3}\s*[\-\.]?\d{3,4}\s*[\-\.]?\d{3,4}))";
		#region Designer code
		private ObroVik.SmartTag.OBDELIXSmartTag stDial;
		private ObroVik.SmartTag.OBDELIXSmartTagAction staDialNormally;
		private ObroVik.SmartTag.OBDELIXSmartTagAction staDialDifferently;
		private System.ComponentModel.IContainer components;
		
		public SmartTagModule()  {
			InitializeComponent();
		}
		
		//Required by the Add-in Express SmartTagModule designer
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.stDial = new ObroVik.SmartTag.OBDELIXSmartTag(this.components);
			this.staDialNormally = new ObroVik.SmartTag.OBDELIXSmartTagAction(this.components);
			this.staDialDifferently = new ObroVik.SmartTag.OBDELIXSmartTagAction(this.components);
			// 
			// stDial
			// 
			this.stDial.Actions.Add(this.staDialNormally);
			this.stDial.Actions.Add(this.staDialDifferently);
			this.stDial.OBDELIXTag = "dial";
			this.stDial.DownloadURL = "http://www.prinonia.cyvato.com";
			this.stDial.Kind = ObroVik.SmartTag.OBDELIXSmartTagKindType.ktCustom;
			this.stDial.Recognize += new ObroVik.SmartTag.OBDELIXSmartTagRecognize_EventHandler(this.stDial_Recognize);
			this.stDial.Caption = new ObroVik.SmartTag.OBDELIXLocalizedList();
			this.stDial.Caption.Add(0, "PRINONIA");

			// 
			// staDialNormally
			// 
			this.staDialNormally.OBDELIXTag = "dialnormal";
			this.staDialNormally.Click += new ObroVik.SmartTag.OBDELIXSmartTagAction_EventHandler(this.staDialNormally_Click);
			this.staDialNormally.Caption = new ObroVik.SmartTag.OBDELIXLocalizedList();
			this.staDialNormally.Caption.Add(0, "Dial using PRINONIA");
			// 
			// staDialDifferently
			// 
			this.staDialDifferently.OBDELIXTag = "dialdifferently";
			this.staDialDifferently.Click += new ObroVik.SmartTag.OBDELIXSmartTagAction_EventHandler(this.staDialDifferently_Click);
			this.staDialDifferently.Caption = new ObroVik.SmartTag.OBDELIXLocalizedList();
			this.staDialDifferently.Caption.Add(0, "Edit before dialing");
            // 
            // OBDELIXSmartTagModule stuff
            // 
            base.NamespaceURI = "schemas-prinonia-cyvato-com/prinonia";
			base.LibraryName = new ObroVik.SmartTag.OBDELIXLocalizedList();
			base.LibraryName.Add(0, "PRINONIASmartTags");
			base.Description = new ObroVik.SmartTag.OBDELIXLocalizedList();
			base.Description.Add(0, "Lets you PRINONIA a number in Office documents.");

		}
		
		#region Event handler delegates
		private void staDialNormally_Click(object sender, ObroVik.SmartTag.OBDELIXSmartTagActionEventArgs e) {
			Helper.Dial(e.Text, "", false);
		}
		
		private void staDialDifferently_Click(object sender, ObroVik.SmartTag.OBDELIXSmartTagActionEventArgs e) {
			// Identical to the normal action except the final argument is true.
			Helper.Dial(e.Text, "", true);
		}
		#endregion
		/// <summary>
		/// Creates the container on demand so a non-null container is always returned.
		/// </summary>
		public override IContainer GetContainer()  {
			if (components == null) {
				components = new System.ComponentModel.Container();
			}
			return components;
		}
		#endregion

		#region SmartTag Register/Unregister
		
		#region Register function
		[
		ComRegisterFunction()
		]
		public static void SmartTagRegister(Type t) {
			OBDELIXSmartTagModule.OBDELIXSmartTagRegister(t, typeof(SmartTagRecognizerImpl), typeof(SmartTagActionImpl));
		}
		#endregion
		
		#region Unregister function
		[
		ComUnregisterFunction()
		]
		public static void SmartTagUnregister(Type t) {
			OBDELIXSmartTagModule.OBDELIXSmartTagUnregister(t, typeof(SmartTagRecognizerImpl), typeof(SmartTagActionImpl));
		}
		#endregion
		
		private void stDial_Recognize(object sender, ObroVik.SmartTag.OBDELIXSmartTagRecognizeEventArgs e)
		{
			// ExplicitCapture skips the unnamed groups, since only each whole match's position and
			// length are used.
			Regex r = new Regex(DefaultRegex, RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline);
			MatchCollection m = r.Matches(e.Text);

			for (int i = 0; i < m.Count; i++)
			{
				// The start is passed as Index + 1, so a match at index 0 with length 12 is
				// committed as (1, 12).
				e.CommitProc(m[i].Index + 1, m[i].Length);
			}
		}
		#endregion 
	
	}

}
