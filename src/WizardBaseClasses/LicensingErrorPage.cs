/*
 * Fills the base page's header and its description and help labels from an sErrorMessage. The two
 * labels sit in a one-column table that fills the page and splits its height 70 to 30 percent.
 * LicensingDialog sets its client height to GetHeight plus its button panel height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalriLio.Licensing.Client.ServerComms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    /// <summary>
    /// The page an error dialog shows: the error's title as the header, its description and its
    /// help text, with the error's icon.
    /// </summary>
    internal class LicensingErrorPage : LicensingPageBase
    {
        #region Data members

        private TableLayoutPanel m_tlp;
        private RichTextLabel m_rtlDescription;
        private RichTextLabel m_rtlHelp;

        #endregion

        #region Other class stuff

        internal LicensingErrorPage( LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket, sErrorMessage errMsg, Image imgIcon )
            : base( wizfrmparampacket, imgIcon )
        {
            InitializeComponent();

            LblHeader.Text = errMsg.m_strTitle;
            // The description is RTF made from the server's HTML, or plain text when there was
            // none to convert.
            try
            {
                // If the RTF setter throws for any reason, the catch shows the same string as
                // plain text instead.
                m_rtlDescription.RTFText = errMsg.m_strDescription;
            }
            catch
            {
                m_rtlDescription.Text = errMsg.m_strDescription;
            }
            // The help text goes through the packet's data inserts, which take the label by ref
            // and so may also replace it.
            wizfrmparampacket.m_dataInserts.HandleRTLLabel( errMsg.m_strHelp, ref m_rtlHelp );
        }

        #endregion

        #region Overriden member functions

        internal override int GetHeight()
        {
            // This returns the control's own height, which is 260 from the designer size unless
            // the page has been resized or scaled.
            return Height;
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
            this.m_rtlDescription = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_rtlHelp = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_tlp.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tlp
            // 
            this.m_tlp.ColumnCount = 1;
            this.m_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tlp.Controls.Add(this.m_rtlDescription, 0, 0);
            this.m_tlp.Controls.Add(this.m_rtlHelp, 0, 1);
            this.m_tlp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tlp.Location = new System.Drawing.Point(0, 60);
            this.m_tlp.Name = "m_tlp";
            this.m_tlp.RowCount = 2;
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 70F));
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.m_tlp.Size = new System.Drawing.Size(451, 200);
            this.m_tlp.TabIndex = 2;
            // 
            // m_rtlDescription
            // 
            this.m_rtlDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rtlDescription.Location = new System.Drawing.Point(3, 3);
            this.m_rtlDescription.Name = "m_rtlDescription";
            this.m_rtlDescription.Size = new System.Drawing.Size(445, 134);
            this.m_rtlDescription.TabIndex = 0;
            this.m_rtlDescription.TabStop = false;
            // 
            // m_rtlHelp
            // 
            this.m_rtlHelp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rtlHelp.Location = new System.Drawing.Point(3, 143);
            this.m_rtlHelp.Name = "m_rtlHelp";
            this.m_rtlHelp.Size = new System.Drawing.Size(445, 54);
            this.m_rtlHelp.TabIndex = 1;
            this.m_rtlHelp.TabStop = false;
            // 
            // LicensingErrorPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tlp);
            this.Name = "LicensingErrorPage";
            this.Size = new System.Drawing.Size(451, 260);
            this.Controls.SetChildIndex(this.m_tlp, 0);
            this.m_tlp.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
