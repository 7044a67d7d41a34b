/*
 * Forwards every forest query unchanged to a wrapped forest and adds only an identity for
 * debugging. Each instance takes the next value of a static counter, and ToString shows that
 * number together with the given name. When the wrapped forest is null, top nodes and children are
 * empty and every node is a leaf.
 */
using System.Collections.Generic;
using System.Text;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class DebugForest<T> : BasicForest<T>
  {
    /// <summary>
    /// Shared by all instances: the first DebugForest created gets ID 0, the second 1, and so on.
    /// </summary>
    private static int s_ID = 0;
    private int ID;
    private string name;
    private IForest<T> m_Decorated;
    private IForest<T> Decorated { get { return m_Decorated; } set { m_Decorated = value; } }

    public DebugForest(string name, IForest<T> f)
    {
      this.name = name;
      this.ID = s_ID++;
      Decorated = f;
    }

    public override IEnumerable<T> TopNodes { get { if (m_Decorated == null) { return new EmptyEnumerable<T>(); } else { return m_Decorated.TopNodes; } } }
    public override IEnumerable<T> Children(T t) { if (m_Decorated == null) { return new EmptyEnumerable<T>(); } else { return m_Decorated.Children(t); } }
    /// <summary>
    /// Even with no wrapped forest, the batch form yields one empty sequence per input node, so
    /// callers can still pair results with inputs.
    /// </summary>
    public override IEnumerable<IEnumerable<T>> Children(IEnumerable<T> eN) { if (m_Decorated == null) { return new FunctorApplyEnumerable<T, IEnumerable<T>>(t => { return new EmptyEnumerable<T>(); }, eN); } else { return m_Decorated.Children(eN); } }
    public override bool IsLeaf(T t) { if (m_Decorated == null) { return true; } else { return m_Decorated.IsLeaf(t); } }
    public override IEnumerable<bool> IsLeaf(IEnumerable<T> eN) { if (m_Decorated == null) { return new FunctorApplyEnumerable<T, bool>(a => { return true; }, eN); } else { return m_Decorated.IsLeaf(eN); } }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("DebugForest(");
      sb.Append(ID);
      sb.Append(", ");
      sb.Append(this.name);
      sb.Append(")");
      return sb.ToString();
    }

    public override void Dispose()
    {
      // Dropping the reference makes later queries take the null branches, giving empty children
      // and leaf answers.
      Decorated = null;
      base.Dispose();
    }
  }
}
