/*
 * Shows products in a borderless, single-column owner-drawn list that paints a filled circle in
 * the ColorBlob colour, white at first, before each item's text, and never takes keyboard focus
 * because WM_SETFOCUS is dropped.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
  internal class ListViewProducts : ListView
  {
    const int WM_SETFOCUS = 0x0007;

    Color m_colorBlob;
    internal ListViewProducts()
    {
      InitializeComponent();
    }

    void InitializeComponent()
    {
      Alignment = ListViewAlignment.Default;
      BorderStyle = BorderStyle.None;
      CausesValidation = false;
      Dock = DockStyle.Fill;
      HeaderStyle = ColumnHeaderStyle.None;
      Location = new System.Drawing.Point(3, 48);
      MultiSelect = false;
      Name = "m_lvActionProducts";
      Size = new System.Drawing.Size(420, 172);
      TabIndex = 34;
      TabStop = false;
      UseCompatibleStateImageBehavior = false;
      View = View.List;
      Scrollable = true;
      OwnerDraw = true;

      m_colorBlob = Color.White;
    }

    internal Color ColorBlob
    {
      get { return m_colorBlob; }
      set { m_colorBlob = value; }
    }

    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
      using (Brush b = new System.Drawing.SolidBrush(m_colorBlob))
      {
        // The circle's diameter is half the row height and it is inset by a quarter of the height,
        // so in a 16-pixel row an 8-pixel dot sits at (X+4, Y+4), centred in a square at the row's
        // left edge.
        e.Graphics.FillEllipse(b,
            new System.Drawing.RectangleF(
                new System.Drawing.PointF((float)(e.Bounds.X + 0.25 * e.Bounds.Height), e.Bounds.Y + (float)(0.25 * e.Bounds.Height)),
                new System.Drawing.SizeF(0.5f * e.Bounds.Height, 0.5f * e.Bounds.Height)
                ));



      }
      e.DrawText();
    }

    /// <summary>
    /// Overidden from Control. Swallows WM_SETFOCUS; all other messages are passed on.
    /// </summary>
    /// <param name="m"></param>
    protected override void WndProc(ref Message m)
    {
      switch (m.Msg)
      {
        case WM_SETFOCUS:
          return;
      }
      base.WndProc(ref m);
    }
  }
}
