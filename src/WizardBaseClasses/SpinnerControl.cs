using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    /// <summary>
    /// Summary description for SpinnerControl.
    /// </summary>
    internal class SpinnerControl : System.Windows.Forms.PictureBox
    {
        #region members

        private Spinner spinnerDrawer = null;

        #endregion

        #region methods
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SpinnerControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Double buffering stops the spinner flickering as it is repainted each frame.
            this.DoubleBuffered = true;
        }

        public SpinnerControl(System.ComponentModel.IContainer container)
        {
            // This call is required for Winforms Designer support.
            container.Add(this);

            InitializeComponent();

            this.DoubleBuffered = true;
        }

        internal Spinner SpinnerDrawer
        {
            get { return spinnerDrawer; }
            set { spinnerDrawer = value; }
        }

        #region winforms visual overrides

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // With no Spinner assigned nothing is drawn, leaving only the base PictureBox.
            if (spinnerDrawer != null)
            {
                // The square drawing area uses the smaller side so the spinner is never clipped;
                // for a 50x20 control side is 20.
                int side = System.Math.Min(this.Height, this.Width);

                // Animation frames are 32x32
                if (side > 32)
                    side = 32;

                // Centres the square; for a 100x60 control with side 32 the rectangle starts at
                // (34, 14).
                System.Drawing.Rectangle r = new System.Drawing.Rectangle(
                (this.Width / 2) - (side / 2), (this.Height / 2) - (side / 2), side, side);

                // Draw using the Spinner class provided
                spinnerDrawer.DrawSpinner(this, e.Graphics, r);
            }
        }
        #endregion
        #endregion

        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            // 
            // SpinnerControl
            // 

        }
        #endregion
        #endregion
    }
}
