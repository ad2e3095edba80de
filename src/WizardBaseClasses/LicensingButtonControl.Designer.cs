#region Using directives

using System.Windows.Forms;

#endregion

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
    partial class LicensingButtonControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_btn8 = new System.Windows.Forms.Button();
            this.m_btn7 = new System.Windows.Forms.Button();
            this.m_btn6 = new System.Windows.Forms.Button();
            this.m_btn5 = new System.Windows.Forms.Button();
            this.m_btn4 = new System.Windows.Forms.Button();
            this.m_btn3 = new System.Windows.Forms.Button();
            this.m_btn2 = new System.Windows.Forms.Button();
            this.m_btn1 = new System.Windows.Forms.Button();
            this.m_btn9 = new System.Windows.Forms.Button();
            this.m_flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_flowLayoutPanel2
            // 
            this.m_flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn8 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn7 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn6 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn5 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn4 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn3 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn2 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn1 );
            this.m_flowLayoutPanel2.Controls.Add( this.m_btn9 );
            this.m_flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.m_flowLayoutPanel2.Location = new System.Drawing.Point( 0, 0 );
            this.m_flowLayoutPanel2.Name = "m_flowLayoutPanel2";
            this.m_flowLayoutPanel2.Size = new System.Drawing.Size( 555, 31 );
            this.m_flowLayoutPanel2.TabIndex = 5;
            this.m_flowLayoutPanel2.WrapContents = false;
            // 
            // m_btn8
            // 
            this.m_btn8.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_btn8.AutoSize = true;
            this.m_btn8.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn8.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn8.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn8.Location = new System.Drawing.Point( 497, 3 );
            this.m_btn8.Name = "m_btn8";
            this.m_btn8.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn8.TabIndex = 4;
            this.m_btn8.Text = "DES: 8";
            this.m_btn8.UseVisualStyleBackColor = false;
            // 
            // m_btn7
            // 
            this.m_btn7.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_btn7.AutoSize = true;
            this.m_btn7.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn7.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn7.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn7.Location = new System.Drawing.Point( 436, 3 );
            this.m_btn7.Name = "m_btn7";
            this.m_btn7.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn7.TabIndex = 5;
            this.m_btn7.Text = "DES: 7";
            this.m_btn7.UseVisualStyleBackColor = false;
            this.m_btn7.Visible = false;
            // 
            // m_btn6
            // 
            this.m_btn6.AllowDrop = true;
            this.m_btn6.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_btn6.AutoSize = true;
            this.m_btn6.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn6.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn6.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn6.Location = new System.Drawing.Point( 375, 3 );
            this.m_btn6.Name = "m_btn6";
            this.m_btn6.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn6.TabIndex = 6;
            this.m_btn6.Text = "DES: 6";
            this.m_btn6.UseVisualStyleBackColor = false;
            this.m_btn6.Visible = false;
            // 
            // m_btn5
            // 
            this.m_btn5.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_btn5.AutoSize = true;
            this.m_btn5.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn5.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn5.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn5.Location = new System.Drawing.Point( 314, 3 );
            this.m_btn5.Name = "m_btn5";
            this.m_btn5.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn5.TabIndex = 7;
            this.m_btn5.Text = "DES: 5";
            this.m_btn5.UseVisualStyleBackColor = false;
            // 
            // m_btn4
            // 
            this.m_btn4.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_btn4.AutoSize = true;
            this.m_btn4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn4.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn4.Location = new System.Drawing.Point( 253, 3 );
            this.m_btn4.Name = "m_btn4";
            this.m_btn4.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn4.TabIndex = 3;
            this.m_btn4.Text = "DES: 4";
            this.m_btn4.UseVisualStyleBackColor = false;
            // 
            // m_btn3
            // 
            this.m_btn3.AllowDrop = true;
            this.m_btn3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_btn3.AutoSize = true;
            this.m_btn3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn3.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn3.Location = new System.Drawing.Point( 192, 3 );
            this.m_btn3.Name = "m_btn3";
            this.m_btn3.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn3.TabIndex = 2;
            this.m_btn3.Text = "DES: 3";
            this.m_btn3.UseVisualStyleBackColor = false;
            this.m_btn3.Visible = false;
            // 
            // m_btn2
            // 
            this.m_btn2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_btn2.AutoSize = true;
            this.m_btn2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn2.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn2.Location = new System.Drawing.Point( 131, 3 );
            this.m_btn2.Name = "m_btn2";
            this.m_btn2.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn2.TabIndex = 1;
            this.m_btn2.Text = "DES: 2";
            this.m_btn2.UseVisualStyleBackColor = false;
            this.m_btn2.Visible = false;
            // 
            // m_btn1
            // 
            this.m_btn1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_btn1.AutoSize = true;
            this.m_btn1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn1.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn1.Location = new System.Drawing.Point( 70, 3 );
            this.m_btn1.Name = "m_btn1";
            this.m_btn1.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn1.TabIndex = 0;
            this.m_btn1.Text = "DES: 1";
            this.m_btn1.UseVisualStyleBackColor = false;
            // 
            // m_btn9
            // 
            this.m_btn9.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_btn9.AutoSize = true;
            this.m_btn9.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_btn9.BackColor = System.Drawing.SystemColors.Control;
            this.m_btn9.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_btn9.Location = new System.Drawing.Point( 9, 3 );
            this.m_btn9.Name = "m_btn9";
            this.m_btn9.Size = new System.Drawing.Size( 55, 22 );
            this.m_btn9.TabIndex = 8;
            this.m_btn9.Text = "DES: 9";
            this.m_btn9.UseVisualStyleBackColor = false;
            this.m_btn9.Visible = false;
            // 
            // LicensingButtonControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.m_flowLayoutPanel2 );
            this.Name = "LicensingButtonControl";
            this.Size = new System.Drawing.Size( 555, 31 );
            this.m_flowLayoutPanel2.ResumeLayout( false );
            this.m_flowLayoutPanel2.PerformLayout();
            this.ResumeLayout( false );

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel m_flowLayoutPanel2;
        private System.Windows.Forms.Button m_btn4;
        private System.Windows.Forms.Button m_btn1;
        private System.Windows.Forms.Button m_btn3;
        private System.Windows.Forms.Button m_btn2;
        private System.Windows.Forms.Button m_btn5;
        private System.Windows.Forms.Button m_btn6;
        private System.Windows.Forms.Button m_btn7;
        private System.Windows.Forms.Button m_btn8;
        private System.Windows.Forms.Button m_btn9;
    }
}
