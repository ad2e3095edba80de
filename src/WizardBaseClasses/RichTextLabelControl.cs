/*
 * Drops the focus-set message before the base RichTextBox handles it. Any other message goes
 * through unchanged.
 */
using System.Windows.Forms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    class RichTextLabelControl : RichTextBox
    {
       protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x0007: // focus was set
                    return; // discard
            }
            base.WndProc(ref m);
        }     
    }
}
