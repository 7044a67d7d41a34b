using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.Foundation.GUIDataStructures.IGraphicsImpl;

namespace torneTec.Common.Foundation.GUIDataStructures.Controls
{
  /// <summary>
  /// A simple implementation for a control that contains an arbitrary number of nodes to draw.
  /// The DrawItem is set, which is drawn in the OnPaint method. Node visitors or other functions
  /// are not implemented and must be overridden or extended.
  /// </summary>
  [ComVisible(false)]
  public class DrawItemControl : UserControl, IViewControllerVisualization, IViewControllerProvider
  {
    private IDrawItem<Object> m_DrawItem = null;
    /// <summary>
    /// The draw item that is drawn by this object.
    /// </summary>
    public IDrawItem<Object> DrawItem
    {
      get
      {
        return m_DrawItem;
      }
      set
      {
        m_DrawItem = value;

        if (value != null)
        {
          // Measures the item with a control-backed graphics so the client area fits its bounding
          // box; the sizes are truncated to whole pixels.
          using (Graphics baseGraphics = this.CreateGraphics())
          {
            IGraphics g = CreateGraphics(baseGraphics);
            RectangleF boundBox = value.BoundingBox(g, null);
            ClientSize = new Size((int)boundBox.Width, (int)boundBox.Height);
          }

        }
      }
    }

    /// <summary>
    /// Creates a draw item control.
    /// </summary>
    public DrawItemControl()
    {
      // Double buffering avoids flicker when the whole item tree is redrawn on each paint.
      DoubleBuffered = true;
      m_Matrix = new Matrix();

      // Must run in the constructor so controllers are never null when the first event arrives.
      InitializeEventHandlers();
    }
    /// <summary>
    /// Returns a simple graphics object for drawing.
    /// This can be overridden.
    /// </summary>
    /// <param name="baseGraphics"></param>
    /// <returns></returns>
    public virtual IGraphics CreateGraphics(Graphics baseGraphics)
    {
      // Without a paint graphics object, one is created from the control itself.
      if (baseGraphics == null)
      {
        baseGraphics = this.CreateGraphics();
      }

      Pen pen = new Pen(Color.Black);
      Brush brush = Brushes.White;

      return new SimpleGraphics(baseGraphics, pen, brush, this.Font);
    }

    /// <summary>
    /// Finds a point, using a default range. Uses the visitor pattern to visit all found nodes.
    /// </summary>
    /// <param name="visitor">Visitor to visit nodes with when found.</param>
    /// <param name="p">Point to search nodes at.</param>
    /// <returns>True if canceled.</returns>
    public bool Find(IVisitor<Object> visitor, Point p)
    {
      // Searches with tolerances of 2 to 4 pixels around the point.
      return Find(visitor, p, 2, 4);
    }

    /// <summary>
    /// Finds a point with a specified search range in a increasing order. Uses the visitor pattern to visit all found nodes.
    /// </summary>
    /// <param name="visitor">Visitor to visit nodes with when found.</param>
    /// <param name="p">Point to search nodes at.</param>
    /// <param name="lowRange">Inital range.</param>
    /// <param name="highRange">Highest range to try.</param>
    /// <returns>True if canceled.</returns>
    public bool Find(IVisitor<Object> visitor, Point p, int lowRange, int highRange)
    {
      using (Graphics baseGraphics = this.CreateGraphics())
      {
        IGraphics g = CreateGraphics(baseGraphics);

        for (int r = lowRange; r <= highRange; r++)
        {
          // A tiny rectangle at the point grown by r on each side, so r = 2 gives a box about 4
          // pixels wide.
          RectangleF searchBounds = new RectangleF(new PointF(p.X, p.Y), new SizeF(0.01f, 0.01f));
          searchBounds.Inflate(r,r);
          // Returns as soon as a pass reports false; further passes only run while each returns
          // true.
          if (!m_DrawItem.Find(g, visitor, searchBounds, null))
            return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Finds a point with a rectangle-area. Uses the visitor pattern to visit all found nodes.
    /// </summary>
    /// <param name="visitor">Visitor to visit nodes with when found.</param>
    /// <param name="rect">Point to search nodes with.</param>
    /// <returns>True if canceled.</returns>
    public bool Find(IVisitor<Object> visitor, Rectangle rect)
    {
      using (Graphics baseGraphics = this.CreateGraphics())
      {
        IGraphics g = CreateGraphics(baseGraphics);
        RectangleF fRect = new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
        return m_DrawItem.Find(g, visitor, fRect, null);
      }
    }

    /// <summary>
    /// On paint will draw the draw item.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // Read once so a concurrent change of DrawItem cannot null it between the check and the
      // draw.
      IDrawItem<Object> drawItem = DrawItem;

      if (drawItem != null)
      {
        drawItem.Draw(CreateGraphics(e.Graphics), null);
      }
    }

    #region IViewControllerVisualization Members
    private IViewController m_ViewController;

    /// <summary>
    /// >Returns the view controller used for view controlling.
    /// </summary>
    /// <remarks>
    /// Returning a valid view controller.
    /// </remarks>
    public IViewController ViewController
    {
      get
      {
        return m_ViewController;
      }
      set
      {
        // Assigning null installs the simple default, so the event handlers can always call the
        // controller.
        if (value == null)
          m_ViewController = new SimpleViewController();
        else
          m_ViewController = value;
      }
    }

    private IViewControllerMouse m_ViewControllerMouse;

    /// <summary>
    /// Returns a view controller used for mouse event handling.
    /// </summary>
    public IViewControllerMouse ViewControllerMouse
    {
      get
      {
        return m_ViewControllerMouse;
      }
      set
      {
        if (value == null)
          m_ViewControllerMouse = new SimpleViewControllerMouse();
        else
          m_ViewControllerMouse = value;
      }
    }

    private IViewControllerDragDrop m_ViewControllerDragDrop;

    /// <summary>
    /// Returns a view controller used for drag and drop event handling.
    /// </summary>
    public IViewControllerDragDrop ViewControllerDragDrop
    {
      get
      {
        return m_ViewControllerDragDrop;
      }
      set
      {
        if (value == null)
          m_ViewControllerDragDrop = new SimpleViewControllerDragDrop();
        else
          m_ViewControllerDragDrop = value;
      }
    }

    private IViewControllerKey m_ViewControllerKey;

    /// <summary>
    /// Returns a view controller used for key event handling.
    /// </summary>
    public IViewControllerKey ViewControllerKey
    {
      get
      {
        return m_ViewControllerKey;
      }
      set
      {
        if (value == null)
          m_ViewControllerKey = new SimpleViewControllerKey();
        else
          m_ViewControllerKey = value;
      }
    }

    Matrix m_Matrix;

    #endregion

    ViewControllerEventArgs CreateEventArgs(object sender, EventArgs e)
    {
      SimpleViewControllerEventArgs newArgs = new SimpleViewControllerEventArgs();
      // Controllers receive the original WinForms arguments wrapped, so they can reach mouse or
      // key details.
      newArgs.SetOriginalEventArgs(e);

      return newArgs;
    }

    void InitializeEventHandlers()
    {
      // Setting null here installs the default controllers before any handler is attached.
      ViewController = null;
      ViewControllerDragDrop = null;
      ViewControllerKey = null;
      ViewControllerMouse = null;

      // Each event is forwarded to whichever controller is current at the time, so replacing a
      // controller later takes effect immediately.
      Click += delegate(object sender, EventArgs e) { ViewController.Click(this, CreateEventArgs(sender, e)); };
      DoubleClick += delegate(object sender, EventArgs e) { ViewController.DoubleClick(this, CreateEventArgs(sender, e)); };
      DragDrop += delegate(object sender, DragEventArgs e) { ViewControllerDragDrop.DragDrop(this, CreateEventArgs(sender, e)); };
      DragEnter += delegate(object sender, DragEventArgs e) { ViewControllerDragDrop.DragEnter(this, CreateEventArgs(sender, e)); };
      DragLeave += delegate(object sender, EventArgs e) { ViewControllerDragDrop.DragLeave(this, CreateEventArgs(sender, e)); };
      DragOver += delegate(object sender, DragEventArgs e) { ViewControllerDragDrop.DragOver(this, CreateEventArgs(sender, e)); };
      MouseDown += delegate(object sender, MouseEventArgs e) { ViewControllerMouse.MouseDown(this, CreateEventArgs(sender, e)); };
      MouseMove += delegate(object sender, MouseEventArgs e) { ViewControllerMouse.MouseMove(this, CreateEventArgs(sender, e)); };
      MouseUp += delegate(object sender, MouseEventArgs e) { ViewControllerMouse.MouseUp(this, CreateEventArgs(sender, e)); };
      KeyDown += delegate(object sender, KeyEventArgs e) { ViewControllerKey.KeyDown(this, CreateEventArgs(sender, e)); };
      KeyPress += delegate(object sender, KeyPressEventArgs e) { ViewControllerKey.KeyPress(this, CreateEventArgs(sender, e)); };
      KeyUp += delegate(object sender, KeyEventArgs e) { ViewControllerKey.KeyUp(this, CreateEventArgs(sender, e)); };
    }
  }
}
