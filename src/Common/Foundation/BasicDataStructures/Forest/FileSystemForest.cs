/*
 * Builds file-system forests from static factories, each returning a FunctorBasedForest whose top
 * nodes are the supplied nodes. Children and leaf tests query DirectoryInfo nodes on demand, while
 * other nodes, such as files, have no children and are leaves. Two factories filter entries with a
 * wildcard search pattern, another filters subdirectories and files by separate include and
 * exclude regular expressions, and DirectoryForest lists subdirectories only. Nothing is cached:
 * each Children or IsLeaf call reads the directory again.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public sealed class FileSystemForest
  {
    public static IForest<T> Create<T>(IEnumerable<T> topNodes, string searchPattern)
    {
      if (topNodes == null)
      {
        topNodes = new EmptyEnumerable<T>();
      }
      if (searchPattern == null)
      {
        searchPattern = "*";
      }

      // The supplied topNodes object is captured and returned on every TopNodes query, so it is
      // enumerated anew each time.
      return new FunctorBasedForest<T>(delegate { return topNodes; })
      {
        ChildNodesFunctor = delegate(T t)
        {
          DirectoryInfo dI = t as DirectoryInfo;
          if (dI == null)
          {
            return new EmptyEnumerable<T>();
          }

          
          // The pattern, "*" when none is given, is applied to this one directory's entries, not
          // to the whole subtree.
          return torneTec.Common.Foundation.BasicDataStructures.Enumerable.WrapTypelessEnumerable<T>.Create(dI.GetFileSystemInfos(searchPattern));
        },
        IsLeafFunctor = delegate(T t)
        {
          DirectoryInfo dI = t as DirectoryInfo;
          if (dI == null)
          {
            return true;
          }
          else
          {
            return dI.GetFileSystemInfos(searchPattern).Length == 0;
          }
        }
      };

    }

    public static IForest<T> Create<T>(T topNode, string searchPattern)
    {
      List<T> l = new List<T>();
      // Casting to object allows a null check on an unconstrained T; a null node yields a forest
      // with no top nodes.
      if ((object)topNode != null)
      {
        l.Add(topNode);
      }
      return Create<T>(l, searchPattern);
    }
    /// <summary>
    /// A null regex imposes no condition. Example with include "^src" and exclude "test": "src"
    /// passes, "srctest" fails the exclude, and "lib" fails the include.
    /// </summary>
    private static bool SatisfiesRegularExpressions(string name, Regex includeRE, Regex excludeRE)
    {
      if (includeRE != null && !includeRE.IsMatch(name))
      {
        return false;
      }
      if (excludeRE != null && excludeRE.IsMatch(name))
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// An iterator, so the directory is read only when the result is enumerated; matching
    /// subdirectories come first, then matching files. The (T)(object) casts throw
    /// InvalidCastException unless T accepts DirectoryInfo and FileInfo, as FileSystemInfo or
    /// object do.
    /// </summary>
    private static IEnumerable<T> GetChildren<T>(T node, Regex dIRE, Regex dERE, Regex fIRE, Regex fERE)
    {
      DirectoryInfo dI = node as DirectoryInfo;
      if (dI == null) { yield break; }
      DirectoryInfo[] dIs = dI.GetDirectories();
      for (int i = 0; i < dIs.Length; i++)
      {
        DirectoryInfo tdI = dIs[i];
        if (SatisfiesRegularExpressions(tdI.Name, dIRE, dERE))
        {
          yield return (T)(object)tdI;
        }
      }
      dIs = null;
      FileInfo[] fIs = dI.GetFiles();
      for (int i = 0; i < fIs.Length; i++)
      {
        FileInfo tfI = fIs[i];
        if (SatisfiesRegularExpressions(tfI.Name, fIRE, fERE))
        {
          yield return (T)(object)tfI;
        }
      }
      fIs = null;
    }

    public static IForest<T> Create<T>(
      IEnumerable<T> topNodes,
      string directoryIncludeRegExpr,
      string directoryExcludeRegExpr,
      string fileIncludeRegExpr,
      string fileExcludeRegExpr)
    {
      if (topNodes == null)
      {
        topNodes = new EmptyEnumerable<T>();
      }

      Regex dIRE = null;
      // Each pattern is compiled once here, so a malformed expression throws ArgumentException
      // from Create rather than during traversal.
      if (directoryIncludeRegExpr != null) { dIRE = new Regex(directoryIncludeRegExpr); }
      Regex dERE = null;
      if (directoryExcludeRegExpr != null) { dERE = new Regex(directoryExcludeRegExpr); }
      Regex fIRE = null;
      if (fileIncludeRegExpr != null) { fIRE = new Regex(fileIncludeRegExpr); }
      Regex fERE = null;
      if (fileExcludeRegExpr != null) { fERE = new Regex(fileExcludeRegExpr); }


      FunctorBasedForest<T> f = new FunctorBasedForest<T>(delegate { return topNodes; });
      f.ChildNodesFunctor = delegate(T t) { return GetChildren<T>(t, dIRE, dERE, fIRE, fERE); };
      f.IsLeafFunctor = delegate(T t)
      {
        if (t is DirectoryInfo)
        {
          // Uses the filtered children, so a directory whose entries are all excluded by the
          // expressions is reported as a leaf.
          return CompareEnumerables.HasAtMostCountValues<T>(f.Children(t), 0);
        }
        else
        {
          return true;
        }
      };
      return f;
    }

    public static IForest<T> DirectoryForest<T>(IEnumerable<T> topNodes, string searchPattern)
    {
      if (topNodes == null)
      {
        topNodes = new EmptyEnumerable<T>();
      }
      if (searchPattern == null)
      {
        searchPattern = "*";
      }

      return new FunctorBasedForest<T>(delegate { return topNodes; })
      {
        ChildNodesFunctor = delegate(T t)
        {
          DirectoryInfo dI = t as DirectoryInfo;
          if (dI == null)
          {
            return new EmptyEnumerable<T>();
          }

          
          return torneTec.Common.Foundation.BasicDataStructures.Enumerable.WrapTypelessEnumerable<T>.Create(dI.GetDirectories(searchPattern));
        },
        IsLeafFunctor = delegate(T t)
        {
          DirectoryInfo dI = t as DirectoryInfo;
          if (dI == null)
          {
            return true;
          }
          else
          {
            // Files never appear in this forest; a directory is a leaf when no subdirectory
            // matches the pattern.
            return dI.GetDirectories(searchPattern).Length == 0;
          }
        }
      };

    }
  }
}
