/*
 * Decorates a child draw item with a transform matrix. Draw, BoundingBox and Find each save the
 * graphics state, multiply the stored matrix into the current transform, and delegate to the
 * child. The state is restored in finally, so the transform never leaks to later drawing, even
 * when the child throws.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
	/// <summary>
	/// Decorator for IDrawItem that applies a transform to the matrix while drawing
	/// </summary>
	[ComVisible(false)]
	public class TransformMatrixDrawItem<T> : DrawItemBase<T>
	{
		public TransformMatrixDrawItem(Matrix transform, IDrawItem<T> child)
		{
			// The matrix reference is stored as given, so later changes to it affect every
			// subsequent call.
			m_TransformMatrix = transform;
			m_Child = child;
		}

		override public bool Draw(IGraphics graphics, T t)
		{
			Graphics g = graphics.Graphics;
			GraphicsState gs = g.Save();
			try
			{
				// MultiplyTransform prepends by default, so child coordinates pass through this
				// matrix first. For example, with an existing translation of (100,0) and a scale
				// of 2, the child point (5,0) becomes (10,0) and then (110,0).
				g.MultiplyTransform(m_TransformMatrix);
				return m_Child.Draw(graphics, t);
			}
			finally
			{
				g.Restore(gs);
			}
		}

		override public RectangleF BoundingBox(IGraphics graphics, T t)
		{
			Graphics g = graphics.Graphics;
			GraphicsState gs = g.Save();
			try
			{
				g.MultiplyTransform(m_TransformMatrix);
				// The child computes its box under the transformed graphics; the returned
				// rectangle is passed through untransformed.
				return m_Child.BoundingBox(graphics, t);
			}
			finally
			{
				g.Restore(gs);
			}
		}

		override public bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
		{
			Graphics g = graphics.Graphics;
			GraphicsState gs = g.Save();
			try
			{
				g.MultiplyTransform(m_TransformMatrix);
				return m_Child.Find(graphics, visitor, rect, t);
			}
			finally
			{
				g.Restore(gs);
			}
		}

		Matrix m_TransformMatrix;
		IDrawItem<T> m_Child;
	}
}
