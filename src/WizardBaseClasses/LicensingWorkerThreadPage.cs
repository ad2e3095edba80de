/*
 * Provides a wizard page that runs a blocking licensing operation on a background thread while a
 * spinner and wait text are shown. When the page becomes visible and has a window handle, it
 * starts the thread once per run, guarded by m_fInvoked. The thread calls the overridable DoWork
 * and keeps the spinner up for at least 1.5 seconds on the normal and non-terminal error paths. It
 * then marshals the outcome to the UI thread through m_delWorkCompleted. OnWorkCompleted tells a
 * terminal exception, which asks the listener to close the wizard, apart from a
 * message-plus-licence pair, where an empty message means success. While the page is visible, form
 * closing is refused until Cancel is clicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    internal class LicensingWorkerThreadPage : LicensingPageBase
    {
        #region instance variables
        /// <summary>
        /// Set to OnWorkCompleted in the constructor; the worker thread passes it to Invoke so the
        /// result is handled on the UI thread.
        /// </summary>
        internal LicensingWorkerThreadPage.WorkCompleted m_delWorkCompleted = null;
        protected LicensingWizardForm.WizardFormParametersPacket m_wizfrmparampacket = null;
        /// <summary>
        /// Set once the thread has been started for the current run and cleared when a non-terminal
        /// result arrives, so becoming visible again mid-run does not start a second thread.
        /// </summary>
        private bool m_fInvoked = false;
        /// <summary>
        /// Kept so CancelThreadFunc can abort the run; it is null before the start and after a
        /// non-terminal completion.
        /// </summary>
        protected Thread m_threadLicenseProduct = null;
        /// <summary>
        /// Set by CancelButtonHandler; m_form_Closing lets the form close only once this is true.
        /// </summary>
        private bool m_fCancelClicked = false;
        /// <summary>
        /// Lower bound, in milliseconds, on how long a run lasts before its result is reported,
        /// measured from the thread start.
        /// </summary>
        private static readonly int s_iMinSpinnyTimeShow = 1500;

        private System.Windows.Forms.TableLayoutPanel m_tlp3;
        private System.Windows.Forms.Label m_lblPleaseWait;
        private System.Windows.Forms.Panel m_pnlSpinnyThing;
        private System.Windows.Forms.Label m_lblConnect;
        private SpinnerControl m_spinnerControl;
        private System.Windows.Forms.Panel panel1;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region delegates + events
        internal delegate void LicensingWorkerEventHandler(object sender, LicensingWorkerEvent e);

        /// <summary>
        /// Receives either {message, licence} or a single {TerminateLicensingException};
        /// OnWorkCompleted tells the two apart by length.
        /// </summary>
        internal delegate void WorkCompleted(object[] rgobj);

        internal delegate void StartThreadDelegate();

        protected event LicensingPageBase.HandleButtonActivationHandler m_HandleButtonActivation;

        internal event LicensingWorkerEventHandler m_LicensingWorkerEventHandler;

        protected virtual void OnLicensingWorkerEventHandler(LicensingWorkerEvent e)
        {
            if (m_LicensingWorkerEventHandler != null)
            {
                m_LicensingWorkerEventHandler(this, e);
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Passes null to the base and skips InitializeComponent, so the labels, spinner and packet
        /// stay null with this constructor.
        /// </summary>
        public LicensingWorkerThreadPage() : base(null)
        {
        }

        internal LicensingWorkerThreadPage(LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket,
                             LicensingWorkerEventHandler acevth,
                             Image imgIcon) : base(wizfrmparampacket, imgIcon)
        {
            InitializeComponent();

            // Plain assignment replaces any handler already on the event, so this listener
            // receives every LicensingWorkerEvent the page raises.
            m_LicensingWorkerEventHandler = acevth;
            //We want to monitor when this control is made visible, so we can start off our thread after this control is visible
            this.VisibleChanged += OnVisibleChanged;

            //connect member variables
            m_wizfrmparampacket = wizfrmparampacket;
            m_threadLicenseProduct = null;

            //hook up button event
            m_HandleButtonActivation += m_wizfrmparampacket.m_HandleButtonActivation;

            //create work completed delegate
            m_delWorkCompleted = OnWorkCompleted;

            //set up default spinner offs
            m_spinnerControl.SpinnerDrawer = new Spinner();
            m_spinnerControl.SpinnerDrawer.ToggleSpinner();
        }
        #endregion

        #region executing licensePurhase

        /// <summary>
        /// Subclasses override this with the blocking licensing call; it runs on the worker thread,
        /// so it must not touch controls directly.
        /// </summary>
        virtual internal void DoWork()
        {
        }

        /// <summary>
        /// Keeps the spinner visible for at least the minimum time, measured from the given start.
        /// </summary>
        private static void WaitForMinimumSpinnerTime(DateTime dtStart)
        {
            // For example, if DoWork took 400 ms, elapsed is 400 and the thread sleeps 1100 ms; at
            // 1500 ms or more it returns at once.
            TimeSpan tsElapsed = DateTime.Now - dtStart;
            int iElapsedMs = (int)tsElapsed.TotalMilliseconds;
            if (iElapsedMs < s_iMinSpinnyTimeShow)
            {
                Thread.Sleep(s_iMinSpinnyTimeShow - iElapsedMs);
            }
        }

        /// <summary>
        /// The starting function for our LicensingWorker thread.  We start licensing the product.. oh boy
        /// </summary>
        private void WorkerThreadFunction()
        {
            // Taken before DoWork so the minimum time covers the whole operation, not just the
            // wait.
            DateTime dtStart = DateTime.Now;
            try
            {
                DoWork();
                WaitForMinimumSpinnerTime(dtStart);
                this.Invoke(this.m_delWorkCompleted, new object[] {new object[] {"", m_wizfrmparampacket.m_license}});

            }
            catch (ActivationException act)
            {
                WaitForMinimumSpinnerTime(dtStart);
                try
                {
                    // If the Invoke fails, the exception is swallowed and the thread simply ends
                    // without reporting.
                    this.Invoke(this.m_delWorkCompleted, new object[] {new object[] {act.Message, m_wizfrmparampacket.m_license}});
                }
                catch
                {
                }
            }
            catch (LicensingException lexc)
            {
                WaitForMinimumSpinnerTime(dtStart);
                try
                {
                    this.Invoke(this.m_delWorkCompleted, new object[] {new object[] {lexc.Message, m_wizfrmparampacket.m_license}});
                }
                catch
                {
                } 
            }
            catch (TerminateLicensingException tle)
            {
                // Terminal errors skip the minimum wait and are sent alone as a one-element array,
                // which OnWorkCompleted treats as terminal.
                this.Invoke(this.m_delWorkCompleted, new object[] {new object[] {tle}});
            }
        }

        internal void OnWorkCompleted(object[] rgParams)
        {
            // Null or empty arrays are ignored, as are arrays that match neither shape below.
            if (rgParams != null && rgParams.Length >= 1)
            {
                if (rgParams.Length == 1)
                {//should be an exception
                    // Walks up the base-type chain so any subclass of TerminateLicensingException
                    // is also recognised.
                    System.Type t = rgParams[0].GetType();
                    bool _fTLE = false;
                    do
                    {
                        if (t == typeof(TerminateLicensingException))
                        {
                            _fTLE = true;
                            break;
                        }
                        t = t.BaseType;
                    } while (t != null);
                    if (_fTLE)
                    {
                        HandleOMGError(rgParams[0] as TerminateLicensingException);
                    }
                }
                else if (rgParams.Length == 2 && rgParams[0].GetType() == typeof(string) && rgParams[1].GetType() == typeof(Licence))
                {
                    OnWorkCompletedNoTerminalFailure(rgParams[0] as string, rgParams[1] as Licence);
                }
            }
        }

        internal void DisplayRegistryMissingErrorPage()
        {
            LicensingWizardForm.DisplayRegistryMissingErrorPage(this, m_wizfrmparampacket);
        }

        internal void HandleOMGError(TerminateLicensingException tle)
        {
            // The registry-missing page is shown first, and the wizard is still asked to close
            // below.
            if (tle is RegistryMissingException)
            {
                DisplayRegistryMissingErrorPage();
            }

            //everything else should be handled by the LicensingWizard
            if (m_LicensingWorkerEventHandler != null)
            {
                LicensingWorkerEvent e = new LicensingWorkerEvent();
                e.CloseLicensingWizard = true;
                m_LicensingWorkerEventHandler(this, e);
            }
        }

        internal void OnWorkCompletedNoTerminalFailure(string strErrMessage, Licence licence)
        {
            LicensingWorkerEvent e = new LicensingWorkerEvent();
            // An empty message means success; any other text, such as an exception message, is a
            // failure carried in ErrorMessage.
            e.ConnectionSuccess = (strErrMessage == "");
            e.ErrorMessage = strErrMessage;
            // Clearing these lets the next time the page becomes visible start a fresh thread.
            m_fInvoked = false;
            m_threadLicenseProduct = null;

            if (!e.ConnectionSuccess)
            {
                // Only failures swap in the subclass's failure text and toggle the spinner; on
                // success the page is left for the listener to move on.
                SetFailureMessages();
                m_spinnerControl.SpinnerDrawer.ToggleSpinner();
            }

            OnLicensingWorkerEventHandler(e);
        }

        virtual internal void SetFailureMessages()
        {
        }

        internal void StartThreadFunc()
        {
            // Reached through Invoke from OnVisibleChanged or HandleCreated, so the thread is
            // created and started from the UI thread.
            m_threadLicenseProduct = new System.Threading.Thread(WorkerThreadFunction);
            m_threadLicenseProduct.Start();
        }

        internal void CancelThreadFunc()
        {
            if (m_threadLicenseProduct != null)
            {
                // Abort raises ThreadAbortException in the worker, which none of
                // WorkerThreadFunction's catch clauses handle, so no completion result is sent.
                m_threadLicenseProduct.Abort();
            }
        }

        virtual internal void HandleButtons(HandleCancelParams hcp, object source, EventArgs e, string strCmd)
        {
        }

        internal void CancelButtonHandler(object source, EventArgs e)
        {
            // Only calls carrying a ButtonMask.DataBlob are handled; its user data must be
            // HandleCancelParams, and its command string selects what HandleButtons does.
            if (source is ButtonMask.DataBlob)
            {
                // Flagged before dispatch so the form-closing guard lets a close caused by this
                // cancel through.
                m_fCancelClicked = true;
                ButtonMask.DataBlob db = (ButtonMask.DataBlob)source;
                if (db.m_objUserSpecifiedData != null)
                {
                    if (db.m_objUserSpecifiedData is HandleCancelParams)
                    {
                        HandleCancelParams hcp = (HandleCancelParams)db.m_objUserSpecifiedData;
                        // Dispatches to the page stored in the params, which may differ from this
                        // instance.
                        hcp.m_lwtp.HandleButtons(hcp, source, e, (string)db.m_objUserSpecifiedCmd);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread just before the worker is started, so subclasses can refresh their
        /// text for each run.
        /// </summary>
        virtual internal void DoVisibleWork()
        {
        }
        #endregion

        #region properties
        internal System.Windows.Forms.Label LblConnect
        {
            get
            {
                return m_lblConnect;
            }
        }
        
        internal System.Windows.Forms.Label LblPleaseWait
        {
            get
            {
                return m_lblPleaseWait;
            }
        }
        #endregion

         /// <summary>
         /// Event data sent to the listener, reporting either the success flag with an error
         /// message or a request to close the wizard after a terminal error; both flags start
         /// false.
         /// </summary>
         internal class LicensingWorkerEvent
        {
            bool m_fConnectionSuccess;
            bool m_fCloseLicensingWizard;
            string m_strErrorMessage;

            internal LicensingWorkerEvent()
            {
                m_fCloseLicensingWizard = false;
                m_fConnectionSuccess = false;
            }

            internal bool ConnectionSuccess
            {
                get
                {
                    return m_fConnectionSuccess;
                }

                set
                {
                    m_fConnectionSuccess = value;
                }
            }

            internal bool CloseLicensingWizard
            {
                get { return m_fCloseLicensingWizard; }
                set { m_fCloseLicensingWizard = value; }
            }

            internal string ErrorMessage
            {
                get { return m_strErrorMessage; }
                set { m_strErrorMessage = value; }
            }
        }
        /// <summary>
        /// Pairs the wizard's click handler with the page whose HandleButtons should process the
        /// cancel command.
        /// </summary>
        internal class HandleCancelParams
        {
            internal EventHandler<EventArgs> m_clickHandler;
            internal LicensingWorkerThreadPage m_lwtp = null;

            internal HandleCancelParams(EventHandler<EventArgs> clickHandler, LicensingWorkerThreadPage lwtp)
            {
                m_clickHandler = clickHandler;
                m_lwtp = lwtp;
            }
        }

        #region event handlers
        /// <summary>
        /// Fires when the visibility of this page changes.  Once the page is shown, the worker thread is started.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnVisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // Subscribing on show and unsubscribing on hide keeps the close guard active only
                // while this page is visible.
                m_wizfrmparampacket.m_form.Closing += m_form_Closing;
                //enable cancel only
                this.m_HandleButtonActivation(ButtonMask.eTypesOfButton.etbCancel, true, true);
                // Prevents a restart while a run is in progress; after a non-terminal completion
                // the flag is clear again.
                if (m_fInvoked == false)
                {
                    m_spinnerControl.SpinnerDrawer.ToggleSpinner();
                    DoVisibleWork();
                    // Invoke needs a window handle, so without one the start is deferred to
                    // HandleCreated.
                    if (this.Handle == System.IntPtr.Zero)
                    {
                        this.HandleCreated += LicensingWorkerThreadPage_HandleCreated;
                    }
                    else
                    {
                        try
                        {
                            // A TerminateLicensingException from the start is rethrown, any other
                            // exception is discarded, and the page is marked started either way.
                            this.Invoke(new StartThreadDelegate(this.StartThreadFunc));
                        }
                        catch (TerminateLicensingException)
                        {
                            throw;
                        }
                        catch
                        {
                        }
                        m_fInvoked = true;
                    }
                }
            }
            else
            {
                m_wizfrmparampacket.m_form.Closing -= m_form_Closing;
            }

        }

        void m_form_Closing(object sender, CancelEventArgs e)
        {
            // Cancels every attempt to close the form until the Cancel button has been clicked.
            e.Cancel = !m_fCancelClicked;
        }

        internal void LicensingWorkerThreadPage_HandleCreated(object sender, EventArgs e)
        {
            // Uses the same start path as OnVisibleChanged, for the case where the page became
            // visible before its handle existed.
            if (!m_fInvoked && Visible)
            {
                try
                {
                    this.Invoke(new StartThreadDelegate(this.StartThreadFunc));
                }
                catch (TerminateLicensingException)
                {
                    throw;
                }
                catch
                {
                }
                m_fInvoked = true;
            }
        }
        #endregion

        #region designer
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the wait label below a fill panel holding the spinner and connect label; their
        /// DESIGN texts are replaced at runtime by subclasses such as the deactivating page.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_tlp3 = new System.Windows.Forms.TableLayoutPanel();
            this.m_lblPleaseWait = new System.Windows.Forms.Label();
            this.m_pnlSpinnyThing = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_spinnerControl = new SpinnerControl(this.components);
            this.m_lblConnect = new System.Windows.Forms.Label();
            this.m_tlp3.SuspendLayout();
            this.m_pnlSpinnyThing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_spinnerControl)).BeginInit();
            this.SuspendLayout();
            // 
            // m_tlp3
            // 
            this.m_tlp3.ColumnCount = 1;
            this.m_tlp3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tlp3.Controls.Add(this.m_lblPleaseWait, 0, 2);
            this.m_tlp3.Controls.Add(this.m_pnlSpinnyThing, 0, 1);
            this.m_tlp3.Location = new System.Drawing.Point(0, 68);
            this.m_tlp3.Name = "m_tlp3";
            this.m_tlp3.RowCount = 3;
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tlp3.Size = new System.Drawing.Size(426, 249);
            this.m_tlp3.TabIndex = 3;
            // 
            // m_lblPleaseWait
            // 
            this.m_lblPleaseWait.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_lblPleaseWait.Location = new System.Drawing.Point(3, 207);
            this.m_lblPleaseWait.Name = "m_lblPleaseWait";
            this.m_lblPleaseWait.Size = new System.Drawing.Size(420, 42);
            this.m_lblPleaseWait.TabIndex = 26;
            this.m_lblPleaseWait.Text = "DESIGN: Please wait while your software is {actioned}.  This may take a couple of minutes...";
            // 
            // m_pnlSpinnyThing
            // 
            this.m_pnlSpinnyThing.Controls.Add(this.panel1);
            this.m_pnlSpinnyThing.Controls.Add(this.m_spinnerControl);
            this.m_pnlSpinnyThing.Controls.Add(this.m_lblConnect);
            this.m_pnlSpinnyThing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_pnlSpinnyThing.Location = new System.Drawing.Point(3, 3);
            this.m_pnlSpinnyThing.Name = "m_pnlSpinnyThing";
            this.m_pnlSpinnyThing.Size = new System.Drawing.Size(420, 201);
            this.m_pnlSpinnyThing.TabIndex = 27;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(335, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(85, 201);
            this.panel1.TabIndex = 2;
            // 
            // m_spinnerControl
            // 
            this.m_spinnerControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_spinnerControl.Location = new System.Drawing.Point(157, 64);
            this.m_spinnerControl.Name = "m_spinnerControl";
            this.m_spinnerControl.Size = new System.Drawing.Size(35, 35);
            this.m_spinnerControl.TabIndex = 1;
            this.m_spinnerControl.TabStop = false;
            // 
            // m_lblConnect
            // 
            this.m_lblConnect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_lblConnect.Location = new System.Drawing.Point(3, 111);
            this.m_lblConnect.Name = "m_lblConnect";
            this.m_lblConnect.Size = new System.Drawing.Size(335, 23);
            this.m_lblConnect.TabIndex = 0;
            this.m_lblConnect.Text = "DESIGN: Connecting to Server ...";
            this.m_lblConnect.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LicensingWorkerThreadPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tlp3);
            this.Name = "LicensingWorkerThreadPage";
            this.Controls.SetChildIndex(this.m_tlp3, 0);
            this.m_tlp3.ResumeLayout(false);
            this.m_pnlSpinnyThing.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_spinnerControl)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

    } //end of class
}
