/*
 * Runs the activation call on the worker thread and shows its progress text. The constructor sets
 * the normal activation wording. DoVisibleWork then picks between that wording and the
 * trial-extension wording, based on the license. DoWork passes the packet's license and user
 * context to the packet's ActivationWork. On failure, only the connect line and the wait prompt
 * change.
 */
using System;
using System.Drawing;

using ZalriLio.Licensing.Client.WizardBaseClasses;

namespace ZalriLio.Licensing.Client.ActivationWizardInterface
{
	/// <summary>
	/// Summary description for ActivationPageActivating.
	/// </summary>
	internal class ActivationPageActivating : LicensingWorkerThreadPage
	{
		#region methods

        internal ActivationPageActivating(LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket, LicensingWorkerThreadPage.LicensingWorkerEventHandler lwevth, Image imgIcon)
			: base (wizfrmparampacket, lwevth, imgIcon)
		{
			// This wording is a default. DoVisibleWork chooses again from the license when the
			// page becomes visible.
			DoMessages(false);
		}

		internal override void DoWork()
		{
                m_wizfrmparampacket.ActivationWork(m_wizfrmparampacket.m_license, m_wizfrmparampacket.m_objUserContext);
		}

		internal override void HandleButtons(LicensingWorkerThreadPage.HandleCancelParams hcp, System.Object source, EventArgs e, string strCmd)
		{
            // This page acts on only this command string and ignores any other.
            if (strCmd == "ActivationPageActivating-Cancel")
            {
                // The cancel request is made before the click is passed on to the shared handler.
                CancelThreadFunc();
                hcp.m_clickHandler(source, e);
            }
		}

		private void DoMessages(Boolean fTrialExtension)
		{
			if (fTrialExtension)
			{
				LblConnect.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_ACTIVATING_TRIAL_EXTENSION);
				LblHeader.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_ACTIVATING_TRIAL_EXTENDING);
			}
			else
			{
				LblConnect.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_ACTIVATING_CONNECT);
				LblHeader.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_ACTIVATING_CONNECTING);
			}

			LblPleaseWait.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_ACTIVATING_PLEASE_WAIT);
		}

		internal override void SetFailureMessages()
		{
			LblConnect.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.ACTIVATION_PAGE_ACTIVATING_CONNECTION_FAILED_CONNECT);
			// The wait prompt is cleared because nothing is pending after a failure. The header
			// keeps its earlier text.
			LblPleaseWait.Text = "";
		}

		internal override void DoVisibleWork()
		{
			DoMessages(m_wizfrmparampacket.m_license.IsExtensionRequestLicense());
		}

		#endregion
	}
}
