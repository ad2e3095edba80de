using System;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalriLio.Licensing.Client.ServerComms;
using ZalriLio.Licensing.Client.WizardBaseClasses;

namespace ZalriLio.Licensing.Client.DeactivationWizardInterface
{
	/// <summary>
	/// This class generates a deactivation wizard.
	/// </summary>
	internal class DeactivationWizard : LicensingWizardForm
	{
		internal delegate string StrInsertionStringDelegate(object objContext);

		internal class RetrieveDeactivationDataEvent
		{
			private Dictionary<string, IList<Licence.Product>> m_dictSerialNums;

			internal RetrieveDeactivationDataEvent()
			{
				m_dictSerialNums = null;
			}

			internal Dictionary<string, IList<Licence.Product>> DictSerialNums
			{
				get { return m_dictSerialNums; }
				set { m_dictSerialNums = value; }
			}
		}

		internal delegate void RetrieveDeactivationDataEventHandler(object sender, RetrieveDeactivationDataEvent e);

		/// <summary>
		/// Private storage of the serial numbers that need to be deactivated.
		/// </summary>
		private Dictionary<string, IList<Licence.Product>> m_dictSerialNosToDeactivate = null;

		/// <summary>
		/// Class constructor to create this wizard. 
		/// </summary>
		/// <param name="licence">Licence the licence that will be deactivated.</param>
		/// <param name="icon">Icon to use for wizard.</param>
		internal DeactivationWizard(Licence licence, Icon icon)
			: base(licence, ClientResources.ZALRILIO, false, icon)
		{
			Init();
		}

		/// <summary>
		/// Class constructor to create this wizard. 
		/// </summary>
		/// <param name="licence">Licence the licence that will be deactivated.</param>
		/// <param name="deldwd">Delegate to start a thread to do connection.</param>
		/// <param name="delgsnd">Delegate to retrieve a list of serial numbers assigned
		/// to this user account.</param>
		/// <param name="objContext">Context handle passed in by producer.</param>
		/// <param name="icon">Icon to use for wizard.</param>
		internal DeactivationWizard(Licence licence, DeactivationWork deldwd,
			DeactivationGetSerialNumber delgsnd, object objContext, Icon icon)
			: base(deldwd, delgsnd, objContext, licence, ClientResources.ZALRILIO,
				false, icon)
		{
			Init();
		}

		/// <summary>
		/// Common code between two constructors
		/// </summary>
		private void Init()
		{
			// If the base constructor has already set Abort, the wizard is neither wired up nor
			// shown.
			if (DialogResult == DialogResult.Abort) return;

			HelpRequested += DeactivationWizard_HelpRequested;
			ShowWizard();
		}

		/// <summary>
		/// Event handler for when the help button is requested.
		/// </summary>
		/// <param name="sender">Object that created this event.</param>
		/// <param name="hlpevent">Event arguments</param>
		private void DeactivationWizard_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			ButtonHandler(new ButtonMask.DataBlob("HelpRequested", null, sender, null), new EventArgs());
		}

		/// <summary>
		/// Configures which classes of page should be shown, and in which order.
		/// </summary>
		/// <returns>
		/// A page handler holding the pages in order, each with the behaviour of its buttons.
		/// </returns>
		protected override PageHandler PageHandlerConfigure()
		{
			DeactivationPageIntro deactivationPage1 = new DeactivationPageIntro(m_wizfrmparampacket, m_wizfrmparampacket.m_imgIconTrans);
			DeactivationPageDeactivating deactivationPage2 =
				new DeactivationPageDeactivating(
					m_wizfrmparampacket, m_deactivationPage2_DeactivationConnectionEventHandler, m_wizfrmparampacket.m_imgIconTrans);

			// The order of this array must match DeactivationPages, because GotoPage is called
			// with those enum values as indices.
			CustomisablePage[] arrColPages = new[]
			                                 	{
			                                 		new CustomisablePage(
			                                 			ChangeIcon, deactivationPage1, 
			                                 			new ButtonMask(
			                                 				new ButtonMask.ButtonBehaviour(
			                                 					ButtonMask.eTypesOfButton.etbDeactivate, false, ButtonHandler, "DeactivationPageIntro-Next", deactivationPage1),
			                                 				new ButtonMask.ButtonBehaviour(ButtonMask.eTypesOfButton.etbCancel, true, ButtonHandler, "Cancel"))), 
			                                 		new CustomisablePage(
			                                 			ChangeIcon, deactivationPage2, new ButtonMask(new ButtonMask.ButtonBehaviour(ButtonMask.eTypesOfButton.etbDeactivate, false, ButtonHandler, "DeactivationPageDeactivating-Next"))),
			                                 		new CustomisablePage(
			                                 			ChangeIcon, new DeactivationPageDeactivationSuccess(m_wizfrmparampacket, m_deactivationWizard_RetrieveDeactivationDataEventHandler, m_wizfrmparampacket.m_imgIconTrans), new ButtonMask(new ButtonMask.ButtonBehaviour(ButtonMask.eTypesOfButton.etbClose, true, ButtonHandler, "CloseSuccess")))
			                                 	};
			return new PageHandler(arrColPages);
		}

		/// <summary>
		/// Call back event handler when the success page wants to retrieve the serial numbers that were deactivated.
		/// </summary>
		/// <param name="sender">Caller class - not used in this context.</param>
		/// <param name="e">Container containing serial numbers to retrieve.</param>
		private void m_deactivationWizard_RetrieveDeactivationDataEventHandler(object sender, RetrieveDeactivationDataEvent e)
		{
			// This hands over the dictionary filled when leaving the intro page; it stays null if
			// that step never ran.
			e.DictSerialNums = m_dictSerialNosToDeactivate;
		}

		/// <summary>
		/// Call back event handler when the message board (deactivating) wants to return the result of deactivation trial.
		/// </summary>
		/// <remarks>
		/// Don't get confused by the name 'DeactivationPage2'. This event handler is activated when the
		/// connect request to initiate a deactivation is started by the 'DeactivationPage2' page.
		/// </remarks>
		/// <param name="sender">Caller class.</param>
		/// <param name="e">Container containing connection status and any errors.</param>
		private void m_deactivationPage2_DeactivationConnectionEventHandler(object sender, LicensingWorkerThreadPage.LicensingWorkerEvent e)
		{
			if (m_ph != null)
			{
				// A close request is sent to the pages as a Cancel; otherwise the error text is
				// stored before the result is sent, so the error page can read it.
				if (e.CloseLicensingWizard)
				{
					m_ph.SendMessageToComponents(ButtonMask.eTypesOfButton.etbCancel, null);
				}
				else
				{
					m_wizfrmparampacket.m_strErrorMessage = e.ErrorMessage;
					m_ph.SendMessageToComponents(ButtonMask.eTypesOfButton.etbDeactivate, e.ConnectionSuccess);
				}
			}
		}

		/// <summary>
		/// Returns a string to insert into the deactivation success page.
		/// </summary>
		/// <param name="objContext">Context provided by configuration settings.</param>
		/// <returns>Insertion string to use in datablobs.</returns>
		internal static string StrGetSerialNumbers(object objContext)
		{
			RetrieveDeactivationDataEvent retDataEvent = (RetrieveDeactivationDataEvent)objContext;
			StringBuilder serialNums = new StringBuilder("");

			int i = 0;
			foreach (string strSerialNum in retDataEvent.DictSerialNums.Keys)
			{
				serialNums.Append(strSerialNum);
				// Items are joined by SEPARATOR, except the last two, which are joined by
				// PENULTIMATE_ITEM_SEPARATOR. For three serials this gives "A" SEPARATOR "B"
				// PENULTIMATE_ITEM_SEPARATOR "C"; for one serial there is no separator.
				if (i < retDataEvent.DictSerialNums.Keys.Count - 2)
					serialNums.Append(ClientResources.SEPARATOR);
				else if (i < retDataEvent.DictSerialNums.Keys.Count - 1) serialNums.Append(ClientResources.PENULTIMATE_ITEM_SEPARATOR);
				++i;
			}

			return serialNums.ToString();
		}

		/// <summary>
		/// Returns the title of the LicensingWizardForm.
		/// </summary>
		/// <returns>String containing title of the LicensingWizardForm.</returns>
		protected override string StrGetTitle()
		{
			return ClientResources.DEACTIVATION_WIZARD_TITLE;
		}

		/// <summary>
		/// Processes events produced by the buttons.
		/// </summary>
		/// <param name="source">Can be of 1 type: a DataBlob defining where, why and what buttons do.</param>
		/// <param name="e">Additional information required to complete the request.</param>
		internal void ButtonHandler(object source, EventArgs e)
		{
			if (source is ButtonMask.DataBlob)
			{
				ButtonMask.DataBlob objDataBlob = (ButtonMask.DataBlob)source;

			    switch (objDataBlob.m_objUserSpecifiedCmd as string)
			    {
			        case "HelpRequested":
			            Process.Start("http://www.vendor.example/Products/Licensing/v_2/DeactivationHelp");
			            break;

			        case "DeactivationPageIntro-Next":
			            if (objDataBlob.m_objUserSpecifiedData != null && objDataBlob.m_objUserSpecifiedData is DeactivationPageIntro)
			            {
			                // A new dictionary is made on each pass, so going back from the error
			                // page and choosing again does not reuse the earlier one; it is also
			                // shared through m_pObj with the deactivating page.
			                m_dictSerialNosToDeactivate = new Dictionary<string, IList<Licence.Product>>();
			                ((DeactivationPageIntro) objDataBlob.m_objUserSpecifiedData).GetSerialNosToDeactivate(m_dictSerialNosToDeactivate);
			                m_wizfrmparampacket.m_pObj = m_dictSerialNosToDeactivate;
			                objDataBlob.m_pc.GotoPage((int) DeactivationPages.eDeactivationPageDeactivating);
			            }
			            break;

			        case "DeactivationPageDeactivating-Next":
			            if (objDataBlob.m_objUserSpecifiedData != null && objDataBlob.m_objUserSpecifiedData is bool)
			            {
			                // The bool comes from the deactivating page's ConnectionSuccess; false
			                // sends the user to an error page whose close command has the prefix
			                // "ad-".
			                if ((bool) objDataBlob.m_objUserSpecifiedData)
			                {
			                    objDataBlob.m_pc.GotoPage((int) DeactivationPages.eDeactivationPageDeactivationSuccess);
			                }
			                else
			                {
			                    DisplayErrorPage(source, "ad-", e, ButtonMask.eTypesOfButton.etbInvalid, "", ButtonHandler);
			                }
			            }
			            break;

			        case "ad-LicDlgClose":
			            // Closing the error page returns the user to the intro page to try again.
			            objDataBlob.m_pc.GotoPage((int) DeactivationPages.eDeactivationPageIntro);
			            break;

			        case "DeactivationPageDeactivating-Cancel":
			        case "Cancel":
			            // The serial number is cleared on cancel only when the licence is not
			            // activated, so cancelling never unbinds an active licence.
			            if (!m_wizfrmparampacket.m_license.Activated)
			            {
			                m_wizfrmparampacket.m_license.SerialNumber = "";
			            }
			            Close();
			            // Need to do this because DeactivationPageDeactivating might not close after last network operation.
			            m_wizfrmparampacket.ReleaseMutex();
			            break;

			        case "CloseSuccess":
			            // After a successful deactivation the serial number is always cleared, and
			            // OK tells the caller it worked.
			            m_wizfrmparampacket.m_license.SerialNumber = "";
			            DialogResult = DialogResult.OK;
			            Close();
			            // Need to do this because DeactivationPageDeactivating might not close after last network operation.
			            m_wizfrmparampacket.ReleaseMutex();
			            break;
			    }
			}
		}

		/// <summary>
		/// Indices of the pages of the wizard, in the order they are shown.
		/// </summary>
		internal enum DeactivationPages
		{
			eDeactivationPageIntro,
			eDeactivationPageDeactivating,
			eDeactivationPageDeactivationSuccess
		}
	}
}
