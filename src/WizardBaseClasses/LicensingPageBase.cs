/*
 * Supplies the shared base for the licensing wizard's pages and the common success page built on
 * it. LicensingPageBase adds a bold top header, an icon fixed at construction and a Ctrl+A handler
 * for text boxes. Its open and save handlers find a DataPacket in the sender's Tag and move text
 * through that packet's delegates. LicensingPageSuccess places a products sentence, a product list
 * and a comment under the header. Whenever it becomes visible it calls the PopulateListView hook
 * that subclasses override, then asks the wizard to enable Close as the default button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZalriLio.Licensing.Client;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    internal class LicensingPageBase : UserControl
    {
        #region Data members

        private readonly System.Drawing.Image m_imgIcon;
        private Label m_lblHeader;

        private readonly LicensingWizardForm.WizardFormParametersPacket m_wizfrmparampkt;

        #endregion

        #region Other class stuff

        internal LicensingPageBase() : this( null )
        {
        }

        internal LicensingPageBase( LicensingWizardForm.WizardFormParametersPacket wizfrmparampkt ) : this( wizfrmparampkt, null )
        {
        }

        /// <summary>
        /// InitializeComponent runs first so the header label exists before a subclass constructor
        /// writes LblHeader; the page then starts hidden until the wizard shows it.
        /// </summary>
        internal LicensingPageBase( LicensingWizardForm.WizardFormParametersPacket wizfrmparampkt, Image imgIcon )
        {
            //
            // Windows Form Designer support
            //
            InitializeComponent();
            m_imgIcon = imgIcon;
            Visible = false;
            VisibleChanged += new EventHandler( LicensingPageBase_VisibleChanged );

            m_wizfrmparampkt = wizfrmparampkt;
        }

        #endregion

        #region Methods

        private static void LicensingPageBase_VisibleChanged( object sender, EventArgs e )
        {
        }

        #endregion

        #region Properties

        internal Image Icon
        {
            get
            {
                return m_imgIcon;
            }
        }

        internal Label LblHeader
        {
            get
            {
                return m_lblHeader;
            }
        }

        #endregion

        #region Overriden member functions

        /// <summary>
        /// An empty string is returned unless a subclass overrides this.
        /// </summary>
        internal virtual string StrGetHelpURL()
        {
            return "";
        }

        /// <summary>
        /// Only pages that override this may be asked for a height; the base version always throws
        /// NotSupportedException.
        /// </summary>
        internal virtual int GetHeight()
        {
            throw new NotSupportedException( "GetHeight should always be overriden if used." );
        }

        #endregion

        #region Key handling

        /// <summary>
        /// Ctrl+A selects the whole text box whether or not Shift is held, since the key code of A
        /// is the same either way.
        /// </summary>
        internal static void HandleKeys( TextBox txtBox, KeyEventArgs e )
        {
            // Keys pressed without Control, and Control with any key other than A, pass through
            // untouched.
            if( e.Control )
            {
                // ccZZT: cc is a shortcut letter, ZZT means to swallow the case of the key
                // pressed - ie, whether shift is down or not (fold these a-z:A-Z)
                if( e.KeyCode == Keys.A )
                {
                    txtBox.SelectAll();

                    // We don't want the edit box to trap the CTRLs
                    e.SuppressKeyPress = true;
                }
            }
        }

        #endregion

        #region LoadFromFile

        /// <summary>
        /// Goes in a button's Tag for LoadFromFile and SaveToFile. The getter supplies the text to
        /// save and the setter receives loaded text. A null file name makes both dialogs start at
        /// "file.txt".
        /// </summary>
        internal class DataPacket
        {
            internal StrGetText m_delStrGetText = null;
            
            internal SetText m_delSetText = null;

            internal string m_strFileName = null;
        }

        protected static void LoadFromFile( Object sender, EventArgs args )
        {
            // The sender must be a Control or this cast throws; a Tag that is not a DataPacket
            // makes the handler do nothing.
            Control ctrl = (Control)sender;
            
            if( ctrl.Tag is DataPacket )
            {
                DataPacket dp = (DataPacket)ctrl.Tag;
                
                OpenFileDialog dlg = new OpenFileDialog();

                dlg.FileName = dp.m_strFileName ?? "file.txt";
                dlg.CheckPathExists = true;
                dlg.Filter = "Text Files (*.txt)|*.txt";
                dlg.Title = ClientResources.ACTIVATIONREQUEST_SAVE_FILE_DIALOG_TITLE;

                // Show open file dialog box
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    // Open document
                    try
                    {
                        // Create an instance of StreamReader to read from the file
                        using( StreamReader sr = File.OpenText( dlg.FileName ) )
                        {
                            // The whole file goes to the setter as one string; with no setter the
                            // file is still opened but its text is not used.
                            if( dp.m_delSetText != null )
                            {
                                dp.m_delSetText( sr.ReadToEnd() );
                            }

                            // Close the stream
                            sr.Close();
                        }
                    }
                    catch // Error loading
                    {
                        // Any exception from opening or reading the file ends here and shows a
                        // warning naming the chosen path, without rethrowing.
                        MessageBox.Show( String.Format( ClientResources.CANT_READ_FILE, dlg.FileName ), ClientResources.CANT_READ_FILE_TITLE,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly );
                    }
                }

                // The dialog is disposed whether the user confirmed or cancelled.
                dlg.Dispose();
            }
        }

        #endregion

        #region SaveToFile

        internal delegate string StrGetText();

        internal delegate void SetText( string strText );
        
        /// <summary>
        /// Mirrors LoadFromFile in the other direction: the DataPacket's getter supplies the text
        /// and the chosen path receives it, with the user asked before an existing file is
        /// overwritten.
        /// </summary>
        protected void SaveToFile( Object sender, EventArgs args )
        {
            Control ctrl = (Control)sender;

            if( ctrl.Tag is DataPacket )
            {
                DataPacket dp = (DataPacket)ctrl.Tag;

                SaveFileDialog dlg = new SaveFileDialog();

                dlg.FileName = dp.m_strFileName ?? "file.txt";
                dlg.CheckPathExists = true;
                dlg.OverwritePrompt = true;
                dlg.Filter = "Text Files (*.txt)|*.txt";
                dlg.Title = ClientResources.ACTIVATIONREQUEST_SAVE_FILE_DIALOG_TITLE;

                // Show save file dialog box
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    // Save Document
                    string strFilename = dlg.FileName;
                    // The file name is copied out before the dialog is disposed so it stays
                    // available for writing and for the error message.
                    dlg.Dispose();
                    
                    try
                    {
                        // Create an instance of StreamWriter to write text to a file
                        using( StreamWriter sw = new StreamWriter( strFilename ) )
                        {
                            // Write to the file using StreamWriter class
                            string str = dp.m_delStrGetText != null ? dp.m_delStrGetText() : "" ;

                            // The StreamWriter has already created or truncated the file, so with
                            // a null getter or empty text the chosen file ends up empty.
                            if( str != "" )
                            {
                                sw.Write( str );
                            }
                            // Close the stream
                            sw.Close();
                        }
                    }
                    catch // Error saving
                    {
                        // Any exception from creating the writer, calling the getter or writing is
                        // caught here and reported as a warning with the path.
                        MessageBox.Show( String.Format( ClientResources.CANT_SAVE_FILE, strFilename ), ClientResources.CANT_SAVE_FILE_TITLE,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly );
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Signature of the callback the success page invokes to enable or disable a wizard button
        /// and optionally make it the default.
        /// </summary>
        internal delegate void HandleButtonActivationHandler( ButtonMask.eTypesOfButton etb, bool fEnable, bool fDefaultIfEnabled );

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_lblHeader = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_lblHeader
            // 
            this.m_lblHeader.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.m_lblHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_lblHeader.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_lblHeader.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_lblHeader.Location = new System.Drawing.Point(0, 0);
            this.m_lblHeader.Name = "m_lblHeader";
            this.m_lblHeader.Padding = new System.Windows.Forms.Padding(0, 5, 0, 15);
            this.m_lblHeader.Size = new System.Drawing.Size(606, 60);
            this.m_lblHeader.TabIndex = 24;
            this.m_lblHeader.Text = "DESIGN: Header";
            this.m_lblHeader.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // LicensingPageBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lblHeader);
            this.Name = "LicensingPageBase";
            this.Size = new System.Drawing.Size(606, 472);
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Summary for LicensingPageSuccess.  This class encapsulates the common functionality of all pages displaying success, with sub-classes for customisation which is needed depending on the action being displayed e.g. activation, deactivation and re-activation.
    /// </summary>
    internal class LicensingPageSuccess : LicensingPageBase
    {
        #region Data members

        /// <summary>
        /// Subclasses read licence data and text inserts through this copy of the packet. It must
        /// be non-null before the page is shown, since OnVisibleChanged calls through it.
        /// </summary>
        protected readonly LicensingWizardForm.WizardFormParametersPacket m_wizfrmparampacket = null;

        /// <summary>
        /// The table has four rows. Row 0 is auto-sized and empty, row 1 is a fixed 45 pixels for
        /// the products sentence, row 2 holds the list and takes the rest, and row 3 is a fixed 50
        /// pixels for the comment. The table sits at child index 0, so its Fill docking takes only
        /// the space under the Top-docked header.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel m_tlp;
        private RichTextLabel m_rtlActionProducts;
        private ListViewProducts m_lvActionProducts;
        private RichTextLabel m_rtlActionComment;

        #endregion

        #region Other stuff
        /// <summary>
        /// Reaches the base with a null packet and icon and skips this class's InitializeComponent,
        /// so the three accessors below return null on such an instance.
        /// </summary>
        internal LicensingPageSuccess() : base( null )
        {
        }

        /// <summary>
        /// The child controls are built before the handler is attached. The handler acts only when
        /// the page turns visible, so hiding it here populates nothing.
        /// </summary>
        internal LicensingPageSuccess( LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket, Image imgIcon ) : base( wizfrmparampacket, imgIcon )
        {
            InitializeComponent();
            m_wizfrmparampacket = wizfrmparampacket;
            VisibleChanged += new EventHandler( OnVisibleChanged );
            Visible = false;
        }

        #endregion

        #region Overriden and virtual methods

        /// <summary>
        /// Runs on each change of visibility but acts only on showing: the subclass refills its
        /// list first, then Close is enabled and made the default.
        /// </summary>
        protected void OnVisibleChanged( object sender, EventArgs e )
        {
            if( Visible )
            {
                PopulateListView();
                m_wizfrmparampacket.m_HandleButtonActivation( ButtonMask.eTypesOfButton.etbClose, true, true ); // fDefIfEn = true
            }
        }


        protected virtual void PopulateListView()
        {
        }

        #endregion

        #region Accessor methods

        internal RichTextLabel RtlActionProducts
        {
            get
            {
                return m_rtlActionProducts;
            }
        }

        internal RichTextLabel RtlActionComment
        {
            get
            {
                return m_rtlActionComment;
            }
        }

        internal ListViewProducts ListView
        {
            get
            {
                return m_lvActionProducts;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_tlp = new System.Windows.Forms.TableLayoutPanel();
            this.m_rtlActionProducts = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_rtlActionComment = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_lvActionProducts = new ZalriLio.Licensing.Client.WizardBaseClasses.ListViewProducts();
            this.m_tlp.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tlp
            // 
            this.m_tlp.ColumnCount = 1;
            this.m_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tlp.Controls.Add(this.m_rtlActionProducts, 0, 1);
            this.m_tlp.Controls.Add(this.m_lvActionProducts, 0, 2);
            this.m_tlp.Controls.Add(this.m_rtlActionComment, 0, 3);
            this.m_tlp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tlp.Location = new System.Drawing.Point(0, 60);
            this.m_tlp.Name = "m_tlp";
            this.m_tlp.RowCount = 4;
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.m_tlp.Size = new System.Drawing.Size(606, 412);
            this.m_tlp.TabIndex = 3;
            // 
            // m_rtlActionProducts
            // 
            this.m_rtlActionProducts.AutoSize = true;
            this.m_rtlActionProducts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlActionProducts.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rtlActionProducts.Location = new System.Drawing.Point(3, 3);
            this.m_rtlActionProducts.Name = "m_rtlActionProducts";
            this.m_rtlActionProducts.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.m_rtlActionProducts.RTFText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 " +
                "Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17 DESIGN: The following products were" +
                " succesfully <action> on this computer.\\par\r\n}\r\n";
            this.m_rtlActionProducts.Size = new System.Drawing.Size(600, 39);
            this.m_rtlActionProducts.TabIndex = 33;
            // 
            // m_rtlActionComment
            // 
            this.m_rtlActionComment.AutoSize = true;
            this.m_rtlActionComment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlActionComment.Location = new System.Drawing.Point(3, 365);
            this.m_rtlActionComment.Name = "m_rtlActionComment";
            this.m_rtlActionComment.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.m_rtlActionComment.RTFText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 " +
                "Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17 DESIGN: ActionComment\\par\r\n}\r\n";
            this.m_rtlActionComment.Size = new System.Drawing.Size(600, 44);
            this.m_rtlActionComment.TabIndex = 35;
            // 
            // m_lvActionProducts
            // 
            this.m_lvActionProducts.Alignment = System.Windows.Forms.ListViewAlignment.Default;
            this.m_lvActionProducts.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_lvActionProducts.CausesValidation = false;
            this.m_lvActionProducts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lvActionProducts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_lvActionProducts.Location = new System.Drawing.Point(3, 48);
            this.m_lvActionProducts.MultiSelect = false;
            this.m_lvActionProducts.Name = "m_lvActionProducts";
            this.m_lvActionProducts.OwnerDraw = true;
            this.m_lvActionProducts.Size = new System.Drawing.Size(600, 311);
            this.m_lvActionProducts.TabIndex = 34;
            this.m_lvActionProducts.TabStop = false;
            this.m_lvActionProducts.UseCompatibleStateImageBehavior = false;
            this.m_lvActionProducts.View = System.Windows.Forms.View.List;
            // 
            // LicensingPageSuccess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tlp);
            this.Name = "LicensingPageSuccess";
            this.Controls.SetChildIndex(this.m_tlp, 0);
            this.m_tlp.ResumeLayout(false);
            this.m_tlp.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
