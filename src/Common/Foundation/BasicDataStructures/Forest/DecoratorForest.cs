/*
 * Forwards every forest query to a wrapped forest, which is exposed read-only through Decorated.
 * When the wrapped forest is null, top nodes and children are empty and every node is a leaf. The
 * batch forms still yield one result per input node in that case. Dispose drops the reference
 * before the base disposal, so later queries fall back to those null results.
 */
using System.Collections.Generic;
using System.Text;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class DecoratorForest<T> : BasicForest<T>
  {
    private IForest<T> m_Decorated;
    /// <summary>
    /// The setter is private, so the wrapped forest is fixed at construction and is only cleared by
    /// Dispose.
    /// </summary>
    public IForest<T> Decorated { get { return m_Decorated; } private set { m_Decorated = value; } }

    public DecoratorForest(IForest<T> f)
    {
      Decorated = f;
    }

    public override IEnumerable<T> TopNodes { get { if (m_Decorated == null) { return new EmptyEnumerable<T>(); } else { return m_Decorated.TopNodes; } } }
    public override IEnumerable<T> Children(T t) { if (m_Decorated == null) { return new EmptyEnumerable<T>(); } else { return m_Decorated.Children(t); } }
    public override IEnumerable<IEnumerable<T>> Children(IEnumerable<T> eN) { if (m_Decorated == null) { return new FunctorApplyEnumerable<T, IEnumerable<T>>(t => { return new EmptyEnumerable<T>(); }, eN); } else { return m_Decorated.Children(eN); } }
    public override bool IsLeaf(T t) { if (m_Decorated == null) { return true; } else { return m_Decorated.IsLeaf(t); } }
    public override IEnumerable<bool> IsLeaf(IEnumerable<T> eN) { if (m_Decorated == null) { return new FunctorApplyEnumerable<T, bool>(a => { return true; }, eN); } else { return m_Decorated.IsLeaf(eN); } }

    public override void Dispose()
    {
      Decorated = null;
      base.Dispose();
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("DecoratorForest(");
      DebugHelper.AppendDebugInfo(this, sb, true);
      sb.Append(")");
      return sb.ToString();
    }
  }
}
