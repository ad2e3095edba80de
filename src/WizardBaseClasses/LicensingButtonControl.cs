/*
 * Keeps the nine designer buttons in a list whose index equals the button type number, so index 0
 * is m_btn1 and index 8 is m_btn9, and grows that list on demand with extra buttons for
 * user-defined types. Callers read buttons through ButtonGetI and NumButtons, while ButtonGetUser
 * creates a styled button the first time a user slot is asked for. ResetSize puts the control back
 * to the size it had right after InitializeComponent.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    internal partial class LicensingButtonControl : UserControl
    {
        /// <summary>
        /// Slot n holds the button for type value n; slots past 8 are user buttons and may still be
        /// null placeholders.
        /// </summary>
        List<Button> m_lstButtons;
        System.Drawing.Size m_sizeSaved;
        internal LicensingButtonControl()
        {
            this.InitializeComponent();

            this.m_lstButtons = new List<Button>( 10 );
            this.m_lstButtons.Add( m_btn1 );
            this.m_lstButtons.Add( m_btn2 );
            this.m_lstButtons.Add( m_btn3 );
            this.m_lstButtons.Add( m_btn4 );
            this.m_lstButtons.Add( m_btn5 );
            this.m_lstButtons.Add( m_btn6 );
            this.m_lstButtons.Add( m_btn7 );
            this.m_lstButtons.Add( m_btn8 );
            this.m_lstButtons.Add( m_btn9 );

            // Taken after InitializeComponent, so ResetSize restores the designer size even after
            // auto-sized buttons have changed it.
            m_sizeSaved = this.Size;
        }


        /// <summary>
        /// Returns null both outside the range and for a placeholder slot not yet filled, so
        /// callers test for null.
        /// </summary>
        internal Button ButtonGetI(int i)
        {
            if (i >= 0 && i < m_lstButtons.Count)
                return m_lstButtons[i];

            return null;
        }

        internal int NumButtons()
        {
            return m_lstButtons.Count;
        }

        internal void ResetSize()
        {
            this.Size = m_sizeSaved;
        }

        internal Button ButtonGetUser( int i )
        {
            // User index 0 maps to slot 9, the first one after etbRetry (value 8); user index 2
            // maps to slot 11.
            int iTrueIndex = i + ( (int)ButtonMask.eTypesOfButton.etbMax + 1 );
            if( m_lstButtons.Count <= iTrueIndex )
            {
                CreateNewPlaceholderButtons( iTrueIndex );
            }

            if( m_lstButtons[iTrueIndex] == null )
            {
                CreateNewButton( iTrueIndex );
            }

            return m_lstButtons[iTrueIndex];
        }

        /// <summary>
        /// Appends null slots until maxIndex exists: with Count 9 and maxIndex 11 it adds slots 9,
        /// 10 and 11.
        /// </summary>
        private void CreateNewPlaceholderButtons( int maxIndex )
        {
            for( int i = this.m_lstButtons.Count ; !( i > maxIndex ) ; i++ )
            {
                this.m_lstButtons.Add( null );
            }
        }


        /// <summary>
        /// Copies its style from m_btn1 and is added last to the right-to-left flow panel, so it is
        /// laid out to the left of the designer buttons.
        /// </summary>
        private void CreateNewButton(int idx)
        {
            this.m_lstButtons[idx] = new Button();
            this.m_lstButtons[idx].Anchor = this.m_btn1.Anchor;
            this.m_lstButtons[idx].AutoSize = this.m_btn1.AutoSize;
            this.m_lstButtons[idx].AutoSizeMode = this.m_btn1.AutoSizeMode;
            this.m_lstButtons[idx].BackColor = this.m_btn1.BackColor;
            this.m_lstButtons[idx].FlatStyle = this.m_btn1.FlatStyle;
            this.m_lstButtons[idx].Location = new System.Drawing.Point(0, 0);
            this.m_lstButtons[idx].Name = "m_btn" + idx;
            this.m_lstButtons[idx].Size = this.m_btn1.Size;
            this.m_lstButtons[idx].TabIndex = idx;
            this.m_lstButtons[idx].Text = "DES: " + idx;
            this.m_lstButtons[idx].UseVisualStyleBackColor = this.m_btn1.UseVisualStyleBackColor;

            this.m_flowLayoutPanel2.Controls.Add(this.m_lstButtons[idx]);
        }
    }
}
