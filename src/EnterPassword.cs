/*
 * Shows a fixed, centred credentials dialog with the caller's realm text above domain, user name
 * and masked password boxes. OK is the accept button and Cancel the cancel button, so Enter and
 * Esc act like them, and each ends ShowDialog with its own DialogResult. Only OK copies the boxes
 * into the three fields.
 */
using System;
using System.Windows.Forms;

namespace ZalriLio.Licensing.Client
{
    /// <summary>
    /// Asks for the proxy's credentials where Windows has no credential prompt of its own. After
    /// OK the fields hold what was typed.
    /// </summary>
    internal class EnterPassword : Form
    {
        /// <summary>
        /// These stay null after Cancel or Esc. After OK each holds its box's text, which may be
        /// empty.
        /// </summary>
        internal string domain;
        internal string username;
        internal string password;

        private Label m_lblRealm;
        private Label m_lblDomain;
        private TextBox m_txtboxDomain;
        private Label m_lblUsername;
        private TextBox m_txtboxUsername;
        private Label m_lblPassword;
        private TextBox m_txtboxPassword;
        private Button m_btnOK;
        private Button m_btnCancel;

        private System.ComponentModel.IContainer components = null;

        internal EnterPassword(string strRealm)
        {
            InitializeComponent();

            this.Text = ClientResources.HTTPProxyAuthNeeded;
            m_lblRealm.Text = strRealm;
            m_btnOK.Text = ClientResources.BUTTON_TEXT_OK;
            m_btnCancel.Text = ClientResources.BUTTON_TEXT_CANCEL;
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            // This runs on Click, before the OK DialogResult closes the modal form, so the fields
            // are already set when ShowDialog returns.
            domain = m_txtboxDomain.Text;
            username = m_txtboxUsername.Text;
            password = m_txtboxPassword.Text;
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_lblRealm = new System.Windows.Forms.Label();
            this.m_lblDomain = new System.Windows.Forms.Label();
            this.m_txtboxDomain = new System.Windows.Forms.TextBox();
            this.m_lblUsername = new System.Windows.Forms.Label();
            this.m_txtboxUsername = new System.Windows.Forms.TextBox();
            this.m_lblPassword = new System.Windows.Forms.Label();
            this.m_txtboxPassword = new System.Windows.Forms.TextBox();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lblRealm
            // 
            this.m_lblRealm.Location = new System.Drawing.Point(12, 9);
            this.m_lblRealm.Name = "m_lblRealm";
            this.m_lblRealm.Size = new System.Drawing.Size(290, 30);
            this.m_lblRealm.TabIndex = 0;
            this.m_lblRealm.Text = "DESIGN: Realm";
            // 
            // m_lblDomain
            // 
            this.m_lblDomain.AutoSize = true;
            this.m_lblDomain.Location = new System.Drawing.Point(12, 45);
            this.m_lblDomain.Name = "m_lblDomain";
            this.m_lblDomain.TabIndex = 1;
            this.m_lblDomain.Text = "Domain:";
            // 
            // m_txtboxDomain
            // 
            this.m_txtboxDomain.Location = new System.Drawing.Point(100, 42);
            this.m_txtboxDomain.Name = "m_txtboxDomain";
            this.m_txtboxDomain.Size = new System.Drawing.Size(202, 20);
            this.m_txtboxDomain.TabIndex = 2;
            // 
            // m_lblUsername
            // 
            this.m_lblUsername.AutoSize = true;
            this.m_lblUsername.Location = new System.Drawing.Point(12, 71);
            this.m_lblUsername.Name = "m_lblUsername";
            this.m_lblUsername.TabIndex = 3;
            this.m_lblUsername.Text = "User name:";
            // 
            // m_txtboxUsername
            // 
            this.m_txtboxUsername.Location = new System.Drawing.Point(100, 68);
            this.m_txtboxUsername.Name = "m_txtboxUsername";
            this.m_txtboxUsername.Size = new System.Drawing.Size(202, 20);
            this.m_txtboxUsername.TabIndex = 4;
            // 
            // m_lblPassword
            // 
            this.m_lblPassword.AutoSize = true;
            this.m_lblPassword.Location = new System.Drawing.Point(12, 97);
            this.m_lblPassword.Name = "m_lblPassword";
            this.m_lblPassword.TabIndex = 5;
            this.m_lblPassword.Text = "Password:";
            // 
            // m_txtboxPassword
            // 
            this.m_txtboxPassword.Location = new System.Drawing.Point(100, 94);
            this.m_txtboxPassword.Name = "m_txtboxPassword";
            this.m_txtboxPassword.Size = new System.Drawing.Size(202, 20);
            this.m_txtboxPassword.TabIndex = 6;
            this.m_txtboxPassword.UseSystemPasswordChar = true;
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(146, 128);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 7;
            this.m_btnOK.Text = "DESIGN: OK";
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(227, 128);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 8;
            this.m_btnCancel.Text = "DESIGN: Cancel";
            // 
            // EnterPassword
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(314, 163);
            this.Controls.Add(this.m_lblRealm);
            this.Controls.Add(this.m_lblDomain);
            this.Controls.Add(this.m_txtboxDomain);
            this.Controls.Add(this.m_lblUsername);
            this.Controls.Add(this.m_txtboxUsername);
            this.Controls.Add(this.m_lblPassword);
            this.Controls.Add(this.m_txtboxPassword);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterPassword";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
