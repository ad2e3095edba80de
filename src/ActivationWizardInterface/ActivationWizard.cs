using System;

using System.Drawing;
using System.Windows.Forms;
using ZalriLio.Licensing.Client.WizardBaseClasses;

namespace ZalriLio.Licensing.Client.ActivationWizardInterface
{
	/// <summary>
	/// The activation wizard UI.
	/// </summary>
	internal class ActivationWizard : LicensingWizardForm
	{
        /// <summary>
        /// The activation pages
        /// </summary>
		internal enum ActivationPages
		{
			/// <summary>
			/// The enum values are used as page indices in GotoPage, so their order must match the
			/// order of the pages in the array built by PageHandlerConfigure.
			/// </summary>
			eActivationPageIntro = 0,
			eActivationPageActivating,
			eActivationPageManualActivation,
			eActivationPageActivationSuccess,
		};

		
		#region     Events, Delegates

        /// <summary>
        /// Delegate for when the registry is missing
        /// </summary>
		internal delegate void RegistryMissingEventHandler();

		#endregion  // Events, Delegates

		#region     Construction, Destruction

        /// <summary>
        /// Initializes a new instance of the ActivationWizard class.
        /// </summary>
        /// <param name="licence">The licence to activate.</param>
        /// <param name="icon">The icon to show in the wizard.</param>
		/// <remarks>
		/// This wizard constructor is to be used when activating and no delegate has been
		/// provided to accept the .lic file that has been retrieved automatically from the server.
		/// </remarks>
		internal ActivationWizard(Licence licence, Icon icon)
			: base(licence, licence.DisplayProductName, true, icon)
		{
			Init();
		}

		// The following constructor is to be used when activating and a delegate containing code
		// to accept the .lic file that has been retrieved automatically from the server is provided.
        /// <summary>
        /// Initializes a new instance of the ActivationWizard class.
        /// </summary>
        /// <param name="licence">The licence to activate.</param>
        /// <param name="delafx">Delegate for activating from an xml template.</param>
        /// <param name="objContext">The context to call the delegate within.</param>
        /// <param name="icon">The icon to show in the wizard.</param>
		internal ActivationWizard(Licence licence, ActivateFromXml delafx, object objContext, Icon icon)
			: base(delafx, objContext, licence, licence.DisplayProductName, true, icon)
		{
			Init();
		}
		
        /// <summary>
        /// Initialises the ActivationWizard.
        /// </summary>
		private void Init()
		{
			// Abort early if registry setup fails
			if (DialogResult == DialogResult.Abort)
				return;

			// Help is hooked up before ShowWizard runs, so a help request made while the wizard is
			// shown goes to ButtonHandler.
			this.HelpRequested += new HelpEventHandler(ActivationWizard_HelpRequested);

			ShowWizard();
		}
		#endregion  // Construction, Destruction

		#region     Configure Pages

        /// <summary>
        /// Configures the pages in the activation wizard.
        /// </summary>
		protected override LicensingWizardForm.PageHandler PageHandlerConfigure()
		{
            // The activating page reports its result through this handler, which forwards it as an
            // Activate button message.
            ActivationPageActivating activationPage2 = new ActivationPageActivating(m_wizfrmparampacket,
                new LicensingWorkerThreadPage.LicensingWorkerEventHandler(m_activationPage2_ActivationConnectionEventHandler),
                m_wizfrmparampacket.m_imgIconTrans);
            // A missing registry on the manual page is handled the same way as pressing Cancel.
            ActivationPageManualActivation activationPageManual = new ActivationPageManualActivation(m_wizfrmparampacket,
                                    new RegistryMissingEventHandler(m_activationPageManualActivation_RegistryMissingEventHandler),
                                    m_wizfrmparampacket.m_imgIconTrans); 

            // The order of these pages must match ActivationPages, because GotoPage is given the
            // enum value cast to int.
            LicensingWizardForm.CustomisablePage[] acp =
            {
                (new LicensingWizardForm.CustomisablePage(
                        new EventHandler<LicensingWizardForm.IconChangeEventArgs>(ChangeIcon),
						new ActivationPageIntro(m_wizfrmparampacket, m_wizfrmparampacket.m_imgIconTrans),
                        new ButtonMask(
									new ButtonMask.ButtonBehaviour(   ButtonMask.eTypesOfButton.etbActivateManually, true, false,
                                                                        new EventHandler<EventArgs>(ButtonHandler), "ActivationPageIntro-ActivateManually", null),						  
									new ButtonMask.ButtonBehaviour(   ButtonMask.eTypesOfButton.etbActivate, false,
																		new EventHandler<EventArgs>(ButtonHandler), "ActivationPageIntro-Next"),
                                    new ButtonMask.ButtonBehaviour(   ButtonMask.eTypesOfButton.etbCancel, true,
                                                                        new EventHandler<EventArgs>(ButtonHandler), "Cancel")))),

				(new LicensingWizardForm.CustomisablePage(
						new EventHandler<LicensingWizardForm.IconChangeEventArgs>(ChangeIcon),
                        activationPage2,
						new ButtonMask(
									new ButtonMask.ButtonBehaviour(	ButtonMask.eTypesOfButton.etbActivate, false,
																		new EventHandler<EventArgs>(ButtonHandler), "ActivationPageActivating-Next"),
                                    new ButtonMask.ButtonBehaviour(	ButtonMask.eTypesOfButton.etbCancel, true,
																		new EventHandler<EventArgs>(activationPage2.CancelButtonHandler), "ActivationPageActivating-Cancel", new LicensingWorkerThreadPage.HandleCancelParams(new EventHandler<EventArgs>(ButtonHandler), activationPage2))))),

				(new LicensingWizardForm.CustomisablePage(
						new EventHandler<LicensingWizardForm.IconChangeEventArgs>(ChangeIcon),
						activationPageManual,
						new ButtonMask(
									new ButtonMask.ButtonBehaviour(   ButtonMask.eTypesOfButton.etbPrevious,true,
																		new EventHandler<EventArgs>(ButtonHandler), "ActivationPageManualActivation-Previous"),
									new ButtonMask.ButtonBehaviour(   ButtonMask.eTypesOfButton.etbFinish,false,
																		new EventHandler<EventArgs>(ActivationPageManualActivation.NextButtonHandler), "ActivationPageManualActivation-Next", new ActivationPageManualActivation.HandleNextParams(new EventHandler<EventArgs>(ButtonHandler), activationPageManual)),
                                    new ButtonMask.ButtonBehaviour(   ButtonMask.eTypesOfButton.etbCancel,true,
                                                                        new EventHandler<EventArgs>(ButtonHandler), "ActivationPageManualActivation-Cancel")))),


                (new LicensingWizardForm.CustomisablePage(
						new EventHandler<LicensingWizardForm.IconChangeEventArgs>(ChangeIcon),
						new ActivationPageActivationSuccess(m_wizfrmparampacket, m_wizfrmparampacket.m_imgIconTrans),
						new ButtonMask(
                                    new ButtonMask.ButtonBehaviour(   ButtonMask.eTypesOfButton.etbClose,true,
                                                                        new EventHandler<EventArgs>(ButtonHandler), "CloseSuccess")))),

			};

			// The handler takes ownership of the pages in the order given.
			return new PageHandler(acp);
		}

        /// <summary>
        /// Gets the title of the activation wizard.
        /// </summary>
        protected override string StrGetTitle()
        {
            return ClientResources.ACTIVATION_WIZARD_TITLE;
        }

        /// <summary>
        /// This is raised by the manual activation page when the registry is missing.
        /// </summary>
        private void m_activationPageManualActivation_RegistryMissingEventHandler()
        {
            // Messages are dropped while no page handler is set.
            if (m_ph != null)
                m_ph.SendMessageToComponents(ButtonMask.eTypesOfButton.etbCancel, null);
        }

        /// <summary>
        /// The worker event either closes the wizard or reports whether the connection succeeded.
        /// </summary>
        private void m_activationPage2_ActivationConnectionEventHandler(object sender, LicensingWorkerThreadPage.LicensingWorkerEvent e)
        {
            if (m_ph != null)
            {
                // When the worker asks to close the wizard, the Cancel path runs, which also
                // clears the serial number.
                if (e.CloseLicensingWizard)
                {
                    m_ph.SendMessageToComponents(ButtonMask.eTypesOfButton.etbCancel, null);
                }
                else
                {
                    // The error message is stored before the message is sent, so the error page
                    // shown for a failed connection can read it.
                    m_wizfrmparampacket.m_strErrorMessage = e.ErrorMessage;
                    // The connection result is passed as the button's data, so ButtonHandler's
                    // "ActivationPageActivating-Next" case gets a bool that picks between the
                    // success page and the error page.
                    m_ph.SendMessageToComponents(ButtonMask.eTypesOfButton.etbActivate, e.ConnectionSuccess);
                }
            }
        }
        #endregion  // Configure Pages

        #region     Helpers

        private void ActivationWizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // Help requests go through ButtonHandler under the "HelpRequested" command, like
            // button presses do.
            ButtonHandler(new ButtonMask.DataBlob("HelpRequested", null, sender, null), new EventArgs());
        }

        /// <summary>
        /// Handle the button being pressed.
        /// </summary>
        /// <param name="source">The source of the button being pressed.</param>
        /// <param name="e">The event args of the buttons being pressed.</param>
        internal void ButtonHandler(object source, EventArgs e)
        {
            // Only DataBlob sources carry a command, and any other source is ignored.
            if (source is ButtonMask.DataBlob)
            {
                ButtonMask.DataBlob db = (ButtonMask.DataBlob)source;
                switch (db.m_objUserSpecifiedCmd as string)
                {
                    case "HelpRequested":
                        // This opens the activation help page with the system's default handler
                        // for the address.
                        System.Diagnostics.Process.Start("http://www.licensing.example/Products/Licensing/v_2/ActivationHelp");
                        break;
                    case "ActivationPageIntro-Next":
                        // If "Next" was pressed on the Intro page, then go to "activating" page
                        db.m_pc.GotoPage((int)ActivationPages.eActivationPageActivating);
                        break;
                    case "ActivationPageIntro-ActivateManually":
                        db.m_pc.GotoPage((int)ActivationPages.eActivationPageManualActivation);
                        break;
                    case "ActivationPageActivating-Next":
                        // If the data is not a bool, the wizard stays on the current page.
                        if (db.m_objUserSpecifiedData is bool)
                        {
                            if ((bool)db.m_objUserSpecifiedData)
                            {
                                db.m_pc.GotoPage((int)ActivationPages.eActivationPageActivationSuccess);
                            }
                            else
                            {
                                // Will return to start page, error message will say click Next to try again.
                                // If the Licence is a request for extending a Licence, then there is no manual activation process,
                                // so do not give any button to click
                                if (m_wizfrmparampacket.m_license.IsExtensionRequestLicense())
                                {
                                    // The "aa-" prefix is put in front of the error page's
                                    // commands, which is why "aa-ActivateManually" and
                                    // "aa-LicDlgClose" are handled below.
                                    DisplayErrorPage(source, "aa-", e, ButtonMask.eTypesOfButton.etbInvalid, "", new LicensingWizardForm.ButtonHandlerDelegate(ButtonHandler));
                                }
                                else
                                {
                                    // On a failed online attempt, the error page offers a way into
                                    // manual activation.
                                    DisplayErrorPage(source, "aa-", e, ButtonMask.eTypesOfButton.etbActivateManually, "ActivateManually", new LicensingWizardForm.ButtonHandlerDelegate(ButtonHandler));
                                }
                            }
                        }
                        break;
                    case "aa-ActivateManually":
                        db.m_pc.GotoPage((int)ActivationPages.eActivationPageManualActivation);
                        break;
                    case "aa-LicDlgClose":
                        // Closing the online error page returns the user to the intro page so they
                        // can try again.
                        db.m_pc.GotoPage((int)ActivationPages.eActivationPageIntro);
                        break;
                    case "ma-ActivateManually":
                        db.m_pc.GotoPage((int)ActivationPages.eActivationPageManualActivation);
                        break;
                    case "ma-LicDlgClose":
                        break;
                    case "ActivationPageManualActivation-Previous":
                        db.m_pc.GotoPage((int)ActivationPages.eActivationPageIntro);
                        // The manual button is shown again when the user returns to the intro
                        // page.
                        m_ph.ShowButton(ButtonMask.eTypesOfButton.etbActivateManually);
                        break;
                    case "ActivationPageManualActivation-Next":
                        if (db.m_objUserSpecifiedData is bool)
                        {
                            if ((bool)db.m_objUserSpecifiedData)
                            {
                                db.m_pc.GotoPage((int)ActivationPages.eActivationPageActivationSuccess);
                            }
                            else
                            {
                                // The "ma-" prefix marks error pages raised from manual
                                // activation, and no extra button is offered on them.
                                DisplayErrorPage(source, "ma-", e, ButtonMask.eTypesOfButton.etbInvalid, "", new LicensingWizardForm.ButtonHandlerDelegate(ButtonHandler));
                            }
                        }
                        break;
                    case "ActivationPageManualActivation-Cancel":
                    case "ActivationPageActivating-Cancel":
                    case "Cancel":
                    // An "INVALID" command is treated the same as Cancel.
                    case "INVALID":
                        //Blank out serial number in registry so that activation wizard will appear next
                        //time app is run
                        m_wizfrmparampacket.m_license.SerialNumber = "";
                        // On every cancel path the wizard closes and the mutex held by the
                        // parameter packet is released.
                        Close();
                        m_wizfrmparampacket.ReleaseMutex();
                        break;
                    case "CloseSuccess":
                        // DialogResult is set to OK only here, so a caller can tell a successful
                        // activation apart from a cancel.
                        DialogResult = DialogResult.OK;
                        Close();
                        m_wizfrmparampacket.ReleaseMutex();
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion //Helpers
    }
}
