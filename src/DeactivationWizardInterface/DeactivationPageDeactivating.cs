/*
 * Shows the progress page for deactivating a license, built on the base class's worker thread. On
 * construction and each time the page becomes visible, it fills its labels with resource strings
 * passed through the packet's insert handler. The worker thread calls DoWork, which hands the
 * packet's license and user context to the m_deldwd delegate. A failed attempt swaps in the
 * connection-failed text and blanks the wait label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ZalriLio.Licensing.Client;
using ZalriLio.Licensing.Client.WizardBaseClasses;

namespace ZalriLio.Licensing.Client.DeactivationWizardInterface
{
    internal class DeactivationPageDeactivating : LicensingWorkerThreadPage
    {
        internal DeactivationPageDeactivating(LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket,
                                              LicensingWorkerEventHandler lwevth,
                                              Image imgIcon) : base(wizfrmparampacket, lwevth, imgIcon)
        {
            DoMessages();
        }

        internal override void DoWork()
        {
            // Runs on the background thread, so this call blocks only that thread; licensing
            // exceptions it throws are caught and reported by WorkerThreadFunction in the base
            // class.
            m_wizfrmparampacket.m_deldwd(m_wizfrmparampacket.m_license, m_wizfrmparampacket.m_objUserContext);
        }

        internal override void HandleButtons(LicensingWorkerThreadPage.HandleCancelParams hcp, object source, System.EventArgs e, string strCmd)
        {
            // Only this command string is acted on; any other command reaching this page is
            // ignored.
            if (strCmd == "DeactivationPageDeactivating-Cancel")
            {
                // The thread is aborted before the click is passed on, so the deactivation call is
                // interrupted before the wizard handles the cancel.
                CancelThreadFunc();
                hcp.m_clickHandler(source, e);
            }
        }

        private void DoMessages()
        {
            //set all the text
            LblConnect.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.DEACTIVATION_PAGE_DEACTIVATING_CONNECT);
            LblHeader.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.DEACTIVATION_PAGE_DEACTIVATING_CONNECTING);
            LblPleaseWait.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.DEACTIVATION_PAGE_DEACTIVATING_PLEASE_WAIT);
        }

        internal override void SetFailureMessages()
        {
            LblConnect.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.DEACTIVATION_PAGE_DEACTIVATING_CONNECTION_FAILED_CONNECT);
            LblPleaseWait.Text = "";
        }

        internal override void DoVisibleWork()
        {
            DoMessages();
        }

    } //end of clss
}
