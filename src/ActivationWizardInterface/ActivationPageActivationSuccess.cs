/*
 * Fills the success page shown after an activation with the activated products and picks its lead
 * sentence. The base success page calls PopulateListView each time the page becomes visible. This
 * override lists the persisted products. It then chooses one of four resource strings from two
 * facts: whether any listed product counts as a trial, and whether the licence holds more than one
 * product. The trial strings get the trial day count formatted in.
 */
using System;
using System.Windows.Forms;
using ZalriLio.Licensing.Client;
using ZalriLio.Licensing.Client.WizardBaseClasses;

namespace ZalriLio.Licensing.Client.ActivationWizardInterface
{
    internal class ActivationPageActivationSuccess : LicensingPageSuccess
    {
        #region Other class stuff

        /// <summary>
        /// Sets the header from a resource with inserts applied, tints the list's blob green-yellow
        /// and empties the comment row, which this page leaves blank.
        /// </summary>
        internal ActivationPageActivationSuccess( LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket, System.Drawing.Image imgIcon ) : base( wizfrmparampacket, imgIcon )
        {
            LblHeader.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts( ClientResources.ACTIVATION_PAGE_ACTIVATION_SUCCESS_TITLE );
            ListView.ColorBlob = System.Drawing.Color.GreenYellow;
            RtlActionComment.Text = "";
        }

        protected override void PopulateListView()
        {
            // Cleared first because this runs on every showing; without it each return to the page
            // would append the same products again.
            ListView.Items.Clear();
            // Counts every entry in ProductsActivated, including ones skipped below as not
            // persisted, so two entries with one unpersisted still give the plural wording.
            bool fMultiple = m_wizfrmparampacket.m_license.ProductsActivated.Count > 1;
            bool fTrialActivated = false;

            if( m_wizfrmparampacket.m_license.ProductsActivated != null )
            {
                if( m_wizfrmparampacket.m_license.IsActivated() )
                {
                    foreach( Licence.Product p in m_wizfrmparampacket.m_license.ProductsActivated )
                    {
                        if( p.Persisted == false )
                        {
                            continue;
                        }

                        // In the activated branch, only a product whose edition is exactly the
                        // lowercase string "evaluation" switches the page to the trial wording.
                        if( p.Edition == "evaluation" )
                        {
                            fTrialActivated = true;
                        }

                        ListView.Items.Add( "     " + p );
                    }
                }
                else if( m_wizfrmparampacket.m_license.IsExtended() || m_wizfrmparampacket.m_license.IsTrialExtension() )
                {
                    // For an extended licence or a trial extension, any persisted product listed
                    // switches the page to the trial wording.
                    foreach( Licence.Product p in m_wizfrmparampacket.m_license.ProductsActivated )
                    {
                        if( p.Persisted == false )
                        {
                            continue;
                        }

                        ListView.Items.Add( "     " + p );
                        fTrialActivated = true;
                    }
                }
            }

            if( fTrialActivated )
            {
                if( fMultiple )
                    RtlActionProducts.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts( String.Format(
                        ClientResources.ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_TRIAL_PLURAL,
                        m_wizfrmparampacket.m_license.NumberOfDaysInTrial )  );
                else
                    RtlActionProducts.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts( String.Format(
                        ClientResources.ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_TRIAL_SINGULAR,
                        m_wizfrmparampacket.m_license.NumberOfDaysInTrial ) );
            }
            else
            {
                if( fMultiple )
                    RtlActionProducts.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts( ClientResources.ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_PLURAL );
                else
                    RtlActionProducts.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts( ClientResources.ACTIVATION_PAGE_ACTIVATION_SUCCESS_PRODUCTS_ACTIVATED_SINGULAR );
            }
        }

        #endregion
    }
}
