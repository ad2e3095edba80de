/*
 * Maps wizard button types to the buttons of a LicensingButtonControl and routes their clicks to
 * the handlers listed in a per-page array of ButtonBehaviour entries. CompGetButtonPanel binds the
 * control and page counter, hides every button, then shows, enables, labels, pads and tab-orders
 * only those the array names. Enable and Disable attach or detach the shared click handler and set
 * the flag it checks; both use the bound control, so CompGetButtonPanel must run first. A click is
 * traced back to its type by matching button text, and DispatchMessage then hands a DataBlob to
 * the first behaviour with that type.
 */
using System.Windows.Forms;
using System;
using System.Text;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    internal class ButtonMask
    {
        /// <summary>
        /// Values 0 to 8 are both the type and its slot in LicensingButtonControl; etbMax is an
        /// alias of etbRetry, so etbUserButtons is 9 and is the first user type, and etbInvalid
        /// maps to no button.
        /// </summary>
        internal enum eTypesOfButton
        {
            etbActivateManually,
            etbDeactivate,
            etbActivate,
            etbPrevious,
            etbNext,
            etbFinish,
            etbCancel,
            etbClose,
            etbRetry,
            etbMax = etbRetry,
            etbUserButtons,
            etbInvalid = 65535
        }

        private readonly ButtonBehaviour[] m_rgBB;
        private LicensingButtonControl m_bc;
        private LicensingWizardForm.PageCounter m_pc;
        private bool m_fDisabled;

        /// <summary>
        /// User numbering starts at 1: EtbMakeUser(1) is 9 and EtbMakeUser(3) is 11, which
        /// MapButtonTypeToButton turns into user index 0 and 2.
        /// </summary>
        internal static eTypesOfButton EtbMakeUser(int i)
        {
            return (eTypesOfButton)( (int)eTypesOfButton.etbUserButtons + ( i - 1 ) );
        }

        internal ButtonMask( params ButtonBehaviour[] rgBB )
        {
            this.m_rgBB = rgBB;
            this.m_bc = null;
            this.m_pc = null;
            // Starts disabled, so clicks are ignored until Enable runs.
            this.m_fDisabled = true;
        }

        internal void Disable()
        {
            this.m_fDisabled = true;
            for( int i = this.m_bc.NumButtons() - 1 ; !( i < 0 ) ; i-- )
            {
                if( this.m_bc.ButtonGetI( i ) != null )
                    this.m_bc.ButtonGetI( i ).Click -= this.Button_Click;
            }
        }

        /// <summary>
        /// Only buttons that exist now are subscribed, so user buttons created later by
        /// MapButtonTypeToButton need another call; each call adds one more subscription per
        /// button, so two calls without a Disable in between make one click dispatch twice.
        /// </summary>
        internal void Enable()
        {
            this.m_fDisabled = false;
            for( int i = this.m_bc.NumButtons() - 1 ; !( i < 0 ) ; i-- )
            {
                if( this.m_bc.ButtonGetI( i ) != null )
                    this.m_bc.ButtonGetI( i ).Click += this.Button_Click;
            }
        }

        /// <summary>
        /// When Cancel is hidden the Close button is returned instead, whether or not Close itself
        /// is visible.
        /// </summary>
        internal Button CancelButton()
        {
            Button btnCancel = this.MapButtonTypeToButton( eTypesOfButton.etbCancel );

            if( !btnCancel.Visible )
            {
                return MapButtonTypeToButton( eTypesOfButton.etbClose );
            }

            return btnCancel;
        }

        internal Button ActivateButton()
        {
            return this.MapButtonTypeToButton( eTypesOfButton.etbActivate );
        }

        /// <summary>
        /// Only the first behaviour with a matching type is used, and the search stops there even
        /// when its handler is null. Data passed by the caller takes precedence; a click passes
        /// null, so the behaviour's own data is sent.
        /// </summary>
        private void DispatchMessage( object sender , EventArgs e , eTypesOfButton etb , object objCustomisableData )
        {
            foreach( ButtonBehaviour bb in this.m_rgBB )
            {
                if( bb.Etb == etb )
                {
                    if( bb.EvtHandler != null )
                    {
                        bb.EvtHandler( new DataBlob( bb.ObjCustomisableDataCmd , objCustomisableData ?? bb.ObjCustomisableData , sender , this.m_pc ) , e );
                    }
                    return;
                }
            }
        }

        private void Button_Click( object sender , EventArgs e )
        {
            if( this.m_fDisabled )
            { }
            else
            {
                Button myButton = sender as Button;

                if( myButton == null )
                {
                    return;
                }

                // The type is found by text, not by reference: the list is searched from the
                // highest slot down and the first button whose text equals the sender's wins, so
                // two buttons with the same text dispatch as the higher slot.
                string btnText = myButton.Text;

                int i;
                for( i = this.m_bc.NumButtons() - 1 ; !( i < 0 ) ; i-- )
                {
                    if( this.m_bc.ButtonGetI( i ) != null && btnText == this.m_bc.ButtonGetI( i ).Text )
                    {
                        break;
                    }
                }

                if( !( i < 0 ) )
                {
                    // Slots 9 and up are user types whose slot number is their enum value; slots 0
                    // to 8 go through EtbGet.
                    if( !( i < (int)eTypesOfButton.etbMax + 1 ) )
                    {
                        DispatchMessage( sender , e , (eTypesOfButton)i , null );
                    }
                    else
                    {
                        DispatchMessage( sender , e , EtbGet( i ) , null );
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches as if the button had been clicked, but with a null sender, so handlers
        /// reading DataBlob.m_source get null.
        /// </summary>
        internal void SendMessageInternal( eTypesOfButton etb , object objCustomisableData )
        {
            DispatchMessage( null , new EventArgs() , etb , objCustomisableData );
        }

        internal void SendMessageInternal( eTypesOfButton etb , string strMessage )
        {
            // Recognised messages change the enabled state, focus or visibility of the mapped
            // button; any other text leaves it untouched.
            if( strMessage != "" )
            {
                Button btn = this.MapButtonTypeToButton( etb );

                if( btn != null )
                {
                    switch( strMessage )
                    {
                        case "EnableButton":
                            btn.Enabled = true;
                            break;
                        case "DisableButton":
                            btn.Enabled = false;
                            break;
                        case "DefaultButton":
                            // Making the button the control's active control and giving it focus
                            // marks it as the default; NotDefaultButton only clears the active
                            // control.
                            this.m_bc.ActiveControl = btn;
                            btn.Select();
                            btn.Focus();
                            break;
                        case "NotDefaultButton":
                            this.m_bc.ActiveControl = null;
                            break;
                        case "ShowButton":
                            btn.Visible = true;
                            break;
                        case "HideButton":
                            btn.Visible = false;
                            break;
                    }
                }
            }
            else
            {
                // An empty message is passed on as a null string, which takes the branch above and
                // matches no case.
                this.SendMessageInternal( etb , (string)null );
            }
        }


        /// <summary>
        /// Slots 0 to 8 map straight to the type with the same value; anything else gives
        /// etbInvalid, which MapButtonTypeToButton turns into null.
        /// </summary>
        private static eTypesOfButton EtbGet(int i)
        {
            if (i >= 0 && i <= (int)eTypesOfButton.etbMax)
                return (eTypesOfButton)i;

            return eTypesOfButton.etbInvalid;
        }

        /// <summary>
        /// For a user type this can create the button and its placeholder slots as a side effect.
        /// </summary>
        private Button MapButtonTypeToButton( eTypesOfButton etb )
        {
            if( etb == eTypesOfButton.etbInvalid )
            {
                return null;
            }

            if( !( (int)etb < (int)eTypesOfButton.etbMax + 1 ) )
            {
                return this.m_bc.ButtonGetUser( (int)etb - ( (int)eTypesOfButton.etbMax + 1 ) );
            }

            return this.m_bc.ButtonGetI( (int)etb );
        }

        /// <summary>
        /// User types get a fixed label; built-in types take theirs from ClientResources.
        /// </summary>
        internal void DefaultInitializeButtonText( eTypesOfButton etb )
        {
            if( etb == eTypesOfButton.etbInvalid )
            {
                return;
            }

            if( !( (int)etb < (int)eTypesOfButton.etbMax + 1 ) )
            {
                this.MapButtonTypeToButton( etb ).Text = "No Text Defined";
                return;
            }

            switch( etb )
            {
                case eTypesOfButton.etbClose:
                    this.MapButtonTypeToButton( eTypesOfButton.etbClose ).Text = ClientResources.BUTTON_TEXT_CLOSE;
                    break;
                case eTypesOfButton.etbCancel:
                    this.MapButtonTypeToButton( eTypesOfButton.etbCancel ).Text = ClientResources.BUTTON_TEXT_CANCEL;
                    break;
                case eTypesOfButton.etbNext:
                    this.MapButtonTypeToButton( eTypesOfButton.etbNext ).Text = ClientResources.BUTTON_TEXT_NEXT;
                    break;
                case eTypesOfButton.etbPrevious:
                    this.MapButtonTypeToButton( eTypesOfButton.etbPrevious ).Text = ClientResources.BUTTON_TEXT_PREVIOUS;
                    break;
                case eTypesOfButton.etbActivate:
                    this.MapButtonTypeToButton( eTypesOfButton.etbActivate ).Text = ClientResources.BUTTON_TEXT_ACTIVATE;
                    break;
                case eTypesOfButton.etbActivateManually:
                    this.MapButtonTypeToButton( eTypesOfButton.etbActivateManually ).Text = ClientResources.BUTTON_TEXT_ACTIVATE_MANUALLY;
                    break;
                case eTypesOfButton.etbFinish:
                    this.MapButtonTypeToButton( eTypesOfButton.etbFinish ).Text = ClientResources.BUTTON_TEXT_FINISH;
                    break;
                case eTypesOfButton.etbDeactivate:
                    this.MapButtonTypeToButton( eTypesOfButton.etbDeactivate ).Text = ClientResources.BUTTON_TEXT_DEACTIVATE;
                    break;
                case eTypesOfButton.etbRetry:
                    this.MapButtonTypeToButton( eTypesOfButton.etbRetry ).Text = ClientResources.BUTTON_TEXT_RETRY;
                    break;
            }
        }

        /// <summary>
        /// Returns i + 1 spaces because the loop runs from i down to 0 inclusive; a negative i
        /// gives an empty string.
        /// </summary>
        internal static string StrSpaces( int i )
        {
            StringBuilder sbSpaces = new StringBuilder();
            for( ; !( i < 0 ) ; i-- )
            {
                sbSpaces.Append( ' ' );
            }
            return sbSpaces.ToString();
        }

        internal Control CompGetButtonPanel( LicensingWizardForm.PageCounter pc , LicensingButtonControl bc )
        {
            if( this.m_bc == null || this.m_bc != bc )
            {
                this.m_bc = bc;
            }

            if( this.m_pc == null || this.m_pc != pc )
            {
                this.m_pc = pc;
            }

            this.m_bc.ResetSize();
            // Every slot is hidden first so buttons shown for a previous page do not stay visible.
            for( int i = this.m_bc.NumButtons() - 1 ; !( i < 0 ) ; i-- )
            {
                if( this.m_bc.ButtonGetI( i ) != null )
                {
                    this.m_bc.ButtonGetI( i ).Visible = false;
                }
            }

            this.m_bc.SuspendLayout();
            int tabIndex = 0;
            foreach( ButtonBehaviour bb in this.m_rgBB )
            {
                Button btn = this.MapButtonTypeToButton( bb.Etb );

                if( btn != null )
                {
                    btn.Visible = bb.Visible;
                    btn.Enabled = bb.Enabled;
                    // The text is reset from the behaviour or the default on every call, so the
                    // padding below never accumulates.
                    if( bb.Text == null || bb.Text == "" )
                    {
                        this.DefaultInitializeButtonText( bb.Etb );
                    }
                    else
                    {
                        this.MapButtonTypeToButton( bb.Etb ).Text = bb.Text;
                    }
                    // Short labels are padded on both sides to widen auto-sized buttons: for a
                    // 4-character label iSpaces is (16 - 4) / 2 = 6, StrSpaces gives 7 spaces each
                    // side, and the text becomes 18 characters long.
                    if( btn.Text.Length < 16 )
                    {
                        int iSpaces = ( 16 - btn.Text.Length ) / 2;
                        string strSpaces = ButtonMask.StrSpaces( iSpaces );
                        btn.Text = strSpaces + btn.Text + strSpaces;
                    }
                    // Tab order follows the behaviour array, not slot order, and counts only types
                    // that map to a button.
                    btn.TabIndex = tabIndex++;
                }
            }
            this.m_bc.ResumeLayout( false );
            this.m_bc.PerformLayout();
            return this.m_bc;
        }

        /// <summary>
        /// Passed as the sender to the handler: the behaviour's command object, the chosen data,
        /// the clicked button or null, and the page counter.
        /// </summary>
        internal struct DataBlob
        {
            internal object m_objUserSpecifiedCmd;
            internal object m_objUserSpecifiedData;
            internal object m_source;
            internal LicensingWizardForm.PageCounter m_pc;

            internal DataBlob( object objUserSpecifiedCmd , object source , LicensingWizardForm.PageCounter pc )
                : this( objUserSpecifiedCmd , null , source , pc )
            { }

            internal DataBlob( object objUserSpecifiedCmd , object objUserSpecifiedData , object source , LicensingWizardForm.PageCounter pc )
            {
                this.m_objUserSpecifiedCmd = objUserSpecifiedCmd;
                this.m_objUserSpecifiedData = objUserSpecifiedData;
                this.m_source = source;
                this.m_pc = pc;
            }
        }

        /// <summary>
        /// Read-only description of one button on one page; the shorter constructors default to
        /// visible, no data and no text, and no text means the default label is used.
        /// </summary>
        internal class ButtonBehaviour
        {
            private readonly ButtonMask.eTypesOfButton m_etb;
            private readonly EventHandler<EventArgs> m_clickHandler;
            private readonly object m_objCustomisableData;
            private readonly object m_objCustomisableDataCmd;
            private object m_source;
            private readonly bool m_fEnabled;
            private readonly bool m_fVisible;
            private readonly string m_strText;

            internal ButtonBehaviour( eTypesOfButton etb , bool fEnabled , EventHandler<EventArgs> clickHandler , object objCustomisableDataCmd )
                : this( etb , fEnabled , clickHandler , objCustomisableDataCmd , null )
            { }

            internal ButtonBehaviour( eTypesOfButton etb , bool fEnabled , EventHandler<EventArgs> clickHandler , object objCustomisableDataCmd , object objCustomisableData )
                : this( etb , fEnabled , true , clickHandler , objCustomisableDataCmd , objCustomisableData )
            { }

            internal ButtonBehaviour( eTypesOfButton etb , bool fEnabled , bool fVisible , EventHandler<EventArgs> clickHandler , object objCustomisableDataCmd , object objCustomisableData )
                : this( etb , fEnabled , fVisible , clickHandler , objCustomisableDataCmd , objCustomisableData , null )
            { }

            internal ButtonBehaviour( eTypesOfButton etb , bool fEnabled , bool fVisible , EventHandler<EventArgs> clickHandler , object objCustomisableDataCmd , object objCustomisableData , string strText )
            {
                this.m_etb = etb;
                this.m_clickHandler = clickHandler;
                this.m_objCustomisableDataCmd = objCustomisableDataCmd;
                this.m_objCustomisableData = objCustomisableData;
                this.m_source = null;
                this.m_fEnabled = fEnabled;
                this.m_fVisible = fVisible;
                this.m_strText = strText;
            }

            internal eTypesOfButton Etb
            {
                get
                {
                    return m_etb;
                }
            }

            internal object ObjCustomisableDataCmd
            {
                get
                {
                    return m_objCustomisableDataCmd;
                }
            }

            internal object ObjCustomisableData
            {
                get
                {
                    return m_objCustomisableData;
                }
            }

            internal EventHandler<EventArgs> EvtHandler
            {
                get
                {
                    return this.m_clickHandler;
                }
            }

            internal bool Enabled
            {
                get
                {
                    return this.m_fEnabled;
                }
            }

            internal bool Visible
            {
                get
                {
                    return this.m_fVisible;
                }
            }

            internal object Source
            {
                get
                {
                    return this.m_source;
                }
                set
                {
                    this.m_source = value;
                }
            }

            internal string Text
            {
                get
                {
                    return this.m_strText;
                }
            }
        }
    }
}
