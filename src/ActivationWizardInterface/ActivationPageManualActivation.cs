/*
 * Runs the offline step of the activation wizard. Each time the page becomes visible it refills
 * the read-only request box from the licence and re-checks Finish, and any change to the response
 * box re-checks it again. The wizard's Next click reaches the static NextButtonHandler, which
 * finds this page through HandleNextParams. That handler verifies and applies the response,
 * reports the result to the wizard's handler, and leaves any error text in the shared packet.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalriLio.Licensing.Client.WizardBaseClasses;

namespace ZalriLio.Licensing.Client.ActivationWizardInterface
{
    /// <summary>
    /// Activation without a direct connection: the page shows the activation request to send to
    /// the vendor, and takes the response that comes back, pasted or loaded from a file.
    /// </summary>
    internal class ActivationPageManualActivation : LicensingPageBase
    {
        #region members

        /// <summary>
        /// Shared with the wizard: it supplies the licence, the text inserts and the
        /// button-enabling callback, and it receives the error message on failure.
        /// </summary>
        protected LicensingWizardForm.WizardFormParametersPacket m_wizfrmparampacket;
        /// <summary>
        /// Called in place of reporting back when applying a response throws
        /// RegistryMissingException.
        /// </summary>
        private readonly ActivationWizard.RegistryMissingEventHandler m_evtRegistryMissing;

        private TableLayoutPanel m_tlp;
        private RichTextLabel m_rtlStage1;
        private TextBox m_txtboxRequest;
        private Button m_btnSaveToFile;
        private RichTextLabel m_rtlStage2;
        private TextBox m_txtboxResponse;
        private Button m_btnLoadFromFile;

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Methods

        internal ActivationPageManualActivation(LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket,
                                                ActivationWizard.RegistryMissingEventHandler evtRegistryMissing, Image imgIcon)
            : base(wizfrmparampacket, imgIcon)
        {
            // Must run first, because every line below touches controls it creates.
            InitializeComponent();

            m_wizfrmparampacket = wizfrmparampacket;
            m_evtRegistryMissing = evtRegistryMissing;

            LblHeader.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_MANUAL_ACTIVATION_TITLE);
            m_wizfrmparampacket.m_dataInserts.HandleRTLLabel(ClientResources.ACTIVATION_PAGE_MANUAL_ACTIVATION_STAGE_1_INSTRUCTIONS, ref m_rtlStage1);
            m_wizfrmparampacket.m_dataInserts.HandleRTLLabel(ClientResources.ACTIVATION_PAGE_MANUAL_ACTIVATION_STAGE_2_INSTRUCTIONS, ref m_rtlStage2);

            m_btnSaveToFile.Text = ClientResources.BUTTON_TEXT_SAVE_TO_FILE;
            m_btnSaveToFile.Image = ClientResources.SaveButtonImage;
            m_btnLoadFromFile.Text = ClientResources.BUTTON_TEXT_LOAD_FROM_FILE;
            m_btnLoadFromFile.Image = ClientResources.LoadButtonImage;

            // The saved file holds the instructions for sending it as well as the request.
            DataPacket dpSave = new DataPacket();
            // The lambda reads the request box when invoked, so a save writes the request shown at
            // that moment, not the one present at construction.
            dpSave.m_delStrGetText = () => m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_MANUAL_ACTIVATION_IN_SAVED_FILE_INSTRUCTIONS)
                                           + Environment.NewLine + m_txtboxRequest.Text;
            dpSave.m_strFileName = "ActivationRequest.txt";
            m_btnSaveToFile.Tag = dpSave;
            m_btnSaveToFile.Click += SaveToFile;

            DataPacket dpLoad = new DataPacket();
            // Setting Text raises TextChanged, so a loaded response re-checks Finish exactly as a
            // pasted one does.
            dpLoad.m_delSetText = strText => m_txtboxResponse.Text = strText;
            dpLoad.m_strFileName = "ActivationResponse.txt";
            m_btnLoadFromFile.Tag = dpLoad;
            m_btnLoadFromFile.Click += LoadFromFile;

            m_txtboxRequest.KeyDown += m_txtbox_KeyDown;
            m_txtboxResponse.KeyDown += m_txtbox_KeyDown;
            this.VisibleChanged += new EventHandler(OnVisibleChanged);
        }

        private void m_txtbox_KeyDown(object sender, KeyEventArgs e)
        {
            HandleKeys((TextBox)sender, e);
        }

        /// <summary>
        /// Finish is enabled once there is a response to apply.
        /// </summary>
        private void m_txtboxResponse_TextChanged(object sender, EventArgs e)
        {
            // Whitespace counts as empty: a response of "  \r\n" trims to "" and Finish stays
            // disabled.
            m_wizfrmparampacket.m_HandleButtonActivation(ButtonMask.eTypesOfButton.etbFinish, m_txtboxResponse.Text.Trim() != "", true);
        }

        /// <summary>
        /// The request is made afresh each time the page is shown, for the serial number entered
        /// on the intro page.
        /// </summary>
        protected void OnVisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                m_txtboxRequest.Text = m_wizfrmparampacket.m_license.GetActivateRequestXML();
                // Showing the page leaves the response text as it was, so TextChanged does not
                // fire; calling the handler directly sets Finish for what the box already holds.
                m_txtboxResponse_TextChanged(m_txtboxResponse, new EventArgs());
            }
        }

        /// <summary>
        /// Applies the response, and hands the wizard "ActivationPageManualActivation-Next" with
        /// true on success, or false with the error's text in the packet.
        /// </summary>
        internal static void NextButtonHandler(object source, EventArgs e)
        {
            // The wizard must pass a DataBlob whose user data is a HandleNextParams; anything else
            // makes these casts throw InvalidCastException.
            ButtonMask.DataBlob db = (ButtonMask.DataBlob)source;
            HandleNextParams hnp = (HandleNextParams)db.m_objUserSpecifiedData;
            ActivationPageManualActivation page = hnp.m_page;
            LicensingWizardForm.WizardFormParametersPacket wfpp = page.m_wizfrmparampacket;

            bool fActivated = false;
            try
            {
                string strResponse;
                // Only the strResponse this check yields is applied, never the raw pasted text.
                if (!Licence.FVerifyActivationResponse(page.m_txtboxResponse.Text, out strResponse))
                {
                    throw new ActivationException(ClientResources.INVALID_RESPONSE);
                }
                wfpp.m_license.ActivateFromXML(strResponse, PersistStates.PersistAlways);
                // Set after ActivateFromXML returns, so any exception from it leaves the flag
                // false.
                fActivated = true;
            }
            catch (RegistryMissingException)
            {
                page.m_evtRegistryMissing();
                return;
            }
            catch (LicensingException le)
            {
                // The text goes into the shared packet; the blob sent below carries only false.
                wfpp.m_strErrorMessage = le.Message;
            }

            // Exceptions other than the two caught types leave before this call. For example, a
            // LicensingException from ActivateFromXML arrives as
            // ("ActivationPageManualActivation-Next", false) with its message in
            // m_strErrorMessage.
            hnp.m_clickHandler(new ButtonMask.DataBlob("ActivationPageManualActivation-Next", fActivated, db.m_source, db.m_pc), e);
        }

        /// <summary>
        /// The wizard's handler and the page, handed to NextButtonHandler as the button's data.
        /// </summary>
        internal class HandleNextParams
        {
            internal EventHandler<EventArgs> m_clickHandler;
            internal ActivationPageManualActivation m_page;

            internal HandleNextParams(EventHandler<EventArgs> clickHandler, ActivationPageManualActivation page)
            {
                m_clickHandler = clickHandler;
                m_page = page;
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
        /// Lays out two columns and four rows: the labels span both columns, and each text box sits
        /// beside its button. The label rows are 50 pixels each and the two box rows split the rest
        /// equally, so at the designed 412-pixel height each box row gets (412 - 100) / 2 = 156
        /// pixels.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_tlp = new System.Windows.Forms.TableLayoutPanel();
            this.m_rtlStage1 = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_txtboxRequest = new System.Windows.Forms.TextBox();
            this.m_btnSaveToFile = new System.Windows.Forms.Button();
            this.m_rtlStage2 = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
            this.m_txtboxResponse = new System.Windows.Forms.TextBox();
            this.m_btnLoadFromFile = new System.Windows.Forms.Button();
            this.m_tlp.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tlp
            // 
            this.m_tlp.ColumnCount = 2;
            this.m_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tlp.Controls.Add(this.m_rtlStage1, 0, 0);
            this.m_tlp.Controls.Add(this.m_txtboxRequest, 0, 1);
            this.m_tlp.Controls.Add(this.m_btnSaveToFile, 1, 1);
            this.m_tlp.Controls.Add(this.m_rtlStage2, 0, 2);
            this.m_tlp.Controls.Add(this.m_txtboxResponse, 0, 3);
            this.m_tlp.Controls.Add(this.m_btnLoadFromFile, 1, 3);
            this.m_tlp.SetColumnSpan(this.m_rtlStage1, 2);
            this.m_tlp.SetColumnSpan(this.m_rtlStage2, 2);
            this.m_tlp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tlp.Location = new System.Drawing.Point(0, 60);
            this.m_tlp.Name = "m_tlp";
            this.m_tlp.RowCount = 4;
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.m_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tlp.Size = new System.Drawing.Size(606, 412);
            this.m_tlp.TabIndex = 2;
            // 
            // m_rtlStage1
            // 
            this.m_rtlStage1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlStage1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rtlStage1.Location = new System.Drawing.Point(3, 3);
            this.m_rtlStage1.Name = "m_rtlStage1";
            this.m_rtlStage1.Size = new System.Drawing.Size(600, 44);
            this.m_rtlStage1.TabIndex = 0;
            this.m_rtlStage1.TabStop = false;
            // 
            // m_txtboxRequest
            // 
            this.m_txtboxRequest.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_txtboxRequest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_txtboxRequest.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_txtboxRequest.Location = new System.Drawing.Point(3, 53);
            this.m_txtboxRequest.Multiline = true;
            this.m_txtboxRequest.Name = "m_txtboxRequest";
            this.m_txtboxRequest.ReadOnly = true;
            this.m_txtboxRequest.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_txtboxRequest.Size = new System.Drawing.Size(494, 150);
            this.m_txtboxRequest.TabIndex = 1;
            // 
            // m_btnSaveToFile
            // 
            this.m_btnSaveToFile.AutoSize = true;
            this.m_btnSaveToFile.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnSaveToFile.Location = new System.Drawing.Point(503, 53);
            this.m_btnSaveToFile.Name = "m_btnSaveToFile";
            this.m_btnSaveToFile.Size = new System.Drawing.Size(100, 25);
            this.m_btnSaveToFile.TabIndex = 2;
            this.m_btnSaveToFile.Text = "DESIGN: Save to file";
            this.m_btnSaveToFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_btnSaveToFile.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.m_btnSaveToFile.UseVisualStyleBackColor = true;
            // 
            // m_rtlStage2
            // 
            this.m_rtlStage2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rtlStage2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rtlStage2.Location = new System.Drawing.Point(3, 209);
            this.m_rtlStage2.Name = "m_rtlStage2";
            this.m_rtlStage2.Size = new System.Drawing.Size(600, 44);
            this.m_rtlStage2.TabIndex = 3;
            this.m_rtlStage2.TabStop = false;
            // 
            // m_txtboxResponse
            // 
            this.m_txtboxResponse.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_txtboxResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_txtboxResponse.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_txtboxResponse.Location = new System.Drawing.Point(3, 259);
            this.m_txtboxResponse.Multiline = true;
            this.m_txtboxResponse.Name = "m_txtboxResponse";
            this.m_txtboxResponse.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_txtboxResponse.Size = new System.Drawing.Size(494, 150);
            this.m_txtboxResponse.TabIndex = 4;
            this.m_txtboxResponse.TextChanged += new System.EventHandler(this.m_txtboxResponse_TextChanged);
            // 
            // m_btnLoadFromFile
            // 
            this.m_btnLoadFromFile.AutoSize = true;
            this.m_btnLoadFromFile.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_btnLoadFromFile.Location = new System.Drawing.Point(503, 259);
            this.m_btnLoadFromFile.Name = "m_btnLoadFromFile";
            this.m_btnLoadFromFile.Size = new System.Drawing.Size(100, 25);
            this.m_btnLoadFromFile.TabIndex = 5;
            this.m_btnLoadFromFile.Text = "DESIGN: Load from file";
            this.m_btnLoadFromFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_btnLoadFromFile.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.m_btnLoadFromFile.UseVisualStyleBackColor = true;
            // 
            // ActivationPageManualActivation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tlp);
            this.Name = "ActivationPageManualActivation";
            this.Controls.SetChildIndex(this.m_tlp, 0);
            this.m_tlp.ResumeLayout(false);
            this.m_tlp.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
