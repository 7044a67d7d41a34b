using System.Drawing;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.IGraphicsImpl
{
    /// <summary>
    /// Graphics holding explicitly settable defaults for pen, brush, font and stringformat
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleGraphics : GraphicsBase
    {
        #region Public Methods


        /// <summary>
        /// Set a new default pen explicitly not just relying on IGraphics
        /// </summary>

        public void SetDefaultPen(Pen pen)
        {
            m_DefaultPen = pen;
        }


        /// <summary>
        /// Set a default brush explicitly not just relying on IGraphics
        /// </summary>

        public void SetDefaultBrush(Brush brush)
        {
            m_DefaultBrush = brush;
        }

        /// <summary>
        /// Set default brush functor explicitly
        /// </summary>

        public void SetDefaultBrushFunctor(Functor<RectangleF, Brush> f)
        {
            m_DefaultBrushFunctor = f;
        }

        public void SetDefaultBrushFunctorToBase()
        {
            // Copies the functor from the IGraphics passed to the IGraphics constructor. With the
            // Graphics-based constructor m_IGraphics stays null, so this call throws.
            m_DefaultBrushFunctor = m_IGraphics.GetDefaultBrushForRectFunctor();
        }


        /// <summary>
        /// Set a default font explicitly not just relying on IGraphics
        /// m_Graphics stays the same 
        /// this seems a very hacky possibility to change the default font 
        /// </summary>

        public void SetDefaultFont(Font font)
        {
            m_DefaultFont = font;
        }


        /// <summary>
        /// Set a default stringformat explicitly not just relying on IGraphics
        /// </summary>

        public void SetDefaultStringFormat(StringFormat stringFormat)
        {
            m_StringFormat = stringFormat;
        }


        /// <summary>
        /// Constructor
        /// </summary>

        public SimpleGraphics(Graphics graphics,
            Pen defaultPen, Brush defaultBrush, Font defaultFont)
        {
            // This constructor leaves m_IGraphics null, so SetDefaultBrushFunctorToBase must not
            // be called on such an instance.
            m_Graphics = graphics;

            m_DefaultPen = defaultPen;
            m_DefaultBrush = defaultBrush;
            m_DefaultFont = defaultFont;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphics"></param>
        public SimpleGraphics(IGraphics graphics)
        {
            // Kept so SetDefaultBrushFunctorToBase can later restore the wrapped object's brush
            // functor; pen, brush and font are copied once here and do not follow later changes on
            // it.
            m_IGraphics = graphics;
            m_Graphics = graphics.Graphics;
            m_DefaultPen = graphics.GetDefaultPen();
            m_DefaultBrush = graphics.GetDefaultBrush();
            m_DefaultFont = graphics.GetDefaultFont();
        }

        #endregion Public Methods


        #region IGraphics Implementation


        /// <summary>
        /// Retrieves the held Graphics instance
        /// </summary>

        public override Graphics Graphics
        {
            get { return m_Graphics; }
        }


        /// <summary>
        /// Retrieves the default Pen
        /// </summary>

        public override Pen GetDefaultPen()
        {
            return m_DefaultPen;
        }


        /// <summary>
        /// Retrieves the default Brush
        /// </summary>

        public override Brush GetDefaultBrush()
        {
            return m_DefaultBrush;
        }

        public override Brush GetDefaultBrush(RectangleF rect)
        {
            var f = m_DefaultBrushFunctor;
            // With no functor set, every rectangle gets the same fixed default brush; the
            // rectangle is ignored.
            if (f is null) return GetDefaultBrush();
            return f(rect);
        }

        public override Functor<RectangleF, Brush> GetDefaultBrushForRectFunctor()
        {
            var f = m_DefaultBrushFunctor;
            // A functor set here takes precedence; otherwise the base class supplies one, so a
            // rect-based brush is always available from this level.
            if (!(f is null)) return f;
            return base.GetDefaultBrushForRectFunctor();
        }


        /// <summary>
        /// Retrieves the default graphical font
        /// </summary>

        public override Font GetDefaultFont()
        {
            return m_DefaultFont;
        }


        /// <summary>
        /// Retrieves the default graphical stringformat
        /// </summary>

        public override StringFormat GetDefaultStringFormat()
        {
            var f = m_StringFormat;
            // A string format set here takes precedence; otherwise the base class default is used.
            if (!(f is null)) return f;
            return base.GetDefaultStringFormat();
        }


        #endregion IGraphics Implementation



        /// <summary>
        /// Set only by the IGraphics constructor; null when built from a plain Graphics.
        /// </summary>
        private IGraphics m_IGraphics;
        /// <summary>
        /// Holds an instance of System.Drawing.Graphics
        /// </summary>

        private Graphics m_Graphics;


        /// <summary>
        /// Holds Pen instance
        /// </summary>

        private Pen m_DefaultPen;


        /// <summary>
        /// Holds Brush instance
        /// </summary>

        private Brush m_DefaultBrush;

        /// <summary>
        /// Null means rectangle-independent: GetDefaultBrush(RectangleF) then falls back to
        /// m_DefaultBrush.
        /// </summary>
        private Functor<RectangleF, Brush> m_DefaultBrushFunctor;
        /// <summary>
        /// Holds Font instance
        /// </summary>

        private Font m_DefaultFont;


        /// <summary>
        /// Holds stringformat instance
        /// </summary>

        private StringFormat m_StringFormat;
    }
}
