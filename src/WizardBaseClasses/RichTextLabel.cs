using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// this file holds a wrapper class for a RichTextBox, to be used within the generic wizard of Comparison Tools.
/// </summary>
namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    /// <summary>
    /// Summary description for RichTextLabel.
    /// </summary>
    internal class RichTextLabel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Attribute for the RichTextBox member class.
        /// </summary>
        private RichTextBox m_lblText;
        /// <summary>
        /// Default required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// constructor for this class.
        /// Sets the Attibute m_lblText with an instance of RichTextLabelControl.
        /// Set some properties for the instance.
        /// </summary>
        public RichTextLabel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            m_lblText.HideSelection = true;
            m_lblText.AutoWordSelection = false;
            // Set after InitializeComponent, which turns URL detection off, so links are clickable
            // at run time.
            m_lblText.DetectUrls = true;
            m_lblText.LinkClicked += new LinkClickedEventHandler(OnLinkClickedEvent);
            m_lblText.BackColor = System.Drawing.SystemColors.Window;
            m_lblText.ForeColor = System.Drawing.SystemColors.WindowText;
        }

        /// <summary>
        /// Get or Set the text of the member class m_lblText.Text attribute. 
        /// </summary>
        public override string Text
        {
            get { return m_lblText.Text; }
            set { m_lblText.Text = value; }
        }

        /// <summary>
        /// Get or Set the rtf text of the member class m_lblText.Rtf attribute.
        /// </summary>
        public string RTFText
        {
            get { return m_lblText.Rtf; }
            // Setting Rtf replaces the whole content and formatting of the inner box.
            set { m_lblText.Rtf = value; }
        }

        /// <summary>
        /// Get the RichTextBox attribute.
        /// </summary>
        public RichTextBox RTB
        {
            get { return m_lblText; }
        }

        /// <summary>
        /// This function changes the font styles of the rtf text box.
        /// </summary>
        /// 
        /// <param name="lowIndex">select from character range</param>
        /// <param name="length">character length to select</param>
        /// <param name="fs">the font style change to</param>
        public void ChangeFontStyles(int lowIndex, int length, FontStyle fs)
        {
            //select a spot ( a piece of text)
            m_lblText.Select(lowIndex, length);

            //selects the font of that spot and sets it to the given style
            m_lblText.SelectionFont = new Font(m_lblText.Font.FontFamily, m_lblText.Font.SizeInPoints, fs);
        }

        /// <summary>
        /// This handles link clicks in the rtf text box.
        /// </summary>
        /// <param name="sender">object that holds the sender</param>
        /// <param name="e">holds the link</param>
        private static void OnLinkClickedEvent(object sender, LinkClickedEventArgs e)
        {

            // if there is a ")" in the link, take all text up to it as the http address
            if (e.LinkText.Contains(")"))
            {
                System.Diagnostics.Process.Start(e.LinkText.Substring(0, e.LinkText.IndexOf(")")));
            }
            else
            {
                // no ")" in link, just start it
                System.Diagnostics.Process.Start(e.LinkText);
            }
        }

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_lblText = new RichTextLabelControl();
            this.SuspendLayout();
            // 
            // m_lblText
            // 
            this.m_lblText.BackColor = System.Drawing.Color.White;
            this.m_lblText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_lblText.CausesValidation = false;
            this.m_lblText.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.m_lblText.DetectUrls = false;
            this.m_lblText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lblText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_lblText.Location = new System.Drawing.Point(0, 0);
            this.m_lblText.Name = "m_lblText";
            this.m_lblText.ReadOnly = true;
            this.m_lblText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.m_lblText.Size = new System.Drawing.Size(223, 32);
            this.m_lblText.TabIndex = 0;
            // 
            // RichTextLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lblText);
            this.Name = "RichTextLabel";
            this.Size = new System.Drawing.Size(223, 32);
            this.ResumeLayout(false);

        }
    }
}
