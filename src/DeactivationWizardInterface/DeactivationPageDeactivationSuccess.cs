/*
 * Shows the final deactivation page. When the page becomes visible, it pulls the deactivated
 * serial number and its products from the wizard through the retrieve-data event. It fills the
 * header from the shared data inserts, then writes singular or plural product text and the
 * remaining-licences comment into rich-text labels. PopulateListView, overridden from the base
 * page, lists the products of the first serial key, one indented row each.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZalriLio.Licensing.Client;

namespace ZalriLio.Licensing.Client.DeactivationWizardInterface
{
	// User has deactivated some License Keys
	internal class DeactivationPageDeactivationSuccess : WizardBaseClasses.LicensingPageSuccess
	{
		/// <summary>
		/// Handler supplied at construction. Each raise fills a fresh RetrieveDeactivationDataEvent
		/// with the serial-to-products dictionary.
		/// </summary>
		internal event DeactivationWizard.RetrieveDeactivationDataEventHandler m_retrieveDataHandler;

		private readonly WizardBaseClasses.DataInserts m_dataInserts = null;

		internal DeactivationPageDeactivationSuccess(WizardBaseClasses.LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket,
			DeactivationWizard.RetrieveDeactivationDataEventHandler acevth, System.Drawing.Image imgIcon)
			: base(wizfrmparampacket, imgIcon)
		{
			m_dataInserts = wizfrmparampacket.m_dataInserts;
			this.m_retrieveDataHandler += acevth;
			this.VisibleChanged += DeactivationPageDeactivationSuccessful_VisibleChanged;
			// Starting hidden means the VisibleChanged handler does its work only when the wizard
			// later shows this page.
			this.Visible = false;

			ListView.ColorBlob = System.Drawing.Color.Red;
		}

		protected override void PopulateListView()
		{
			this.ListView.Items.Clear();
			DeactivationWizard.RetrieveDeactivationDataEvent ardevent = new DeactivationWizard.RetrieveDeactivationDataEvent();
			this.m_retrieveDataHandler(this, ardevent);
			// only ever one key in the dictionary just now
			Debug.Assert(ardevent.DictSerialNums.Keys.Count == 1);
			string sSerialKey = "";
			// Only the first key is read. The assert above flags any other count, but only in
			// debug builds.
			foreach (string current in ardevent.DictSerialNums.Keys)
			{
				sSerialKey = current;
				break;
			}
			IList<Licence.Product> listInnerProductList;
			if (ardevent.DictSerialNums.TryGetValue(sSerialKey, out listInnerProductList))
			{
				foreach (Licence.Product product in listInnerProductList)
				{
					// Five leading spaces indent each row; the text comes from the product's
					// ToString.
					this.ListView.Items.Add("     " + product);
				}
			}
			this.RtlActionComment.Visible = true;
		}

		// Use the supplied delegate to get the serial number information from the DeactivationWizard.
		// Then use the DataInserts to add this to the label and present it to the user.
		private void DeactivationPageDeactivationSuccessful_VisibleChanged(object sender, EventArgs e)
		{
			if (this.m_retrieveDataHandler != null && this.Visible)
			{
				DeactivationWizard.RetrieveDeactivationDataEvent ardevent = new DeactivationWizard.RetrieveDeactivationDataEvent();
				this.m_retrieveDataHandler(this, ardevent);
				// insert number of serial numbers deactivated into base label
				LblHeader.Text = m_dataInserts.HandleInserts(ClientResources.DEACTIVATION_PAGE_SUCCESS_TITLE);

				// Adds a {SERIAL_NUMBER} insert, filled by StrGetSerialNumbers from this event, on
				// top of the wizard's shared inserts.
				WizardBaseClasses.DataInserts dis = new WizardBaseClasses.DataInserts(m_dataInserts, ardevent);
				dis.Add("{SERIAL_NUMBER}", new DeactivationWizard.StrInsertionStringDelegate(DeactivationWizard.StrGetSerialNumbers));
				WizardBaseClasses.RichTextLabel rtlTemp;
				// Output list of deactivated products
				if (ardevent.DictSerialNums != null)
				{
					rtlTemp = RtlActionProducts;
					Debug.Assert(ardevent.DictSerialNums.Keys.Count == 1);
					string sSerialKey = "";
					foreach (string current in ardevent.DictSerialNums.Keys)
					{
						sSerialKey = current;
						break;
					}
					IList<Licence.Product> listInnerProductList;
					if (ardevent.DictSerialNums.TryGetValue(sSerialKey, out listInnerProductList))
					{
						// Exactly one product picks the singular text; zero or several pick the
						// plural, so 3 products gives the plural.
						if (listInnerProductList.Count == 1)
						{
							dis.HandleRTLLabel(ClientResources.DEACTIVATION_PAGE_SUCCESS_SERIAL_NUMBER_DEACTIVATED_SINGULAR, ref rtlTemp);
						}
						else
						{
							dis.HandleRTLLabel(ClientResources.DEACTIVATION_PAGE_SUCCESS_SERIAL_NUMBER_DEACTIVATED_PLURAL, ref rtlTemp);
						}
					}
					else
					{
						// Hides the products label when the key has no product list.
						rtlTemp.Visible = false;
					}
				}
				// Output list of remaining licenses
				rtlTemp = this.RtlActionComment;
				dis.HandleRTLLabel(ClientResources.DEACTIVATION_PAGE_SUCCESS_LICENSES_REMAINING, ref rtlTemp);
			}
		}
	}
}
