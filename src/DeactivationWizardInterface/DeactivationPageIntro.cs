using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using ZalriLio.Licensing.Client.WizardBaseClasses;

namespace ZalriLio.Licensing.Client.DeactivationWizardInterface
{
	/// <summary>
	/// Class to create deactivation page.
	/// </summary>
	internal class DeactivationPageIntro : LicensingPageBase
	{
		/// <summary>
		/// Delegate specifying format of event called whenever the status of the buttons at the bottom
		/// of the page need to be changed. 
		/// </summary>
		protected event HandleButtonActivationHandler m_HandleButtonActivation;

		/// <summary>
		/// Container for all components currently required. 
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Receive wizform parameter packet.
		/// </summary>
		private readonly LicensingWizardForm.WizardFormParametersPacket m_wizfrmparampacket;
		private TableLayoutPanel m_tlp3;
		private Label m_lblDescription;
		private SplitContainer m_splc2;
		private SplitContainer m_splc;
		private ListBox m_lbSerNum;
		private ListBox m_lbProd;
		private RichTextLabel m_rtlProductsDeactivated;
		private RichTextLabel m_rtlSerialNo;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeactivationPageIntro"/> class.
		/// Associates form resources with this object.
		/// </summary>
		/// <param name="wizfrmparampacket">Initialized WizFrm parameters.</param>
		/// <param name="imgIcon">Image for the icon.</param>
		internal DeactivationPageIntro(LicensingWizardForm.WizardFormParametersPacket wizfrmparampacket, Image imgIcon)
			: base(wizfrmparampacket, imgIcon)
		{
			InitializeComponent();
			m_wizfrmparampacket = wizfrmparampacket;
			m_HandleButtonActivation += new HandleButtonActivationHandler(m_wizfrmparampacket.m_HandleButtonActivation);
			this.VisibleChanged += new EventHandler(DeactivationPage1_VisibleChanged);

			// Serial numbers must be loaded before the selection handler is attached, so any
			// pre-selection made while populating is driven by the explicit call in
			// PopulateSerialNumbers rather than by the event.
			PopulateSerialNumbers();

			m_lblDescription.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.DEACTIVATION_PAGE_INTRO_DESCRIPTION);
			LblHeader.Text = m_wizfrmparampacket.m_dataInserts.HandleInserts(ClientResources.DEACTIVATION_PAGE_INTRO_HEADER);

			// Attached only after PopulateSerialNumbers, so the event cannot fire during
			// construction; the single-item case calls the handler directly instead.
			m_lbSerNum.SelectedIndexChanged += new EventHandler(m_lbSerNum_SelectedIndexChanged);

			m_wizfrmparampacket.m_dataInserts.HandleRTLLabel(ClientResources.DEACTIVATION_PAGE_INTRO_PRODUCTS_DEACTIVATED, ref m_rtlProductsDeactivated);
			m_wizfrmparampacket.m_dataInserts.HandleRTLLabel(ClientResources.DEACTIVATION_PAGE_INTRO_PRODUCTS_SERIAL_NUMBER, ref m_rtlSerialNo);
		}

		/// <summary>
		/// Event handler for the serial number list.
		/// Populate the product list with the products the serial number covers.
		/// </summary>
		/// <param name="sender">caller of this event</param>
		/// <param name="e">event arguments</param>
		private void m_lbSerNum_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The product list is cleared only when a serial number object is selected, so with no
			// selection the last products stay shown while the Deactivate button is disabled.
			LBSerialNumObject objLBSNOb = m_lbSerNum.SelectedItem as LBSerialNumObject;
			if (objLBSNOb != null)
			{
				m_lbProd.Items.Clear();
				foreach (Licence.Product prod in objLBSNOb.Products)
				{
					m_lbProd.Items.Add(prod.ToString());
				}
			}
			// The Deactivate button is enabled only while a serial number is selected; the
			// wizard's button mask starts it disabled.
			m_HandleButtonActivation.Invoke(ButtonMask.eTypesOfButton.etbDeactivate, !(m_lbSerNum.SelectedItem == null), true);
		}

		/// <summary>
		/// Event handler for when page becomes visible.
		/// </summary>
		/// <param name="sender">Caller of this event.</param>
		/// <param name="e">Event arguments - system generated.</param>
		private void DeactivationPage1_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				// The button state is restated each time the page is shown, so that coming back
				// from the error page keeps it in step with the current selection.
				m_HandleButtonActivation.Invoke(ButtonMask.eTypesOfButton.etbDeactivate, !(m_lbSerNum.SelectedItem == null), true);
				// The products caption is lined up with the right-hand list: 3 plus the splitter
				// distance plus Panel2's left margin and padding, for example 3 + 266 + 0 + 7 =
				// 276 with the designer values.
				m_rtlProductsDeactivated.Left = 3 + m_splc.SplitterDistance + m_splc.Panel2.Margin.Left + m_splc.Panel2.Padding.Left;
			}
		}

		/// <summary>
		/// Modifies passed in parameters so that it list of serial numbers to be deactivation
		/// that the user selected.
		/// </summary>
		/// <param name="dictSerialNumbersToDeactivate">Gets updated with the serial numbers the
		/// user has selected.</param>
		internal void GetSerialNosToDeactivate(Dictionary<string, IList<Licence.Product>> dictSerialNumbersToDeactivate)
		{
			// The dictionary is always emptied first, so with no selection the caller gets an
			// empty dictionary rather than an earlier choice.
			dictSerialNumbersToDeactivate.Clear();
			if (m_lbSerNum.SelectedItem != null)
			{
				LBSerialNumObject objLBSNOb = m_lbSerNum.SelectedItem as LBSerialNumObject;
				if (objLBSNOb != null) dictSerialNumbersToDeactivate.Add(objLBSNOb.SerialNumber, objLBSNOb.Products);
			}
		}

		/// <summary>
		/// Uses the <see cref="DeactivationGetSerialNumber">decactivateDel</see> delegate to retrieve a list of serial numbers bound
		/// to a particular user account, which this license belongs to. 
		/// </summary>
		private void PopulateSerialNumbers()
		{
			//Retrieve list of serial numbers. NB: there must be an associated license to call this function
			string strLicenseSerialNumber = m_wizfrmparampacket.m_license.SerialNumber;
			// An empty serial number is passed to the delegate as null.
			if (strLicenseSerialNumber == "") strLicenseSerialNumber = null;
			IDictionary<string, IList<Licence.Product>> dictOfSerialNumberProducts;
			m_wizfrmparampacket.m_delgsnd(strLicenseSerialNumber, out dictOfSerialNumberProducts, m_wizfrmparampacket.m_objUserContext);

			// A null dictionary from the delegate leaves both lists empty, and the Deactivate
			// button stays disabled.
			if (dictOfSerialNumberProducts != null) 
			{
				// Add a selectable list of serial numbers. 
				foreach (string strSerialNo in dictOfSerialNumberProducts.Keys)
				{
					IList<Licence.Product> lstProducts;
					// Serial numbers with no products are left out of the list, so only serial
					// numbers that cover something can be chosen.
					if (dictOfSerialNumberProducts.TryGetValue(strSerialNo, out lstProducts) && lstProducts.Count > 0)
					{
						m_lbSerNum.Items.Add(new LBSerialNumObject(strSerialNo, lstProducts));
					}
				}

				// If only one item exists in the serial number list, pre-select it.
				if (m_lbSerNum.Items.Count == 1)
				{
					m_lbSerNum.SelectedIndex = 0;
					// Setting SelectedIndex here does not raise the handler, which is not yet
					// attached, so it is called by hand to fill the product list and enable
					// Deactivate.
					m_lbSerNum_SelectedIndexChanged(m_lbSerNum, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Get rid of any high memory components created.
		/// </summary>
		/// <param name="disposing">If disposing equals true this method releases the memory held by unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.m_tlp3 = new System.Windows.Forms.TableLayoutPanel();
			this.m_lblDescription = new System.Windows.Forms.Label();
			this.m_splc2 = new System.Windows.Forms.SplitContainer();
			this.m_rtlProductsDeactivated = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
			this.m_rtlSerialNo = new ZalriLio.Licensing.Client.WizardBaseClasses.RichTextLabel();
			this.m_splc = new System.Windows.Forms.SplitContainer();
			this.m_lbSerNum = new System.Windows.Forms.ListBox();
			this.m_lbProd = new System.Windows.Forms.ListBox();
			this.m_tlp3.SuspendLayout();
			this.m_splc2.Panel1.SuspendLayout();
			this.m_splc2.Panel2.SuspendLayout();
			this.m_splc2.SuspendLayout();
			this.m_splc.Panel1.SuspendLayout();
			this.m_splc.Panel2.SuspendLayout();
			this.m_splc.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tlp3
			// 
			this.m_tlp3.ColumnCount = 1;
			this.m_tlp3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_tlp3.Controls.Add(this.m_lblDescription, 0, 1);
			this.m_tlp3.Controls.Add(this.m_splc2, 0, 2);
			this.m_tlp3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tlp3.Location = new System.Drawing.Point(0, 60);
			this.m_tlp3.Name = "m_tlp3";
			this.m_tlp3.RowCount = 4;
			this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 86.4F));
			this.m_tlp3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 13.6F));
			this.m_tlp3.Size = new System.Drawing.Size(606, 412);
			this.m_tlp3.TabIndex = 2;
			// 
			// m_lblDescription
			// 
			this.m_lblDescription.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.m_lblDescription.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_lblDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_lblDescription.Location = new System.Drawing.Point(0, 0);
			this.m_lblDescription.Margin = new System.Windows.Forms.Padding(0);
			this.m_lblDescription.Name = "m_lblDescription";
			this.m_lblDescription.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
			this.m_lblDescription.Size = new System.Drawing.Size(606, 30);
			this.m_lblDescription.TabIndex = 24;
			this.m_lblDescription.Text = "D: All the products associated with the selected serial number will be deactivate" +
				"d.";
			// 
			// m_splc2
			// 
			this.m_splc2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_splc2.IsSplitterFixed = true;
			this.m_splc2.Location = new System.Drawing.Point(3, 33);
			this.m_splc2.Margin = new System.Windows.Forms.Padding(3, 3, 70, 3);
			this.m_splc2.Name = "m_splc2";
			this.m_splc2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// m_splc2.Panel1
			// 
			this.m_splc2.Panel1.Controls.Add(this.m_rtlProductsDeactivated);
			this.m_splc2.Panel1.Controls.Add(this.m_rtlSerialNo);
			// 
			// m_splc2.Panel2
			// 
			this.m_splc2.Panel2.Controls.Add(this.m_splc);
			this.m_splc2.Size = new System.Drawing.Size(533, 324);
			this.m_splc2.SplitterDistance = 59;
			this.m_splc2.TabIndex = 25;
			// 
			// m_rtlProductsDeactivated
			// 
			this.m_rtlProductsDeactivated.AutoSize = true;
			this.m_rtlProductsDeactivated.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_rtlProductsDeactivated.Location = new System.Drawing.Point(274, 0);
			this.m_rtlProductsDeactivated.Name = "m_rtlProductsDeactivated";
			this.m_rtlProductsDeactivated.RTFText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}" +
				"}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17 Associated Products.\\par\r\n}\r\n";
			this.m_rtlProductsDeactivated.Size = new System.Drawing.Size(256, 57);
			this.m_rtlProductsDeactivated.TabIndex = 1;
			// 
			// m_rtlSerialNo
			// 
			this.m_rtlSerialNo.AutoSize = true;
			this.m_rtlSerialNo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_rtlSerialNo.Location = new System.Drawing.Point(0, 0);
			this.m_rtlSerialNo.Name = "m_rtlSerialNo";
			this.m_rtlSerialNo.RTFText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}" +
				"}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17 D: Serial No.\\par\r\n}\r\n";
			this.m_rtlSerialNo.Size = new System.Drawing.Size(259, 56);
			this.m_rtlSerialNo.TabIndex = 0;
			// 
			// m_splc
			// 
			this.m_splc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_splc.IsSplitterFixed = true;
			this.m_splc.Location = new System.Drawing.Point(0, 0);
			this.m_splc.Margin = new System.Windows.Forms.Padding(0, 3, 80, 20);
			this.m_splc.Name = "m_splc";
			// 
			// m_splc.Panel1
			// 
			this.m_splc.Panel1.Controls.Add(this.m_lbSerNum);
			this.m_splc.Panel1.Margin = new System.Windows.Forms.Padding(0, 0, 15, 0);
			this.m_splc.Panel1.Padding = new System.Windows.Forms.Padding(0, 0, 7, 0);
			this.m_splc.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_splc.Panel1MinSize = 50;
			// 
			// m_splc.Panel2
			// 
			this.m_splc.Panel2.Controls.Add(this.m_lbProd);
			this.m_splc.Panel2.Margin = new System.Windows.Forms.Padding(0, 0, 15, 0);
			this.m_splc.Panel2.Padding = new System.Windows.Forms.Padding(7, 0, 0, 0);
			this.m_splc.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_splc.Panel2MinSize = 50;
			this.m_splc.Size = new System.Drawing.Size(533, 261);
			this.m_splc.SplitterDistance = 266;
			this.m_splc.TabIndex = 26;
			// 
			// m_lbSerNum
			// 
			this.m_lbSerNum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_lbSerNum.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_lbSerNum.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_lbSerNum.FormattingEnabled = true;
			this.m_lbSerNum.Location = new System.Drawing.Point(0, 0);
			this.m_lbSerNum.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
			this.m_lbSerNum.Name = "m_lbSerNum";
			this.m_lbSerNum.Size = new System.Drawing.Size(259, 249);
			this.m_lbSerNum.TabIndex = 0;
			// 
			// m_lbProd
			// 
			this.m_lbProd.BackColor = System.Drawing.SystemColors.Control;
			this.m_lbProd.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_lbProd.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_lbProd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_lbProd.FormattingEnabled = true;
			this.m_lbProd.Location = new System.Drawing.Point(7, 0);
			this.m_lbProd.Margin = new System.Windows.Forms.Padding(20, 3, 3, 3);
			this.m_lbProd.Name = "m_lbProd";
			this.m_lbProd.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.m_lbProd.Size = new System.Drawing.Size(256, 249);
			this.m_lbProd.TabIndex = 0;
			// 
			// DeactivationPageIntro
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_tlp3);
			this.Name = "DeactivationPageIntro";
			this.Controls.SetChildIndex(this.m_tlp3, 0);
			this.m_tlp3.ResumeLayout(false);
			this.m_splc2.Panel1.ResumeLayout(false);
			this.m_splc2.Panel1.PerformLayout();
			this.m_splc2.Panel2.ResumeLayout(false);
			this.m_splc2.ResumeLayout(false);
			this.m_splc.Panel1.ResumeLayout(false);
			this.m_splc.Panel2.ResumeLayout(false);
			this.m_splc.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Object type that let Serial Num and ProdSer tables be easily displayed in a list control. 
		/// </summary>
		internal class LBSerialNumObject
		{
			private readonly string m_strSerialNumber;
			private readonly IList<Licence.Product> m_lstProducts;

			internal LBSerialNumObject(string strSerialNumber, IList<Licence.Product> lstProducts)
			{
				// The product list is held by reference, not copied; GetSerialNosToDeactivate
				// passes this same list on.
				m_strSerialNumber = strSerialNumber;
				m_lstProducts = lstProducts;
			}

			internal IList<Licence.Product> Products
			{
				get { return m_lstProducts; }
			}

			internal string SerialNumber
			{
				get { return m_strSerialNumber; }
			}

			/// <summary>
			/// Overwriten method to alow the Serial number object to be displayed properly in the ListBox.
			/// </summary>
			/// <returns>The display name for the Serial Number object</returns>
			public override string ToString()
			{
				// The ListBox shows ToString, so each row shows only the serial number.
				return m_strSerialNumber;
			}
		}
	}
}
