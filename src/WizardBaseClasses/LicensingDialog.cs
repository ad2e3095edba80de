using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    /// <summary>
    /// A modal dialog that shows a single licensing page, such as an error page, with a Close
    /// button and the buttons the caller asks for.
    /// </summary>
    internal class LicensingDialog : LicensingWizardForm
    {
        /// <summary>
        /// How the caller's buttons are laid out: left of a Close button of the dialog's own, or
        /// in place of it; each of them closes the dialog as well as reaching its handler.
        /// </summary>
        internal enum eLicensingDialogButtonsMode
        {
            eInsertCustomButtonleftOfCloseButton,
            eCloseButtonWithDefaultHandlers
        }

        private readonly CustomisablePage m_cp;
        private readonly EventHandler<EventArgs> m_closeHandler;
        private readonly MessageData m_mdCancel;
        private readonly string m_strTitle;
        private bool m_fHandled = false;

        /// <summary>
        /// The dialog works on a copy of the packet, because the form constructor points the
        /// packet's button handler and form at the dialog, and the wizard that opened it still
        /// needs its own. No mutex is taken, as the wizard that opens the dialog holds it.
        /// </summary>
        internal LicensingDialog(
            LicensingPageBase licPgBase,
            WizardFormParametersPacket wizfrmparampacket,
            eLicensingDialogButtonsMode eldbButtonMode,
            ButtonMask.ButtonBehaviour[] rgbb,
            EventHandler<EventArgs> closeEvtHandler,
            MessageData mdCancel,
            string strTitle)
            : base(new WizardFormParametersPacket(wizfrmparampacket), false, null)
        {
            m_closeHandler = closeEvtHandler;
            m_mdCancel = mdCancel;
            m_strTitle = strTitle;

            // A null entry stands for no button. Each given button reaches its own handler with its
            // own command, and closes the dialog.
            List<ButtonMask.ButtonBehaviour> lstbb = new List<ButtonMask.ButtonBehaviour>();
            foreach (ButtonMask.ButtonBehaviour bb in rgbb)
            {
                if (bb != null)
                {
                    lstbb.Add(new ButtonMask.ButtonBehaviour(bb.Etb, bb.Enabled, bb.Visible, CustomButtonHandler,
                                                             bb.ObjCustomisableDataCmd, bb, bb.Text));
                }
            }
            if (eldbButtonMode == eLicensingDialogButtonsMode.eInsertCustomButtonleftOfCloseButton)
            {
                lstbb.Add(new ButtonMask.ButtonBehaviour(ButtonMask.eTypesOfButton.etbClose, true, CloseButtonHandler, "LicDlgClose"));
            }
            m_cp = new CustomisablePage(ChangeIcon, licPgBase, new ButtonMask(lstbb.ToArray()));

            ClientSize = new System.Drawing.Size(ClientSize.Width, licPgBase.GetHeight() + GetButtonPanelHeight());
            this.FormClosed += LicensingDialog_FormClosed;
            ShowWizard();
        }

        protected override PageHandler PageHandlerConfigure()
        {
            return new PageHandler(new CustomisablePage[] { m_cp });
        }

        protected override string StrGetTitle()
        {
            return m_strTitle;
        }

        /// <summary>
        /// Hands the command on through the MessageData the caller gave, whose source DataBlob
        /// takes the command, so that the prefix the caller chose is put before it.
        /// </summary>
        private static void Forward(EventHandler<EventArgs> handler, MessageData md, object objCmd, EventArgs e)
        {
            ButtonMask.DataBlob db = (ButtonMask.DataBlob)md.m_source;
            db.m_objUserSpecifiedCmd = objCmd;
            md.m_source = db;
            handler(md, e);
        }

        /// <summary>
        /// Setting the result ends the modal loop once the handler has run.
        /// </summary>
        private void CustomButtonHandler(object source, EventArgs e)
        {
            ButtonMask.DataBlob db = (ButtonMask.DataBlob)source;
            ButtonMask.ButtonBehaviour bb = (ButtonMask.ButtonBehaviour)db.m_objUserSpecifiedData;
            m_fHandled = true;
            DialogResult = DialogResult.OK;
            Forward(bb.EvtHandler, (MessageData)bb.ObjCustomisableData, bb.ObjCustomisableDataCmd, e);
        }

        private void CloseButtonHandler(object source, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Closing the dialog other than through one of the caller's buttons, with Close, Esc or
        /// the window's own close box, sends "LicDlgClose".
        /// </summary>
        private void LicensingDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!m_fHandled)
            {
                Forward(m_closeHandler, m_mdCancel, "LicDlgClose", new EventArgs());
            }
        }
    }
}
