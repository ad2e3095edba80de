/*
 * These tests drive the activation and deactivation wizards as forms. They show each wizard, find
 * its current page and controls by walking the visible control tree, click buttons, and pump
 * messages until the wizard moves on. The activation test enters the extension phrase and checks
 * that the trial is saved as extended. The deactivation test checks that the intro page lists a
 * registered serial with its product.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using ZalriLio.Licensing.Client;
using ZalriLio.Licensing.Client.ActivationWizardInterface;
using ZalriLio.Licensing.Client.DeactivationWizardInterface;
using ZalriLio.Licensing.Client.WizardBaseClasses;
using Xunit;

namespace Deactivation.Tests
{
    /// <summary>
    /// The wizards need a display: the README's test command gives them one with Xvfb.
    /// </summary>
    public class WizardTests : TestHost
    {
        [Fact]
        public void TheActivationWizardExtendsTheTrial()
        {
            Licence lic = InstallAndStart();
            using (ActivationWizard wizard = new ActivationWizard(lic, null))
            {
                wizard.Show();
                Assert.IsType<ActivationPageIntro>(Find<LicensingPageBase>(wizard));
                // The first visible text box on the intro page takes the extension phrase.
                Find<TextBox>(wizard).Text = Licensing.I_NEED_MORE_TIME;
                Button(wizard, ClientResources.BUTTON_TEXT_ACTIVATE).PerformClick();

                Stopwatch watch = Stopwatch.StartNew();
                // DoEvents handles pending messages so the wizard can reach its success page. The
                // 30-second cap keeps a stuck wizard from hanging the test, which then fails on
                // the assert that follows.
                while (!(Find<LicensingPageBase>(wizard) is ActivationPageActivationSuccess) && watch.Elapsed.TotalSeconds < 30)
                {
                    Application.DoEvents();
                }
                Assert.IsType<ActivationPageActivationSuccess>(Find<LicensingPageBase>(wizard));
                Button(wizard, ClientResources.BUTTON_TEXT_CLOSE).PerformClick();
                // Closing from the success page sets the dialog result to OK.
                Assert.Equal(DialogResult.OK, wizard.DialogResult);
            }
            Assert.True(Licence.GetLicence(ProductCode, Product, 1, 0, Location).Extended);
        }

        [Fact]
        public void TheDeactivationWizardListsTheRegisteredSerialNumber()
        {
            string serial = Serial("123-456-123456");
            RegisterSerial(Product, "1.0", serial);
            // The wizard gets a blank Licence; the serial it lists comes from the registration
            // above.
            using (DeactivationWizard wizard = new DeactivationWizard(new Licence(), null))
            {
                wizard.Show();
                Dictionary<string, IList<Licence.Product>> dict = new Dictionary<string, IList<Licence.Product>>();
                ((DeactivationPageIntro)Find<LicensingPageBase>(wizard)).GetSerialNosToDeactivate(dict);
                Assert.Equal(new[] { serial }, dict.Keys);
                Assert.Equal(Product, dict[serial][0].ProductName);
                wizard.Close();
            }
        }

        /// <summary>
        /// The first visible control of the type, depth first.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                // Hidden children are skipped along with everything under them, so pages that are
                // not shown never match.
                if (!child.Visible)
                {
                    continue;
                }
                // A child of the wanted type is returned; otherwise its own children are searched.
                T found = child as T ?? Find<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static Button Button(Control parent, string strText)
        {
            foreach (Control child in parent.Controls)
            {
                // Only the button itself must be visible, and its text is compared after trimming.
                // Other controls are searched even when hidden.
                Button found = child is Button && child.Visible && child.Text.Trim() == strText ? (Button)child : Button(child, strText);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
