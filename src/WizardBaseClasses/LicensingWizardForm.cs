/*
 * Provides the shared base for the licensing wizard windows: a fixed dialog with an icon column on
 * the left, a page area and a button strip, plus a packet of parameters and callbacks that its
 * pages and error dialogs share. Construction loads the icon, points the packet back at the form
 * and, by default, takes a named system mutex, repeating a Retry error dialog until the mutex is
 * taken or the user gives up. A subclass then calls ShowWizard, whose PageHandlerConfigure
 * override supplies the pages; PageHandler and PageCounter swap each page and its button panel
 * into the form. Button requests from pages come back through the packet to
 * OnButtonActivationHandler, and error dialogs send their button and close events through
 * ErrorPageIntermediateDelegate, which prefixes the command before calling the caller's handler.
 * The mutex is released when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using ZalriLio.Licensing.Client.ServerComms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    /// <summary>
    /// Base class of the licensing wizards. Sets up the icon shown in the left panel.
    /// </summary>
    internal class LicensingWizardForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The constructor points this packet's button handler and m_form at this instance and
        /// gives it its data inserts; pages and error dialogs reach the form through it.
        /// </summary>
        protected WizardFormParametersPacket m_wizfrmparampacket;

        /// <summary>
        /// Runs neither InitializeComponent nor any packet setup, so the designer controls and
        /// m_wizfrmparampacket stay null on an instance built this way.
        /// </summary>
        public LicensingWizardForm()
        {
            m_fMutexCheckSucceeded = false;
            m_fGivenUpWithMutexCheck = false;
        }
        
        protected LicensingWizardForm(WizardFormParametersPacket wizfrmparampacket, Icon icon)
            : this(wizfrmparampacket, true, icon)
        {
            m_fMutexCheckSucceeded = false;
            m_fGivenUpWithMutexCheck = false;
        }

        /// <summary>
        /// Written only by RetryMutexCheck while the constructor's retry loop runs; the loop ends
        /// as soon as either becomes true.
        /// </summary>
        private bool m_fMutexCheckSucceeded;
        private bool m_fGivenUpWithMutexCheck;
        /// <summary>
        /// Button handler for the multiple-instances error dialog. Commands arrive with the "mxc-"
        /// prefix added by ErrorPageIntermediateDelegate. Other command strings and other source
        /// types change neither flag, so the constructor loop shows the dialog again.
        /// </summary>
        private void RetryMutexCheck(object source, EventArgs e)
        {
            if (source is ButtonMask.DataBlob)
            {
                ButtonMask.DataBlob datablob = (ButtonMask.DataBlob) source;
                if ((string) datablob.m_objUserSpecifiedCmd == "mxc-Retry")
                {
                    // A successful retry leaves the new mutex in the packet, so
                    // LicensingWizardForm_Closed releases it like one taken on the first attempt.
                    if (m_wizfrmparampacket.FCreateMutex())
                    {
                        m_fMutexCheckSucceeded = true;
                    }
                }
                else if ((string) datablob.m_objUserSpecifiedCmd == "mxc-LicDlgClose")
                {
                    m_fGivenUpWithMutexCheck = true;
                }
            }
        }


        /// <summary>
        /// With fDoMutexCheck false no mutex is taken, the packet's mutex stays null, and closing
        /// the form releases nothing.
        /// </summary>
        protected LicensingWizardForm(WizardFormParametersPacket wizfrmparampacket, bool fDoMutexCheck, Icon icon)
        {
            // The controls must exist before LoadParentApplicationIcons writes into m_pbIcon.
            InitializeComponent();

            LoadParentApplicationIcons(icon);

            m_wizfrmparampacket = wizfrmparampacket;
            // Pages call this handler to enable, disable or make a button default; it reaches the
            // page handler only once ShowWizard has created it.
            m_wizfrmparampacket.m_HandleButtonActivation = OnButtonActivationHandler;
            m_wizfrmparampacket.m_form = this;

            
            // {PRODUCT_NAME} is the only insert registered here; the title from StrGetTitle is run
            // through these inserts each time the form becomes visible.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("{PRODUCT_NAME}", m_wizfrmparampacket.m_strProductName);

            m_wizfrmparampacket.m_dataInserts = new DataInserts(dict);


            if (fDoMutexCheck)
            {
                // FCreateMutex returns false when the named mutex already existed, and in that
                // case the packet keeps no handle.
                if (!wizfrmparampacket.FCreateMutex())
                {
                    // The error page reads its text from the packet, so the message has to be set
                    // before the first dialog is shown.
                    m_wizfrmparampacket.m_strErrorMessage = ClientResources.MULTIPLE_INSTANCES_ERROR;
                    ButtonMask.DataBlob datablob = new ButtonMask.DataBlob();
                    datablob.m_source = this;
                    // Each pass shows a modal error dialog whose Retry and close commands reach
                    // RetryMutexCheck; when the dialog returns, the two flags decide whether to
                    // stop, succeed or show it again.
                    do
                    {
                        DisplayErrorPage(datablob, "mxc-", new EventArgs(), ButtonMask.eTypesOfButton.etbRetry, "Retry",
                                         RetryMutexCheck, false);
                        if (m_fGivenUpWithMutexCheck)
                        {
                            // Abort makes ShowDialog return without showing anything; returning
                            // here also skips the rest of initialization, so the Closed handler is
                            // not attached and no images are stored in the packet.
                            this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                            return;
                        }
                        // Reached when the dialog closed with neither command or a Retry still
                        // could not take the mutex.
                        if (!m_fMutexCheckSucceeded)
                        {
                            // If we're just waiting around, try and be a little bit more economical with the clock cycles.
                            Thread.Sleep(500);
                        }
                    } while (!m_fMutexCheckSucceeded);
                }
            }
            // ShowDialog checks only for Abort, so this value lets the form be shown later.
            this.DialogResult = System.Windows.Forms.DialogResult.Ignore;     // Shows that we are initialized
            // Takes whatever LoadParentApplicationIcons put in the picture box, which stays null
            // when no icon was passed and the shell call failed.
            m_wizfrmparampacket.m_imgIconTrans = m_pbIcon.Image;
            m_wizfrmparampacket.m_imgExclamTrans = ClientResources.Exclam;
            // Attached only on the path that reached this point, which includes every case where
            // the mutex was taken.
            this.Closed += new EventHandler(LicensingWizardForm_Closed);
        }

        void LicensingWizardForm_Closed(object sender, EventArgs e)
        {
            // Has no effect when the packet holds no mutex; Mutex.ReleaseMutex throws unless
            // called on the owning thread, so this depends on the form closing on the thread that
            // constructed it.
            m_wizfrmparampacket.ReleaseMutex();
        }

#region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Panel m_pnlLeft;
        private Panel m_pnlBottom;
        private Panel m_pnlActivationPages;
        private PictureBox m_pbIcon;
        private PictureBox m_pbZalriLioLogo;
        private Panel m_pnlButtons;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LicensingWizardForm));
            this.m_pnlLeft = new Panel();
            this.m_pnlBottom = new Panel();
            this.m_pnlActivationPages = new Panel();
            this.m_pbIcon = new PictureBox();
            this.m_pbZalriLioLogo = new PictureBox();
            this.m_pnlButtons = new Panel();
            this.m_pnlLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pbIcon)).BeginInit();
            this.m_pnlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pbZalriLioLogo)).BeginInit();
            base.SuspendLayout();
            // 
            // m_pnlLeft
            // 
            this.m_pnlLeft.BackColor = SystemColors.Window;
            this.m_pnlLeft.Controls.Add(this.m_pbIcon);
            this.m_pnlLeft.Dock = DockStyle.Left;
            this.m_pnlLeft.Location = new Point(0, 0);
            this.m_pnlLeft.Name = "m_pnlLeft";
            this.m_pnlLeft.Size = new Size(93, 0x149);
            this.m_pnlLeft.TabIndex = 1;
            // 
            // m_pnlBottom
            // 
            this.m_pnlBottom.BackColor = SystemColors.Control;
            this.m_pnlBottom.Controls.Add(this.m_pbZalriLioLogo);
            this.m_pnlBottom.Controls.Add(this.m_pnlButtons);
            this.m_pnlBottom.Cursor = Cursors.Arrow;
            this.m_pnlBottom.Dock = DockStyle.Bottom;
            this.m_pnlBottom.Location = new Point(0, 0x149);
            this.m_pnlBottom.Name = "m_pnlBottom";
            this.m_pnlBottom.Size = new Size(0x220, 46);
            this.m_pnlBottom.TabIndex = 2;
            // 
            // m_pbZalriLioLogo
            // 
            this.m_pbZalriLioLogo.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left);
            this.m_pbZalriLioLogo.Image = (Image)resources.GetObject("m_pbZalriLioLogo.Image");
            this.m_pbZalriLioLogo.Location = new Point(12, 10);
            this.m_pbZalriLioLogo.Name = "m_pbZalriLioLogo";
            this.m_pbZalriLioLogo.Size = new Size(0x43, 0x12);
            this.m_pbZalriLioLogo.TabIndex = 1;
            this.m_pbZalriLioLogo.TabStop = false;
            // 
            // m_pnlButtons
            // 
            this.m_pnlButtons.Dock = DockStyle.Right;
            this.m_pnlButtons.Location = new Point(0x5e, 0);
            this.m_pnlButtons.Name = "m_pnlButtons";
            this.m_pnlButtons.Size = new Size(0x1c2, 46);
            this.m_pnlButtons.TabIndex = 0;
            // 
            // m_pnlActivationPages
            // 
            this.m_pnlActivationPages.BackColor = SystemColors.Window;
            this.m_pnlActivationPages.Dock = DockStyle.Fill;
            this.m_pnlActivationPages.Location = new Point(0x5d, 0);
            this.m_pnlActivationPages.Name = "m_pnlActivationPages";
            this.m_pnlActivationPages.Padding = new Padding(0, 0, 20, 0);
            this.m_pnlActivationPages.Size = new Size(0x1c3, 0x149);
            this.m_pnlActivationPages.TabIndex = 3;
            // 
            // m_pbIcon
            // 
            this.m_pbIcon.Location = new Point(0x1a, 0x18);
            this.m_pbIcon.Name = "m_pbIcon";
            this.m_pbIcon.Size = new Size(40, 0x20);
            this.m_pbIcon.TabIndex = 0;
            this.m_pbIcon.TabStop = false;
            // 
            // LicensingWizardForm
            // 
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            base.ClientSize = new Size(0x220, 0x177);
            base.Controls.Add(this.m_pnlActivationPages);
            base.Controls.Add(this.m_pnlLeft);
            base.Controls.Add(this.m_pnlBottom);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "LicensingWizardForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DESIGN: {0}";
            this.SystemColorsChanged += new EventHandler(this.LicensingWizardForm_SystemColorsChanged);
            this.m_pnlLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_pbIcon)).EndInit();
            this.m_pnlBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_pbZalriLioLogo)).EndInit();
            base.ResumeLayout(false);

        }
#endregion
        

        internal WizardFormParametersPacket WFPP
        {
            get
            {
                return m_wizfrmparampacket;
            }
        }

        /// <summary>
        /// Thrown by PageCounter.GotoPage before any page is touched, so a caller that catches it
        /// still has the old page showing and the counter unchanged.
        /// </summary>
        internal class PageException : System.Exception
        {
            internal enum PageState
            {
                epsPageNoTooLow,
                epsPageNoTooHigh
            }

            readonly PageState m_ps;

            internal PageException(PageState ps)
            {
                m_ps = ps;
            }
            internal PageState PageStateGet
            {
                get { return m_ps;}
            }
        }

        /// <summary>
        /// Holds the current page index, which GotoPage keeps between 0 and the page count minus
        /// one, and hands the actual display change to its ShowPage.
        /// </summary>
        internal class PageCounter
        {
            int m_iCurPage;
            readonly int m_iMaxPage;
            readonly ShowPage m_sp;
            internal PageCounter(ShowPage sp, int iCurPage, int iMaxPage)
            {
                m_iCurPage = iCurPage;
                m_iMaxPage = iMaxPage;
                m_sp = sp;
            }
            internal int PageNo
            {
                get { return m_iCurPage; }
            }
            /// <summary>
            /// With three pages, GotoPage(3) throws epsPageNoTooHigh and GotoPage(-1) throws
            /// epsPageNoTooLow; GotoPage(2) from page 0 disables page 0, stores 2, then shows page
            /// 2, so PageNo already reads 2 while ShowNewPage runs.
            /// </summary>
            internal void GotoPage(int iNewPage)
            {
                if (iNewPage < 0) 
                    throw new PageException(PageException.PageState.epsPageNoTooLow);
                if (iNewPage >= m_iMaxPage) 
                    throw new PageException(PageException.PageState.epsPageNoTooHigh);
                m_sp.DisableOldPage(m_iCurPage);
                m_iCurPage = iNewPage;
                m_sp.ShowNewPage(m_iCurPage);
            }
        }

        /// <summary>
        /// Implemented by PageHandler so that PageCounter can hide the old page and show the new
        /// one without knowing about controls.
        /// </summary>
        internal interface ShowPage
        {
            void DisableOldPage(int iOldPage);
            void ShowNewPage(int iNewPage);
        }

        /// <summary>
        /// Carries the image of the page being shown to the icon handler of its CustomisablePage.
        /// </summary>
        internal class IconChangeEventArgs : EventArgs
        {
            internal IconChangeEventArgs(System.Drawing.Image imgNewIcon)
            {
                m_imgNewIcon = imgNewIcon;
            }
            readonly Image m_imgNewIcon;
            internal Image Icon 
            {
                get 
                { 
                    return m_imgNewIcon; 
                }
            }
        }
        /// <summary>
        /// Pairs a page with its button mask and an optional icon handler; a null handler leaves
        /// the left panel icon unchanged when that page is shown.
        /// </summary>
        internal struct CustomisablePage
        {
            internal CustomisablePage(
                                      System.EventHandler<IconChangeEventArgs> ehChangeIcon,
                                      LicensingPageBase apb,
                                      ButtonMask bm)
            {
                m_ehChangeIcon = ehChangeIcon;
                m_apb = apb;
                m_bm = bm;
            }
            internal LicensingPageBase m_apb;
            internal ButtonMask m_bm;
            internal System.EventHandler<IconChangeEventArgs> m_ehChangeIcon;
        }


        //! Defines a prettier way of handling buttons and the like for this form.
        internal class PageHandler : ShowPage 
        {
            /// <summary>
            /// Created by Initialize and passed to each page's button mask when that page's button
            /// panel is built.
            /// </summary>
            LicensingButtonControl m_bc;
            readonly CustomisablePage[] m_rgActivationPages;
            PageCounter m_pc;

            /// <summary>
            /// The form and the two panels that pages and button panels are placed in; all three
            /// stay null until Initialize.
            /// </summary>
            Control m_parent;
            Control m_panelPage;
            Control m_panelButton;

            // Constructor
            internal PageHandler(CustomisablePage[] rgActivationPages)
            {
                m_parent = null;
                m_panelPage = null;
                m_panelButton = null;
                m_rgActivationPages = rgActivationPages;
            }

            /// <summary>
            /// Must run before Start or any button method, because it creates the counter that they
            /// index through; the counter starts at page 0 with the array length as its limit.
            /// </summary>
            internal void Initialize(Control parent, Control panelPage, Control panelButton)
            {
                m_parent = parent;
                m_panelPage = panelPage;
                m_panelButton = panelButton;
                m_bc = new LicensingButtonControl();
                m_pc = new PageCounter(this, 0, m_rgActivationPages.Length);
            }

            /// <summary>
            /// Every button call in this class goes to the current page's button mask only, so
            /// buttons of other pages are not changed.
            /// </summary>
            internal void SendMessageToComponents(ButtonMask.eTypesOfButton etb, object objCustomisableData)
            {
                m_rgActivationPages[m_pc.PageNo].m_bm.SendMessageInternal(etb, objCustomisableData);
            }

            internal void EnableButton(ButtonMask.eTypesOfButton etb)
            {
                m_rgActivationPages[m_pc.PageNo].m_bm.SendMessageInternal(etb, "EnableButton");
            }
            internal void DisableButton(ButtonMask.eTypesOfButton etb)
            {
                m_rgActivationPages[m_pc.PageNo].m_bm.SendMessageInternal(etb, "DisableButton");
            }
            internal void SetDefaultButton(ButtonMask.eTypesOfButton etb)
            {
                m_rgActivationPages[m_pc.PageNo].m_bm.SendMessageInternal(etb, "DefaultButton");
            }
            internal void RemoveAsDefaultButton(ButtonMask.eTypesOfButton etb)
            {
                m_rgActivationPages[m_pc.PageNo].m_bm.SendMessageInternal(etb, "NotDefaultButton");
            }
            internal void ShowButton(ButtonMask.eTypesOfButton etb)
            {
                m_rgActivationPages[m_pc.PageNo].m_bm.SendMessageInternal(etb, "ShowButton");
            }
            internal void HideButton(ButtonMask.eTypesOfButton etb)
            {
                m_rgActivationPages[m_pc.PageNo].m_bm.SendMessageInternal(etb, "HideButton");
            }

            /// <summary>
            /// Shows page 0 directly rather than through GotoPage, so no page is disabled first;
            /// the counter already reads 0 after Initialize.
            /// </summary>
            internal void Start()
            {
                ShowNewPage(0);
            }

            /// <summary>
            /// An index of -1 skips the step; otherwise the old page's buttons are disabled and its
            /// control hidden before the next page is put in place.
            /// </summary>
            public void DisableOldPage(int iOldPage)
            {
                if (iOldPage != -1)
                {
                    m_rgActivationPages[iOldPage].m_bm.Disable();
                    m_rgActivationPages[iOldPage].m_apb.Visible = false;
                }
            }

            internal LicensingPageBase LPGetCurrent()
            {
                return m_rgActivationPages[m_pc.PageNo].m_apb;
            }

            public void ShowNewPage(int iNewPage)
            {
                try
                {
                    CustomisablePage cp = m_rgActivationPages[iNewPage];
                    // The mask gets the shared counter and button control to build the button
                    // panel for this page, and is enabled before the panel is shown.
                    Control cButtonControl = cp.m_bm.CompGetButtonPanel(m_pc, m_bc);
                    cp.m_bm.Enable();
                    Control cPage = cp.m_apb;

                    // Escape and Enter are mapped to this page's cancel and activate buttons only
                    // when the parent is a Form.
                    if (m_parent is Form)
                    {
                        // set accept button.
                        ((Form) m_parent).CancelButton = cp.m_bm.CancelButton();
                        ((Form) m_parent).AcceptButton = cp.m_bm.ActivateButton();
                    }

                    // Raised before the panels are swapped, with the page's own Icon.
                    if (cp.m_ehChangeIcon != null)
                    {
                        cp.m_ehChangeIcon(this, new IconChangeEventArgs(cp.m_apb.Icon));
                    }

                    // Layout is suspended while both panels are emptied and refilled, then
                    // performed once at the end.
                    m_parent.SuspendLayout();

                    cButtonControl.Visible = true;

                    m_panelButton.Controls.Clear();
                    m_panelButton.Controls.Add(cButtonControl);
                    // The top padding centres the button strip vertically: a 46 pixel panel
                    // holding a 30 pixel button control gives (46 - 30) / 2 = 8 pixels, and the
                    // right padding is widened by 3.
                    cButtonControl.Padding = new Padding(m_panelButton.Padding.Left,
                                                         (m_panelButton.Height - cButtonControl.Height)/2,
                                                         m_panelButton.Padding.Right + 3,
                                                         m_panelButton.Padding.Bottom);
                    cButtonControl.Size = m_panelButton.Size;

                    cPage.Visible = true;

                    // The page is sized to the panel before it is added, so it fills the area from
                    // the first layout pass.
                    cPage.Size = m_panelPage.Size;

                    m_panelPage.Controls.Clear();
                    m_panelPage.Controls.Add(cPage);

                    m_parent.ResumeLayout(false);
                    m_parent.PerformLayout();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Null until ShowWizard; OnButtonActivationHandler does nothing and StrGetHelpURL returns
        /// an empty string while it is null.
        /// </summary>
        protected PageHandler m_ph = null;

        /// <summary>
        /// Parameters shared by the wizard and its pages
        /// </summary>
        internal class WizardFormParametersPacket
        {
            // Activation/Deactivation variables
            internal Licence m_license;

            // Miscellaneous
            internal DataInserts m_dataInserts;
            /// <summary>
            /// Owner window for the modal error dialogs shown through this packet.
            /// </summary>
            internal Form m_form;
            /// <summary>
            /// Looked up by ErrorMessages.SEMGetErrorMessages when an error page is shown.
            /// </summary>
            internal string m_strErrorMessage;
            internal string m_strProductName;
            internal LicensingPageBase.HandleButtonActivationHandler m_HandleButtonActivation;
            /// <summary>
            /// Deactivate treats this as a map from string keys to registered products and also
            /// locks on it; other types are ignored.
            /// </summary>
            internal Object m_pObj;
            /// <summary>
            /// Non-null only while this packet holds the mutex taken by FCreateMutex; ReleaseMutex
            /// clears it.
            /// </summary>
            internal Mutex m_mutex;
            internal Image m_imgExclamTrans;
            internal Image m_imgIconTrans;
            /// <summary>
            /// Selects the activation or deactivation default title for error pages.
            /// </summary>
            internal bool m_fActivation;

            /// <summary>
            /// When this is the packet itself, as set by the three-argument constructor, the static
            /// callbacks send work to this packet's Activate and Deactivate.
            /// </summary>
            internal Object m_objUserContext;
            internal DeactivationWork m_deldwd;
            internal DeactivationGetSerialNumber m_delgsnd;
            private ActivateFromXml m_delafx;


            internal ActivateFromXml ActivateFromXml
            {
                get
                {
                    return m_delafx;
                }
            }

            /// <summary>
            /// A packet context runs the full activation on m_license; otherwise the
            /// ActivateFromXml delegate decides, and with no delegate nothing happens.
            /// </summary>
            internal void ActivationWork(Licence lic, object objContext)
            {
                if (objContext is WizardFormParametersPacket)
                {
                    Activate();
                    return;
                }
                if (m_delafx != null)
                {
                    // A trial extension request passes an empty string and true to the delegate; a
                    // false result throws TRIAL_NOT_EXTENDED before the trial is extended.
                    if (lic.IsExtensionRequestLicense())
                    {
                        if (!m_delafx(String.Empty, lic, true, objContext))
                        {
                            throw new ActivationException(ClientResources.TRIAL_NOT_EXTENDED);
                        }
                        lic.ExtendTrial(null, true);
                        return;
                    }
                    string strXml;
                    // The web service XML is handed to the delegate first, and only parsed here if
                    // the delegate returns true.
                    strXml = lic.ActivateFromWebServiceXML();
                    // Check the Xml is valid before trying to store it anywhere.
                    if (m_delafx(strXml, lic, false, objContext))
                    {
                        // Whitespace is preserved while parsing; a parse failure is reported as
                        // RESPONSE_WRONG_FORMAT.
                        XmlDocument xmldoc = new XmlDocument();
                        try
                        {
                            xmldoc.PreserveWhitespace = true;
                            xmldoc.InnerXml = strXml;
                        }
                        catch
                        {
                            throw new ActivationException(ClientResources.RESPONSE_WRONG_FORMAT);
                        }

                        Licence.Response resp = new Licence.Response();
                        // The parsed response is stored on the packet's m_license only when
                        // GetInformationFromLicense returns true.
                        if (Licence.GetInformationFromLicense(xmldoc.SelectSingleNode("/"), ref resp))
                        {
                            m_license.LicResponse = resp;
                        }

                    }
                    lic.Activated = true;
                }

            }

            /// <summary>
            /// Matches the DeactivationWork delegate; only a packet context does any work, through
            /// that packet's Deactivate.
            /// </summary>
            static internal void DeactivationWork(Licence lic, object objContext)
            {
                if (objContext is WizardFormParametersPacket)
                {
                    ((WizardFormParametersPacket) objContext).Deactivate();
                    return;
                }
                // Nothing needs to be done.
                return;
            }

            /// <summary>
            /// For a packet context, returns all registered products when no serial number is given
            /// or the packet has no licence, and otherwise the products registered under the packet
            /// licence's serial number.
            /// </summary>
            static internal void DeactivationGetSerialNumbers(string strSerialNumber, out IDictionary<string, IList<Licence.Product>> dictRegisteredProducts, object objUserContext)
            {
                if (objUserContext is WizardFormParametersPacket)
                {
                    WizardFormParametersPacket wfpp = (WizardFormParametersPacket) objUserContext;
                    if (strSerialNumber == null || wfpp.m_license == null)
                    {
                        dictRegisteredProducts = Licensing.DictGetAllRegisteredProducts(true);
                        return;
                    }
                    // Let's get the input version 
                    dictRegisteredProducts = Licensing.DictGetRegisteredProducts(wfpp.m_license.SerialNumber, true);
                    return;
                }
                // Any other context yields null.
                dictRegisteredProducts = null;
            }


            /// <summary>
            /// Uses the packet's own static deactivation callbacks and no ActivateFromXml delegate,
            /// then makes the packet its own context so those callbacks act on it.
            /// </summary>
            internal WizardFormParametersPacket(Licence licence, string strProductName, bool fActivation)
                :this(licence, strProductName, fActivation,
                      new DeactivationWork(DeactivationWork),
                      new DeactivationGetSerialNumber(DeactivationGetSerialNumbers),
                      null)
            {
                m_objUserContext = this;
            }

            /// <summary>
            /// Keeps the caller's context, so ActivationWork goes through delafx unless that
            /// context is itself a packet.
            /// </summary>
            internal WizardFormParametersPacket(Licence licence, string strProductName, bool fActivation, ActivateFromXml delafx, object objContext) :
                this(licence, strProductName, fActivation,
                      new DeactivationWork(DeactivationWork),
                      new DeactivationGetSerialNumber(DeactivationGetSerialNumbers),
                      objContext)
            {
                m_delafx = delafx;
            }

            /// <summary>
            /// All per-run state starts empty; the form fills in the form, handler, inserts and
            /// images, and FCreateMutex fills in the mutex.
            /// </summary>
            internal WizardFormParametersPacket(Licence licence, string strProductName, bool fActivation,
                                                DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, object objContext)
            {
                m_license = licence;
                m_HandleButtonActivation = null;
                m_form = null;
                m_strErrorMessage = "";
                m_dataInserts = null;
                m_strProductName = strProductName;
                m_pObj = null;
                m_mutex = null;
                m_imgExclamTrans = null;
                m_imgIconTrans = null;
                m_fActivation = fActivation;
                m_objUserContext = objContext;
                m_deldwd = deldwd;
                m_delgsnd = delgsnd;
                m_delafx = null; // This may be set after the constructor has been called if needed.
            }

            //! Copy constructor
            internal WizardFormParametersPacket(WizardFormParametersPacket wizfrmparampacket)
            {
                // Reference fields point to the same objects as the source packet, so the copy and
                // the source share licence, form, images and context.
                m_license = wizfrmparampacket.m_license;
                m_dataInserts = wizfrmparampacket.m_dataInserts;
                m_form = wizfrmparampacket.m_form;
                m_strErrorMessage = wizfrmparampacket.m_strErrorMessage;
                m_strProductName = wizfrmparampacket.m_strProductName;
                m_HandleButtonActivation = wizfrmparampacket.m_HandleButtonActivation;
                m_pObj = wizfrmparampacket.m_pObj;
                m_imgExclamTrans = wizfrmparampacket.m_imgExclamTrans;
                m_imgIconTrans = wizfrmparampacket.m_imgIconTrans;
                m_fActivation = wizfrmparampacket.m_fActivation;
                m_objUserContext = wizfrmparampacket.m_objUserContext;
                m_deldwd = wizfrmparampacket.m_deldwd;
                m_delgsnd = wizfrmparampacket.m_delgsnd;
                m_delafx = wizfrmparampacket.m_delafx;
                // The mutex is not shared with the copy.
                m_mutex = null;
            }

            /// <summary>
            /// Replaces m_license with the licence DoActivation returns, holding a lock on the
            /// licence object during the call.
            /// </summary>
            private void Activate()
            {
                lock (m_license)
                {
                    m_license = m_license.DoActivation();
                }
            }

            /// <summary>
            /// Has no effect when no mutex is held, so a packet built by the copy constructor or
            /// one already released does nothing here.
            /// </summary>
            internal void ReleaseMutex()
            {
                if (m_mutex != null)
                {
                    m_mutex.ReleaseMutex();
                    m_mutex.Close();
                    m_mutex = null;
                }

            }

            /// <summary>
            /// The mutex is requested with initial ownership, and the out flag is true only when
            /// this call created it; the name is the Base64 text of the ASCII bytes of a fixed
            /// string, so each process running this code asks for the same name.
            /// </summary>
            internal bool FCreateMutex()
            {
                bool fGrabedMutex;
                m_mutex = new Mutex(true, Convert.ToBase64String(
                                                (new ASCIIEncoding()).GetBytes("RG_MUTEX_ACT_DEACT")), out fGrabedMutex);
                if (!fGrabedMutex)
                {
                    m_mutex.Close();
                    m_mutex = null;
                }
                return fGrabedMutex;
            }

            /// <summary>
            /// For each key, collects the names of its registered products and asks m_license to
            /// deactivate them under that key.
            /// </summary>
            void Deactivate()
            {
                if (m_pObj != null)
                {
                    lock(m_pObj)
                    {
                        if (m_pObj is IDictionary<string, IList<Licence.Product>>)
                        {
                            IDictionary<string, IList<Licence.Product>> dictRegisteredProducts =
                                (IDictionary<string, IList<Licence.Product>>)m_pObj;

                            foreach (string strKey in dictRegisteredProducts.Keys)
                            {
                                IList<Licence.Product> lstRegisteredProducts;
                                if (dictRegisteredProducts.TryGetValue(strKey, out lstRegisteredProducts))
                                {
                                    // Keys with an empty product list are skipped, so
                                    // DoDeactivation is not called for them.
                                    if (lstRegisteredProducts.Count >= 1)
                                    {
                                        List <string> lstRegisteredProductStrings
                                            = new List<string>(lstRegisteredProducts.Count);
                                        foreach (Licence.Product product in lstRegisteredProducts)
                                        {
                                            lstRegisteredProductStrings.Add(product.ProductName);
                                        }
                                        m_license.DoDeactivation(strKey, true, lstRegisteredProductStrings);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }

            internal delegate void CallBackDelegate(object objCustomParam, object source, EventArgs e);
        }

        /// <summary>
        /// A handler for CustomisablePage; shows the page's image in the left panel and ignores
        /// null arguments.
        /// </summary>
        protected void ChangeIcon(object source, IconChangeEventArgs e)
        {
            if (e != null)
            {
                m_pbIcon.Image = e.Icon;
            }
        }

        /// <summary>
        /// Returns nonzero on success; with SHGFI_ICON it places an icon handle in hIcon that the
        /// caller has to free with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern int SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref SHFILEINFO psfi,
            uint cbSizeFileInfo,
            uint uFlags);
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        /// <summary>
        /// Mirrors the Win32 structure, with both strings marshalled inline as fixed buffers of 260
        /// and 80 characters, so Marshal.SizeOf gives the size the shell call expects.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
            public string szTypeName;
        };

        private class AppIcon
        {
            public AppIcon()
            {
            }

            /// <summary>
            /// SHGFI_ICON asks for an icon handle; SHGFI_LARGEICON is zero, so it adds nothing to
            /// the flags and the large icon is what the shell returns by default.
            /// </summary>
            public const uint SHGFI_ICON = 0x100;
            public const uint SHGFI_LARGEICON = 0x0;

        }

        /// <summary>
        /// With no icon given, the running executable's large shell icon is used. If the shell call
        /// returns 0, the picture box stays empty. The form's Icon property is set as well, to a copy,
        /// since the shell's icon handle is the caller's to destroy.
        /// </summary>
        private void LoadParentApplicationIcons(Icon icon)
        {
            if (icon == null)
            {
                SHFILEINFO shinfo = new SHFILEINFO();
                uint sizeFileInfo = (uint)Marshal.SizeOf(shinfo);
                if (0 != SHGetFileInfo( Application.ExecutablePath, 0, ref shinfo, sizeFileInfo, AppIcon.SHGFI_ICON | AppIcon.SHGFI_LARGEICON))
                {
                    // Icon.FromHandle does not own the handle, so the clone is taken before
                    // DestroyIcon frees it; the bitmap for the picture box is made from the clone.
                    m_pbIcon.Image = (Icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone()).ToBitmap();
                    DestroyIcon(shinfo.hIcon);
                }
            }
            else
            {
                // A given icon only fills the picture box; the form's Icon property is left as it
                // is.
                m_pbIcon.Image = icon.ToBitmap();
            }
        }

        /// <summary>
        /// Must come after construction; the subclass override supplies the pages, which are then
        /// attached to the page and button panels and page 0 shown.
        /// </summary>
        protected void ShowWizard()
        {
            m_ph = PageHandlerConfigure();
            m_ph.Initialize(this, m_pnlActivationPages, m_pnlButtons);
            m_ph.Start();
            // Attached after the first page is shown, so the title and icon are set when the form
            // becomes visible.
            this.VisibleChanged += new EventHandler(LicensingWizardForm_VisibleChanged);
        }

        /// <summary>
        /// Placed between an error dialog's button or close event and the caller's handler, so the
        /// handler sees a command that carries the caller's prefix.
        /// </summary>
        internal static void ErrorPageIntermediateDelegate(
            Object objSource,
            EventArgs evtArgs
            )
        {
            if (objSource != null)
            {
                // objSource has to be a boxed MessageData whose m_source is a ButtonMask.DataBlob;
                // any other type makes these casts throw InvalidCastException.
                MessageData me = (MessageData)objSource;
                ButtonMask.DataBlob db = ((ButtonMask.DataBlob)me.m_source);
                // With prefix "mxc-" and command "Retry" the handler receives "mxc-Retry", which
                // is what RetryMutexCheck compares against.
                db.m_objUserSpecifiedCmd = me.m_strPrefix + db.m_objUserSpecifiedCmd;
                me.m_source = db;
                me.m_bhd(me.m_source, me.m_e);
            }
        }

        /// <summary>
        /// Shows the license error page.
        /// </summary>
        protected void DisplayErrorPage(
            Object source,
            string strPrefix,
            EventArgs e,
            ButtonMask.eTypesOfButton etb,
            string strCmd,
            ButtonHandlerDelegate delButtonHandler
            )
        {
            // Same as the longer overload, with the dialog kept out of the taskbar.
            DisplayErrorPage(source, strPrefix, e, etb, strCmd, delButtonHandler, false);
        }
        /// <summary>
        /// Shows the license error page.
        /// </summary>
        protected void DisplayErrorPage(
            Object source,
            string strPrefix,
            EventArgs e,
            ButtonMask.eTypesOfButton etb,
            string strCmd,
            ButtonHandlerDelegate delButtonHandler,
            bool fShowInTaskBar
            )
        {
            // Uses this form's packet and places the custom button to the left of the Close
            // button.
            DisplayErrorPage( m_wizfrmparampacket, LicensingDialog.eLicensingDialogButtonsMode.eInsertCustomButtonleftOfCloseButton,
                              source, strPrefix, e, etb, strCmd, delButtonHandler, fShowInTaskBar );
        }

        internal static void DisplayErrorPage(
            WizardFormParametersPacket wizfrmparampacket,
            LicensingDialog.eLicensingDialogButtonsMode eldbButtonMode,
            Object source,
            string strPrefix,
            EventArgs e,
            ButtonMask.eTypesOfButton etb,
            string strCmd,
            ButtonHandlerDelegate delButtonHandler,
            bool fShowInTaskBar
            )

        {
            // The packet's error message picks the text, and the default title follows whether the
            // packet is for activation or deactivation.
            sErrorMessage errMsg = ErrorMessages.SEMGetErrorMessages(
                wizfrmparampacket.m_strErrorMessage,
                wizfrmparampacket.m_fActivation
                    ? ClientResources.ACTIVATION_ERROR_DEFAULT_TITLE
                    : ClientResources.DEACTIVATION_ERROR_DEFAULT_TITLE);

            // MessageData is a struct, so the button and the dialog each get their own copy of
            // these values.
            MessageData objCompArgs;
            objCompArgs.m_e = e;
            objCompArgs.m_bhd = delButtonHandler;
            objCompArgs.m_strPrefix = strPrefix;
            objCompArgs.m_source = source;

            // The custom button is offered only when the message allows a manual button and a real
            // button type was given; otherwise the array below holds a single null entry.
            ButtonMask.ButtonBehaviour bbTemp = (errMsg.m_fShowManualButton && etb != ButtonMask.eTypesOfButton.etbInvalid)
                                                 ? new ButtonMask.ButtonBehaviour(
                                                       etb,
                                                       true,
                                                       ErrorPageIntermediateDelegate,
                                                       strCmd,
                                                       objCompArgs
                                                       )
                                                 : null;


            // The same MessageData is used for the close handler, so closing the dialog also
            // reaches the caller's handler through ErrorPageIntermediateDelegate.
            FDisplayErrorPopupScreen( 
                wizfrmparampacket,
                eldbButtonMode,
                new LicensingErrorPage( wizfrmparampacket, errMsg, errMsg.m_imgIcon),
                new ButtonMask.ButtonBehaviour[] {bbTemp},
                ErrorPageIntermediateDelegate,
                objCompArgs,
                errMsg.m_strDialogTitle,
                fShowInTaskBar
                );
            }


        /// <summary>
        /// Carries the caller's source, event arguments, command prefix and handler through the
        /// error dialog to ErrorPageIntermediateDelegate.
        /// </summary>
        internal struct MessageData
        {
            internal Object m_source;
            internal EventArgs m_e;
            internal string m_strPrefix;
            internal ButtonHandlerDelegate m_bhd;
        }

        /// <summary>
        /// Handle the Evaluation and Purchase button of the licence dialog
        /// </summary>
        internal delegate void ButtonHandlerDelegate(object source, EventArgs e);


        /// <summary>
        /// The three public-facing constructors differ only in how the packet is built; each goes
        /// through the constructor that takes the mutex.
        /// </summary>
        protected LicensingWizardForm(Licence licence, String strProductName, bool fActivation, Icon icon)
            : this(new WizardFormParametersPacket(licence, strProductName, fActivation), icon)
        {
        }

        protected LicensingWizardForm(ActivateFromXml delafx, Object objContext, Licence licence, String strProductName, bool fActivation, Icon icon)
            : this(new WizardFormParametersPacket(licence, strProductName, fActivation, delafx, objContext), icon)
        {
        }

        protected LicensingWizardForm(DeactivationWork deldwd, DeactivationGetSerialNumber delgsnd, Object objContext, Licence licence, String strProductName, bool fActivation, Icon icon)
            : this(new WizardFormParametersPacket(licence, strProductName, fActivation, deldwd, delgsnd, objContext), icon)
        {
        }
            

        /// <summary>
        /// Hides Form.ShowDialog; because it is not an override, a call made through a Form
        /// reference shows the form even after an Abort.
        /// </summary>
        public new void ShowDialog()
        {
            if (this.DialogResult == System.Windows.Forms.DialogResult.Abort)
            {
                // If aborting dialog to proceed to next. 
                // do not proceed to show dialog, which causes part of the main dialog to flash up on the screen.
            }
            else
                base.ShowDialog();
        }


        /// <summary>
        /// Asks the page currently shown for its help address.
        /// </summary>
        protected string StrGetHelpURL()
        {
            if (m_ph != null)
            {
                return m_ph.LPGetCurrent().StrGetHelpURL();
            }
            return "";
        }

        /// <summary>
        /// Creates the page handler for the wizard's pages.
        /// </summary>
        virtual protected PageHandler PageHandlerConfigure()
        {
            // Subclasses have to override this; ShowWizard calls Initialize on the result, which
            // throws NullReferenceException on null.
            return null;
        }

        virtual protected string StrGetTitle()
        {
            // The empty default gives an empty window title once the inserts are applied.
            return "";
        }

        void LicensingWizardForm_VisibleChanged(object sender, EventArgs e)
        {
            // Runs on every change to Visible, but only acts when the form is becoming visible.
            if (Visible)
            {
                // Show no icon unless the form is shown in the taskbar.
                if (!ShowInTaskbar)
                {
                    // Clearing the Icon removes the caption icon; the copy made by
                    // LoadParentApplicationIcons is dropped here when the form is not in the
                    // taskbar.
                    Icon = null;
                }
                // Put in the title.
                this.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(StrGetTitle());
            }
        }

        void LicensingWizardForm_SystemColorsChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enabling also sets or clears the default state, in that order; disabling sends only the
        /// disable command and leaves the default state as it was.
        /// </summary>
        protected void OnButtonActivationHandler(ButtonMask.eTypesOfButton etb, bool fEnable, bool fDefaultIfEnabled)
        {
            if (m_ph != null)
            {
                if (fEnable)
                {
                    m_ph.EnableButton(etb);
                    if (fDefaultIfEnabled)
                    {
                        m_ph.SetDefaultButton(etb);
                    }
                    else
                    {
                        m_ph.RemoveAsDefaultButton(etb);
                    }
                }
                else
                    m_ph.DisableButton(etb);
            }
        }

        /// <summary>
        /// Shows a modal LicensingDialog owned by the packet's form, disposes it when it closes,
        /// and returns true only for DialogResult.OK.
        /// </summary>
        protected static bool FDisplayErrorPopupScreen(
            WizardFormParametersPacket wizfrmparampacket,
            LicensingDialog.eLicensingDialogButtonsMode eldbButtonMode,
            LicensingPageBase licPgBase,
            ButtonMask.ButtonBehaviour[] rgbmbbAcceptButton,
            EventHandler<EventArgs> closeEvtHandler,
            MessageData mdCancel,
            String strTitle,
            bool fShowInTaskbar
            )
        {
            LicensingDialog licErrDl
                = new LicensingDialog(
                      licPgBase,
                      wizfrmparampacket,
                      eldbButtonMode,
                      rgbmbbAcceptButton,
                      closeEvtHandler,
                      mdCancel,
                      strTitle);

            // Make it look good
            licErrDl.ShowInTaskbar = fShowInTaskbar;
            // A dialog in the taskbar is centred on the screen, otherwise on its owner.
            licErrDl.StartPosition = fShowInTaskbar ? FormStartPosition.CenterScreen :FormStartPosition.CenterParent;

            DialogResult dr = licErrDl.ShowDialog(wizfrmparampacket.m_form);
            licErrDl.Dispose();

            return dr == DialogResult.OK;
        }

        protected int GetButtonPanelHeight()
        {
            return m_pnlButtons.Height;
        }

        /// <summary>
        /// Shows a fixed registry error with a single OK button whose handler does nothing, so
        /// closing the dialog is the only effect.
        /// </summary>
        internal static void DisplayRegistryMissingErrorPage(
            Object source,
            WizardFormParametersPacket wizformparampacket)
        {
            ButtonMask.DataBlob datablob;
            datablob = new ButtonMask.DataBlob();
            datablob.m_source = source;

            MessageData mdTmp;
            mdTmp.m_e = new EventArgs();
            // The prefix "OK-" is added before this empty handler runs, so the command it gets is
            // never read.
            mdTmp.m_bhd = (source1, e ) => {};
            mdTmp.m_strPrefix = "OK-";
            mdTmp.m_source = datablob;

            sErrorMessage errMsg = ErrorMessages.
                SEMGetErrorMessages(ClientResources.LICENSING_REGISTRY_CORRUPTED_DETAIL,
                                    ClientResources.LICENSING_REGISTRY_CORRUPTED_TITLE);
            // The error title is cleared; the dialog caption comes from m_strDialogTitle.
            errMsg.m_strTitle = "";

            // User button 1 carries the OK text and command.
            ButtonMask.ButtonBehaviour bbTemp =
                new ButtonMask.ButtonBehaviour(ButtonMask.EtbMakeUser(1),
                                               true,
                                               true,
                                               ErrorPageIntermediateDelegate,
                                               "OK",
                                               mdTmp,
                                               ClientResources.BUTTON_TEXT_OK);
            // Before it is shown, the dialog's own packet handler is called to enable this button
            // and make it the default.
            LicensingDialog licDialogError
                = new LicensingDialog(
                      new LicensingErrorPage(wizformparampacket, errMsg, errMsg.m_imgIcon),
                      wizformparampacket,
                      LicensingDialog.eLicensingDialogButtonsMode.eCloseButtonWithDefaultHandlers,
                      new ButtonMask.ButtonBehaviour[] {bbTemp},
                      ErrorPageIntermediateDelegate,
                      mdTmp,
                      errMsg.m_strDialogTitle);

            // Make it look good
            licDialogError.WFPP.m_HandleButtonActivation(bbTemp.Etb, true, true);
            licDialogError.ShowInTaskbar = false;
            licDialogError.StartPosition = FormStartPosition.CenterParent;


            // Blocks until the dialog closes, after which it is disposed.
            licDialogError.ShowDialog(wizformparampacket.m_form);
            licDialogError.Dispose();
        }

    }

}
