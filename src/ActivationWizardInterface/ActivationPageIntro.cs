/*
 * Collects the serial number on the wizard's first activation page. The constructor fills the
 * labels from resources through the packet's data inserts. It also pre-fills the box with the
 * license's serial, unless the license is an extension request. Each text change upper-cases and
 * trims the text, then validates it. The result drives both the tick and the Activate button, and
 * valid text is stored in the license. Showing the page re-runs that check, and hiding it disables
 * Activate.
 */
#region using statements

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalriLio.Licensing.Client.WizardBaseClasses;

#endregion

namespace ZalriLio.Licensing.Client.ActivationWizardInterface
{
	/// <summary>
	/// Summary description for ActivationPageIntro.
	/// </summary>
	internal class ActivationPageIntro : LicensingPageBase
    {
        #region members

        /// <summary>
        /// Shared with the wizard form. Its license receives each valid serial, and its delegate
        /// switches the Activate button.
        /// </summary>
        protected LicensingWizardForm.WizardFormParametersPacket m_wizfrmparampacket;

        private Label m_lblSerialNumber;
        private TableLayoutPanel m_tlp3;
        private TableLayoutPanel tableLayoutPanel4;

        private TextBox m_txtboxSerialNumber;
        private RichTextLabel m_rtlDescription;
        private RichTextLabel m_rtlNote;
        private RichTextLabel m_rtlZalriLioWebSiteSerialNo;
        private PictureBox m_tickSerialNo;

        /// <summary>
        /// Copied from the packet in the constructor. The text and visibility handlers call it with
        /// no null check, so it must be set before either can fire.
        /// </summary>
        protected new event HandleButtonActivationHandler m_HandleButtonActivation;

        private System.ComponentModel.IContainer components = null;

		#endregion

        #region Methods

		internal ActivationPageIntro(LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket, Image imgIcon)
        : base(wizfrmparampacket, imgIcon)
        {
            InitializeComponent();

            m_wizfrmparampacket = wizfrmparampacket;

            //set up the delegate with the wiz parameter packet .
            m_HandleButtonActivation = m_wizfrmparampacket.m_HandleButtonActivation;

            m_wizfrmparampacket.m_dataInserts.HandleRTLLabel(ClientResources.ACTIVATION_PAGE_INTRO_DESCRIPTION, ref m_rtlDescription);
            LblHeader.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_INTRO_HEADER);
            m_lblSerialNumber.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_INTRO_SERIAL_NUMBER);

            this.VisibleChanged += new EventHandler(OnVisibleChanged);

            // This comes after the delegate is assigned because setting Text can raise
            // TextChanged, which calls it. An extension-request license starts with an empty box.
            m_txtboxSerialNumber.Text = m_wizfrmparampacket.m_license.IsExtensionRequestLicense() ? "" : m_wizfrmparampacket.m_license.SerialNumber;

            m_wizfrmparampacket.m_dataInserts.HandleRTLLabel(ClientResources.ACTIVATION_PAGE_INTRO_ZALRILIO_SERIAL_NO_LINK, ref m_rtlZalriLioWebSiteSerialNo);
            m_wizfrmparampacket.m_dataInserts.HandleRTLLabel(ClientResources.ACTIVATION_PAGE_INTRO_NOTE, ref m_rtlNote);

            m_txtboxSerialNumber.KeyDown += new KeyEventHandler(m_txtboxSerialNumber_KeyDown);
            m_tickSerialNo.MouseEnter += new EventHandler(m_tickSerialNo_MouseEnter);
        }

        private void m_tickSerialNo_MouseEnter(object sender, System.EventArgs e)
        {
            // A new tooltip is built on every mouse entry. ShowAlways lets it appear even when the
            // form is not active.
            ToolTip tooltip = new ToolTip();
            tooltip.Active = true;
            tooltip.ShowAlways = true;

            tooltip.SetToolTip(m_tickSerialNo, ClientResources.ACTIVATION_PAGE_INTRO_TICK_TOOLTIP);
        }

        private void m_txtboxSerialNumber_KeyDown(Object sender, KeyEventArgs e)
        {
            // Keys are passed to the base HandleKeys only while this page is shown.
            if (this.Visible)
            {
                if(sender is TextBox)
                    HandleKeys(sender as TextBox, e);
            }
        }

        private void m_txtboxSerialNumber_TextChanged(object sender, System.EventArgs e)
        {
            // Normalised before validation, so " abcd-1234 " is checked as "ABCD-1234". The
            // designer caps typed input at 19 characters.
            String strText = ((TextBox)sender).Text.ToUpper().Trim();

            bool fbValid = Licensing.IsValidSerialNumberOfExtension(strText);

            m_tickSerialNo.Visible = fbValid;

            // Activate is enabled exactly when the current text is valid.
            m_HandleButtonActivation(ButtonMask.eTypesOfButton.etbActivate, fbValid, true);

            // Invalid text leaves the license's previously stored serial unchanged.
            if (fbValid)
            {
                 m_wizfrmparampacket.m_license.SerialNumber = strText;
            }
        }

        protected void OnVisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // Replays validation on show, so a pre-filled serial lights the tick and Activate
                // at once.
                m_txtboxSerialNumber_TextChanged(m_txtboxSerialNumber, new EventArgs());
                m_txtboxSerialNumber.Select();
            }
            else
            {
                // Hiding resets the button and the tick, so a valid state is not left behind for
                // other pages.
                m_HandleButtonActivation(ButtonMask.eTypesOfButton.etbActivate, false, false);
                m_tickSerialNo.Visible = false;
            }         
        }

		#endregion

        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// The description, link text, serial row and note fill rows 1–4 of m_tlp3. TextChanged is
		/// hooked here, before the constructor assigns the button delegate.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ActivationPageIntro));
            this.m_lblSerialNumber = new System.Windows.Forms.Label();
            this.m_tlp3 = new System.Windows.Forms.TableLayoutPanel();
            this.m_rtlZalriLioWebSiteSerialNo = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.m_txtboxSerialNumber = new System.Windows.Forms.TextBox();
            this.m_tickSerialNo = new System.Windows.Forms.PictureBox();
            this.m_rtlDescription = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_rtlNote = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_tlp3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_tickSerialNo)).BeginInit();
            this.SuspendLayout();
            // 
            // m_lblSerialNumber
            // 
            this.m_lblSerialNumber.AutoSize = true;
            this.m_lblSerialNumber.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_lblSerialNumber.Location = new System.Drawing.Point(0, 5);
            this.m_lblSerialNumber.Margin = new System.Windows.Forms.Padding(0, 5, 3, 0);
            this.m_lblSerialNumber.Name = "m_lblSerialNumber";
            this.m_lblSerialNumber.Size = new System.Drawing.Size(121, 13);
            this.m_lblSerialNumber.TabIndex = 23;
            this.m_lblSerialNumber.Text = "DESIGN: Serial Number:";
            // 
            // m_tlp3
            // 
            this.m_tlp3.ColumnCount = 1;
            this.m_tlp3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tlp3.Controls.Add(this.m_rtlZalriLioWebSiteSerialNo, 0, 2);
            this.m_tlp3.Controls.Add(this.tableLayoutPanel4, 0, 3);
            this.m_tlp3.Controls.Add(this.m_rtlDescription, 0, 1);
            this.m_tlp3.Controls.Add(this.m_rtlNote, 0, 4);
            this.m_tlp3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tlp3.Location = new System.Drawing.Point(0, 60);
            this.m_tlp3.Name = "m_tlp3";
            this.m_tlp3.RowCount = 6;
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 18.22068F));
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 24.35897F));
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40.59829F));
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.6362681F));
            this.m_tlp3.Size = new System.Drawing.Size(606, 412);
            this.m_tlp3.TabIndex = 2;
            // 
            // m_rtlZalriLioWebSiteSerialNo
            // 
            this.m_rtlZalriLioWebSiteSerialNo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlZalriLioWebSiteSerialNo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rtlZalriLioWebSiteSerialNo.Location = new System.Drawing.Point(3, 24);
            this.m_rtlZalriLioWebSiteSerialNo.Name = "m_rtlZalriLioWebSiteSerialNo";
            this.m_rtlZalriLioWebSiteSerialNo.RTFText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
    "\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\par\r\n}\r\n";
            this.m_rtlZalriLioWebSiteSerialNo.Size = new System.Drawing.Size(600, 65);
            this.m_rtlZalriLioWebSiteSerialNo.TabIndex = 25;
            this.m_rtlZalriLioWebSiteSerialNo.TabStop = false;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 3;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.m_lblSerialNumber, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.m_txtboxSerialNumber, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.m_tickSerialNo, 2, 0);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(3, 95);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(600, 89);
            this.tableLayoutPanel4.TabIndex = 27;
            // 
            // m_txtboxSerialNumber
            // 
            this.m_txtboxSerialNumber.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_txtboxSerialNumber.Location = new System.Drawing.Point(129, 3);
            this.m_txtboxSerialNumber.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.m_txtboxSerialNumber.MaxLength = 19;
            this.m_txtboxSerialNumber.Name = "m_txtboxSerialNumber";
            this.m_txtboxSerialNumber.Size = new System.Drawing.Size(160, 20);
            this.m_txtboxSerialNumber.TabIndex = 24;
            this.m_txtboxSerialNumber.TextChanged += new System.EventHandler(this.m_txtboxSerialNumber_TextChanged);
            // 
            // m_tickSerialNo
            // 
            this.m_tickSerialNo.Image = ((System.Drawing.Image)(resources.GetObject("m_tickSerialNo.Image")));
            this.m_tickSerialNo.Location = new System.Drawing.Point(297, 5);
            this.m_tickSerialNo.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
            this.m_tickSerialNo.Name = "m_tickSerialNo";
            this.m_tickSerialNo.Size = new System.Drawing.Size(24, 18);
            this.m_tickSerialNo.TabIndex = 24;
            this.m_tickSerialNo.TabStop = false;
            // 
            // m_rtlDescription
            // 
            this.m_rtlDescription.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.m_rtlDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rtlDescription.Location = new System.Drawing.Point(3, 3);
            this.m_rtlDescription.Name = "m_rtlDescription";
            this.m_rtlDescription.RTFText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
    "\r\n\\viewkind4\\uc1\\pard\\f0\\fs17 DESIGN: Enter the serial number sent to you with" +
    " your invoice. \\par\r\n}\r\n";
            this.m_rtlDescription.Size = new System.Drawing.Size(600, 15);
            this.m_rtlDescription.TabIndex = 24;
            this.m_rtlDescription.TabStop = false;
            // 
            // m_rtlNote
            // 
            this.m_rtlNote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlNote.Location = new System.Drawing.Point(4, 191);
            this.m_rtlNote.Margin = new System.Windows.Forms.Padding(4);
            this.m_rtlNote.Name = "m_rtlNote";
            this.m_rtlNote.RTFText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
    "\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\par\r\n}\r\n";
            this.m_rtlNote.Size = new System.Drawing.Size(598, 151);
            this.m_rtlNote.TabIndex = 28;
            this.m_rtlNote.TabStop = false;
            // 
            // ActivationPageIntro
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tlp3);
            this.Name = "ActivationPageIntro";
            this.Controls.SetChildIndex(this.m_tlp3, 0);
            this.m_tlp3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_tickSerialNo)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
    }
}
