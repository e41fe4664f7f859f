/*
 * Holds the design-time settings of one smart tag: a localized caption list, a download URL, a tag
 * string, a recognizer kind, a collection of recognized words and a collection of actions.
 * Internal Do methods raise its three events. Each Do method is a no-op when no handler is
 * subscribed. The collection editor beside it restyles the base CollectionEditor dialog so that it
 * shows a single Close button and an "Actions" label.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

namespace ObroVik.SmartTag
{
    #region OBDELIXSmartTagActionCollectionEditor
    internal class OBDELIXSmartTagActionCollectionEditor : CollectionEditor
    {
        private CollectionEditor.CollectionForm collectionForm = null;
        /// <summary>
        /// Kept so that the nested edit in EditValue can build another editor for the same
        /// collection type.
        /// </summary>
        private Type collectionType;
        public OBDELIXSmartTagActionCollectionEditor(Type type) : base(type)
        {
            collectionType = type;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (collectionForm != null && collectionForm.Visible)
            {
                // A fresh editor instance opens its own dialog for the nested edit, so the form
                // that is already showing is left untouched.
                OBDELIXSmartTagActionCollectionEditor ed = new OBDELIXSmartTagActionCollectionEditor(collectionType);
                return ed.EditValue(context, provider, value);
            }
            else
            {
                return base.EditValue(context, provider, value);
            }
        }

        protected override CollectionEditor.CollectionForm CreateCollectionForm()
        {
            // The base form is built first and then adjusted in place, so the standard editing
            // behaviour stays as it is.
            CollectionEditor.CollectionForm frmCollectionEditor = base.CreateCollectionForm();

            frmCollectionEditor.Text = "OBDELIXSmartTagAction Collection Editor";

            // Assumes that the form's first control is the layout container whose children carry
            // the base editor's internal names; a child with any other name is left alone.
            Control _ctrlAll = frmCollectionEditor.Controls[0];
            foreach (Control _ctrl in _ctrlAll.Controls)
            {
                switch (_ctrl.Name)
                {
                    case "okCancelTableLayoutPanel":
                        {
                            // The OK and Cancel buttons are taken out of the table and added back
                            // with their columns swapped.
                            TableLayoutControlCollection _coll = (_ctrl.Controls as TableLayoutControlCollection);
                            int _w = _ctrl.Width;
                            Control _ctrlOk = _ctrl.Controls[0];
                            Control _ctrlCancel = _ctrl.Controls[1];
                            // The OK button keeps its accept behaviour and is only relabelled, so
                            // closing the dialog still commits edits.
                            _ctrlOk.Text = "Close";
                            _ctrlCancel.Visible = false;
                            _coll.Remove(_ctrlOk);
                            _coll.Remove(_ctrlCancel);
                            // Putting Close into column 1 and the hidden Cancel into column 0
                            // makes Close sit where Cancel was.
                            _coll.Add(_ctrlOk, 1, 0);
                            _coll.Add(_ctrlCancel, 0, 0);
                            // The width read before the remove and add calls is restored
                            // afterwards, so the re-layout cannot leave the panel at a different
                            // size.
                            _ctrl.Width = _w;
                        }
                        break;
                    case "membersLabel":
                        _ctrl.Text = "Actions";
                        break;
                }
            }

            // A sizable tool window lets the user resize the dialog.
            frmCollectionEditor.FormBorderStyle = FormBorderStyle.SizableToolWindow;

            return frmCollectionEditor;
        }
    }
    #endregion
    [ComVisible(false),
    Designer(typeof(OBDELIXSmartTagDesigner)),
    DesignerSerializer(typeof(OBDELIXLocalizedStringsCodeDomSerializer), typeof(CodeDomSerializer)),
    ToolboxItem(false),
    DesignTimeVisible(true),
    ToolboxBitmap(typeof(OBDELIXSmartTag), "SmartTag.bmp")]
    public sealed class OBDELIXSmartTag : System.ComponentModel.Component
    {
        private System.ComponentModel.Container components;
        private OBDELIXLocalizedList caption;
        private System.String downloadURL = "";
        private OBDELIXSmartTagActionCollection actions;
        private System.String obdelixTag = "";
        private OBDELIXSmartTagKindType kind;
        private OBDELIXRecognizedWordCollection recognizedWords;
        [Description("Occurs when the smart tag has been recognized. Use this event to change the list of actions according to the current context.")]
        public event System.EventHandler ActionNeeded;
        [Description("Occurs when the user clicks the Property button on the AutoCorrect dialog box.")]
        public event ObroVik.SmartTag.OBDELIXSmartTagPropertyPage_EventHandler PropertyPage;
        [Description("Occurs when the host application calls the smart tag recognizer and if the type of the smart tag recognizer is ktCustom.")]
        public event ObroVik.SmartTag.OBDELIXSmartTagRecognize_EventHandler Recognize;
        /// <summary>
        /// Adding itself to the container lets the container dispose this component together with
        /// the others it holds.
        /// </summary>
        public OBDELIXSmartTag(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }
        public OBDELIXSmartTag()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Disposes the action collection and empties the word and caption lists only on an
        /// explicit dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.actions.Dispose();
                this.recognizedWords.Clear();
                this.caption.Clear();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Both collections receive this component as their owner. Actions and RecognizedWords have
        /// no setters, so these instances stay for the component's lifetime.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.actions = new ObroVik.SmartTag.OBDELIXSmartTagActionCollection(this);
            this.recognizedWords = new ObroVik.SmartTag.OBDELIXRecognizedWordCollection(this);
            this.caption = new ObroVik.SmartTag.OBDELIXLocalizedList();
        }

        [DefaultValue(""),
        Browsable(true),
        Description("Returns or sets a string representing the Uniform Resource Locator (URL) for the smart tag.")]
        public System.String DownloadURL
        {
            get
            {
                return this.downloadURL;
            }
            set
            {
                this.downloadURL = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Description("The caption of the smart tag."),
        TypeConverter(typeof(OBDELIXLocalizedStringsConverter)), Browsable(true)]
        public OBDELIXLocalizedList Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                // A null assignment is replaced with an empty list, which keeps the
                // caption.Clear() call in Dispose valid.
                this.caption = value;
                if (this.caption == null)
                {
                    this.caption = new OBDELIXLocalizedList();
                }
            }
        }
        [DefaultValue(""), Browsable(true),
        Description("A string value that uniquely identifies the smart tag.")]
        public System.String OBDELIXTag
        {
            get
            {
                return this.obdelixTag;
            }
            set
            {
                // All spaces are stripped, so "my tag" is stored as "mytag"; a null value throws a
                // NullReferenceException at Replace.
                this.obdelixTag = value.Replace(" ", "");
            }
        }
        /// <summary>
        /// Content serialization writes the items of the collection into designer code instead of
        /// assigning a new collection.
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Description("The smart tag's action list.")]
        public ObroVik.SmartTag.OBDELIXSmartTagActionCollection Actions
        {
            get
            {
                return this.actions;
            }
        }
        [DefaultValue(ObroVik.SmartTag.OBDELIXSmartTagKindType.ktList), Browsable(true),
        Description("The type of the smart tag recognizer.")]
        public ObroVik.SmartTag.OBDELIXSmartTagKindType Kind
        {
            get
            {
                return this.kind;
            }
            set
            {
                this.kind = value;
            }
        }

        [Browsable(true),
        Description("The list of words and phrases recognized by the smart tag recognizer."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObroVik.SmartTag.OBDELIXRecognizedWordCollection RecognizedWords
        {
            get
            {
                return this.recognizedWords;
            }
        }
        /// <summary>
        /// True as soon as at least one handler is subscribed to PropertyPage.
        /// </summary>
        internal bool IsPropertyPage
        {
            get
            {
                return (this.PropertyPage != null);
            }
        }
        /// <summary>
        /// Passes the caller's sender and arguments through unchanged to every ActionNeeded
        /// handler.
        /// </summary>
        internal void DoActionNeeded(System.Object sender, System.EventArgs e)
        {
            if (this.ActionNeeded != null)
            {
                this.ActionNeeded(sender, e);
            }
        }
        /// <summary>
        /// The locale ID is forwarded as given to the PropertyPage handlers.
        /// </summary>
        internal void DoPropertyPage(System.Object sender, int localeID)
        {
            if (this.PropertyPage != null)
            {
                this.PropertyPage(sender, localeID);
            }
        }
        /// <summary>
        /// Raises Recognize with the caller's event arguments; nothing happens when no handler is
        /// subscribed.
        /// </summary>
        internal void DoRecognize(System.Object sender, ObroVik.SmartTag.OBDELIXSmartTagRecognizeEventArgs e)
        {
            if (this.Recognize != null)
            {
                this.Recognize(sender, e);
            }
        }
    }
}
