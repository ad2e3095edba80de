/*
 * Animates a twelve-frame busy indicator and keeps the places where it was drawn repainting. A
 * background ReliableTimer ticks every 50 ms, advances the frame and raises ImageChanged on the
 * timer thread. Each control that calls DrawSpinner has the rectangles it drew collected into a
 * region. On the next tick those regions are taken and invalidated on the control's UI thread
 * through BeginInvoke. While the spinner is toggled off, ticks do nothing, and Dispose ends the
 * timer thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZalriLio.Licensing.Client.ServerComms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
  /// <summary>
  /// Controls the animation of a page header spinner 
  /// </summary>
  class Spinner : IDisposable
  {
    ReliableTimer m_SpinnerTimer;
    bool m_fSpinnerSpinning;
    /// <summary>
    /// Index of the current frame, kept between 0 and 11 and read and written under lock(this).
    /// </summary>
    int m_SpinnerImage = 0;
    Image[] m_SpinnerImages = null;
    const int SPINNER_IMAGE_COUNT = 12;

    bool m_SpinnerNeedsRepaint = false;

    /// <summary>
    /// For each control, the union of rectangles drawn since the last repaint request. Access is
    /// locked on the dictionary because drawing runs on UI threads while ticks run on the timer
    /// thread.
    /// </summary>
    readonly Dictionary<Control, Region> m_mapWindowToRegion = new Dictionary<Control, Region>();

    public Spinner()
    {
      m_fSpinnerSpinning = true;
      ImageChanged = null;
      InitializeSpinner();
    }

    private void InitializeSpinner()
    {
      m_SpinnerTimer = new ReliableTimer("TreeList Animator");
      // At 50 ms per tick, a full cycle of 12 frames takes 600 ms.
      m_SpinnerTimer.Change(50);
      m_SpinnerTimer.Tick += SpinnerTimer_Tick;

      m_SpinnerImages = new Image[SPINNER_IMAGE_COUNT];
      for (int i = 0; i < SPINNER_IMAGE_COUNT; i++)
      {
        Image img = null;
        switch (i)
        {
          case 0: img = ClientResources.Spinner0; break;
          case 1: img = ClientResources.Spinner1; break;
          case 2: img = ClientResources.Spinner2; break;
          case 3: img = ClientResources.Spinner3; break;
          case 4: img = ClientResources.Spinner4; break;
          case 5: img = ClientResources.Spinner5; break;
          case 6: img = ClientResources.Spinner6; break;
          case 7: img = ClientResources.Spinner7; break;
          case 8: img = ClientResources.Spinner8; break;
          case 9: img = ClientResources.Spinner9; break;
          case 10: img = ClientResources.Spinner10; break;
          case 11: img = ClientResources.Spinner11; break;
        }

        Bitmap imgTmp = new Bitmap(img);
        // The pixel at (1, 1) sets the colour made transparent in a copy of each resource image,
        // so every frame needs its background colour at that point.
        Color color = imgTmp.GetPixel(1, 1); //use the top left dot as the transparent colour
        imgTmp.MakeTransparent(color);
        m_SpinnerImages[i] = imgTmp;
      }
    }

    
    public void Dispose()
    {
      m_SpinnerTimer.Dispose();

      if (m_SpinnerImages != null)
      {
        for (int i = 0; i < SPINNER_IMAGE_COUNT; i++)
        {
          if (m_SpinnerImages[i] != null)
          {
            m_SpinnerImages[i].Dispose();
            m_SpinnerImages[i] = null;
          }
        }
        m_SpinnerImages = null;
      }
    }

    Region GetRegion(Control window)
    {
      lock (m_mapWindowToRegion)
      {
        Region region;
        // A control's region starts empty on its first use, and again after each tick that takes
        // the regions.
        if (!m_mapWindowToRegion.TryGetValue(window, out region))
        {
          region = new Region();
          region.MakeEmpty();
          m_mapWindowToRegion.Add(window, region);
        }

        return region;
      }
    }

    /// <summary>
    /// expands the current region to include this Graphics Draw call. We will repaint later.
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="rect"></param>
    /// <param name="window"></param>
    public void DrawSpinner(Control window, Graphics graphics, Rectangle rect)
    {
      // The current frame is drawn now, and the rectangle is added to this control's region so
      // that the next tick invalidates it and the area is painted again with a later frame.
      graphics.DrawImage(SpinnerImage, rect);

      m_SpinnerNeedsRepaint = true;
      GetRegion(window).Union(rect);
    }

    public void ToggleSpinner()
    {
      m_fSpinnerSpinning = !m_fSpinnerSpinning;
    }

    void SpinnerTimer_Tick(object sender, EventArgs e)
    {
      // While toggled off, ticks neither advance the frame nor invalidate anything, so DrawSpinner
      // keeps drawing the same frame.
      if (!m_fSpinnerSpinning) return;

      // move to the next animation. Note we use a fake double-buffering technique so we don't get flicker
      // we repaint part of the page off-screen at intervals of the timer, then place the image on the page
      lock (this) // protection for m_SpinnerImage vs the SpinnerImage accessor.
      {
        m_SpinnerImage++;
        // For example, after frame 11 the index wraps back to 0.
        if (m_SpinnerImage >= SPINNER_IMAGE_COUNT) m_SpinnerImage = 0;
      }
      // Handlers run on the timer thread, not on the UI thread.
      FireImageChanged();

      if (m_SpinnerNeedsRepaint)
      {
        // The flag is cleared before the regions are taken, so a rectangle added by DrawSpinner
        // between the two steps may wait for a later tick.
        m_SpinnerNeedsRepaint = false; // yes this could miss some updates. if it does later spinner images will be ok.

        // repaint each window where the spinner has accumulated dirty pixels.
        Dictionary<Control, Region> regions;

        // first clear the windows and regions in place before trying to repaint, in case someone is still
        // trying to calculate a bounding rectangle at an inconvenient time
        lock (m_mapWindowToRegion)
        {
          // The map is copied and cleared under the lock, so rectangles drawn while invalidation
          // is queued go into fresh regions for the next tick.
          regions = new Dictionary<Control, Region>(m_mapWindowToRegion);
          m_mapWindowToRegion.Clear();
        }

        foreach (KeyValuePair<Control, Region> pair in regions)
        {
          // Can't let go of the closure variables because we're access them from MethodInvoker,
          // so copy them into locals which we won't cheat over.
          Control window = pair.Key;
          Region region = pair.Value;
          try
          {
            // Controls without a handle are skipped because BeginInvoke needs one, and Invalidate
            // then runs on the control's own thread, which then releases the region.
            if (window.IsHandleCreated)
            {
              window.BeginInvoke((MethodInvoker)delegate { window.Invalidate(region); region.Dispose(); });
            }
          }
          catch (InvalidOperationException)
          {
            // Event fires once more when pages are disposed of, at closure of client app.
          }
        }
      }
    }


    #region ImageChanged event
    /// <summary>
    /// ImageChanged is raised asynchronously to the main UI thread. DON'T DO UI STUFF IN HANDLERS!
    /// </summary>
    public EventHandler ImageChanged = null;

    /// <summary>
    /// Simply raise the event
    /// </summary>
    private void FireImageChanged() 
    {
      if (ImageChanged != null) ImageChanged(this, EventArgs.Empty);
    }
    #endregion

    #region SpinnerImage property
    /// <summary>
    /// Returns the current spinner image (this changes for each iteration of the spinner)
    /// </summary>
    public Image SpinnerImage
    {
      get
      {
        lock (this) // to stop m_SpinnerImages getting changed under us.
        {
          // Takes the same lock as the tick's index update, so the frame index is never read
          // partway through that update.
          return m_SpinnerImages[m_SpinnerImage];
        }
      }
    }
    #endregion
  }
}
