/*
 * Renders a string for each item of type T. A properties delegate yields text, font, brush, layout
 * rectangle and string format for each call. Draw fills missing values from the graphics defaults,
 * then draws, and skips drawing when there is no text or the rectangle is empty. BoundingBox
 * returns that rectangle without measuring the text. Create builds the delegate from a simpler
 * text-and-rectangle function with fixed or default styling.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
	/// <summary>
	/// Draw item for displaying texts
	/// </summary>
	[ComVisible(false)]
	public class TextDrawItem<T> : DrawItemBase<T>
	{
		/// <summary>
		/// f maps t to a pair of text and rectangle; a null pair means nothing is drawn and the
		/// bounding box is empty. A null font, brush or format falls back per call: font and brush
		/// come from graphics, and the format becomes StringFormat.GenericDefault.
		/// </summary>
		public static IDrawItem<T> Create(Functor<T, Pair<string, RectangleF> > f, Font font, System.Drawing.Brush brush, StringFormat stringFormat)
		{
			return new TextDrawItem<T>(
					(IDrawItem<T> dI, IGraphics graphics, T t) => 
						{
							Pair<string, RectangleF> p = f(t);
							if (p == null)
							{
								return null;
							}
							Font ft = font;
							if (ft == null) 
								ft = graphics.GetDefaultFont();
							Brush b = brush;
							if (b == null)
								b = graphics.GetDefaultBrush(p.Second);
							StringFormat sf = stringFormat;
							// Because the format is always filled here, the graphics default
							// format in ExtractValues only applies to delegates not built by
							// Create.
							if (sf == null)
								sf = StringFormat.GenericDefault;
							return FTuple.Get<string, Font, Brush, RectangleF, StringFormat>(p.First, ft, b,p.Second, sf);
						});
		}

		public TextDrawItem(Functor<IDrawItem<T>, IGraphics, T, Quintuple<string, Font, Brush, RectangleF, StringFormat> > f)
		{
			drawPropertiesFunctor = f;
		}

		/// <summary>
		/// Returns false when the text is null or the rectangle is empty; RectangleF.IsEmpty holds
		/// when width or height is zero or less, so (10,10,0,20) draws nothing.
		/// </summary>
		bool ExtractValues(IGraphics graphics, Quintuple<string, Font, Brush, RectangleF, StringFormat> q, 
			out string text, out Font font, out Brush brush, out RectangleF rect, out StringFormat stringFormat)
		{
			text = q.First;
			font = q.Second;
			brush = q.Third;
			rect = q.Fourth;
			stringFormat = q.Fifth;
			if (text == null || rect.IsEmpty)
			{
				return false;
			}

			if (font == null)
				font = graphics.GetDefaultFont();
			
			if (brush == null)
				brush = graphics.GetDefaultBrush(rect);
			
			if (stringFormat == null)
				stringFormat = graphics.GetDefaultStringFormat();
			return true;
		}

		override public bool Draw(IGraphics graphics, T t)
		{
			Functor<IDrawItem<T>, IGraphics, T, Quintuple<string, Font, Brush, RectangleF, StringFormat> > dPF = drawPropertiesFunctor;
			if (dPF != null)
			{
				Quintuple<string, Font, Brush, RectangleF, StringFormat> q = dPF(this, graphics, t);
				
				string text; Font font; Brush brush; RectangleF rect; StringFormat stringFormat;
				if (q != null && ExtractValues(graphics, q, out text, out font, out brush, out rect, out stringFormat))
				{
					graphics.Graphics.DrawString(text, font, brush, rect, stringFormat);
				}
			}
			// Returns true whether or not anything was drawn.
			return true;
		}

		/// <summary>
		/// The delegate is invoked again here, apart from Draw. The result is the layout rectangle,
		/// not the measured extent of the text, and it is empty when there is no delegate or the
		/// delegate returns null.
		/// </summary>
		override public RectangleF BoundingBox(IGraphics graphics, T t)
		{
			Functor<IDrawItem<T>, IGraphics, T, Quintuple<string, Font, Brush, RectangleF, StringFormat> > dPF = drawPropertiesFunctor;
			if (dPF != null)
			{
				Quintuple<string, Font, Brush, RectangleF, StringFormat> q = dPF(this, graphics, t);
				if (q != null)
					return q.Fourth;
			}
			return new RectangleF();
		}

		Functor<IDrawItem<T>, IGraphics, T, Quintuple<string, Font, Brush, RectangleF, StringFormat> > drawPropertiesFunctor;
	}
}
