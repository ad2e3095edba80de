/*
 * Groups the icon, titles, description, help text and manual-button flag for one error dialog.
 */
using System.Drawing;

namespace ZalriLio.Licensing.Client.ServerComms
{
    internal struct sErrorMessage
    {
        internal Image m_imgIcon;
        internal string m_strTitle;
        internal string m_strDialogTitle;
        internal string m_strDescription;
        internal string m_strHelp;
        internal bool m_fShowManualButton;
    }
}
