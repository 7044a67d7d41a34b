/*
 * Yields every element whose key repeats an earlier key, in two phases. While the source is read,
 * each repeat occurrence is yielded at once and its key recorded. Once the source is exhausted,
 * the remembered first occurrence of each repeated key is yielded. For keys a and b with source
 * a1, b1, a2, a3, the output is a2, a3, then a1; elements with unique keys never appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public sealed class DuplicatesEnumerator<TSource, TKey> : IEnumerator<TSource>
  {
    private readonly ISet<TKey> duplicateKeys;

    private readonly Functor<TSource, TKey> keySelector;

    private readonly IEnumerator<TSource> source;

    /// <summary>
    /// First element seen for each key, compared with the supplied comparer; phase two reads its
    /// output from here.
    /// </summary>
    private readonly IDictionary<TKey, TSource> visited;

    private IEnumerator<TKey> duplicateKeysIterator;

    /// <summary>
    /// 1 while streaming the source, 2 while emitting first occurrences, -1 after Dispose.
    /// </summary>
    private int state;

    public DuplicatesEnumerator(IEnumerator<TSource> source, Functor<TSource, TKey> keySelector)
      : this(source, keySelector, EqualityComparer<TKey>.Default)
    {
    }

    public DuplicatesEnumerator(IEnumerator<TSource> source, Functor<TSource, TKey> keySelector,
      IEqualityComparer<TKey> comparer)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      if (keySelector == null)
      {
        throw new ArgumentNullException("keySelector");
      }

      this.visited = new Dictionary<TKey, TSource>(comparer);
      this.duplicateKeys = new HashSet<TKey>(comparer);
      this.state = 1;

      this.source = source;
      this.keySelector = keySelector;
    }

    public TSource Current
    {
      get;
      private set;
    }

    object IEnumerator.Current
    {
      get
      {
        return this.Current;
      }
    }

    public void Dispose()
    {
      this.visited.Clear();
      this.duplicateKeys.Clear();
      if (this.duplicateKeysIterator != null)
      {
        this.duplicateKeysIterator.Dispose();
      }

      this.Current = default(TSource);
      this.state = -1;

      this.source.Dispose();
    }

    public bool MoveNext()
    {
      while (this.source.MoveNext())
      {
        var element = this.source.Current;
        var key = this.keySelector(element);
        TSource match;
        if (this.visited.TryGetValue(key, out match))
        {
          this.Current = element;
          this.duplicateKeys.Add(key);
          return true;
        }

        this.visited.Add(key, element);
      }

      switch (this.state)
      {
        case 1:
          // The key set is enumerated only after the source has ended, so nothing is added to it
          // while it is being walked.
          this.duplicateKeysIterator = this.duplicateKeys.GetEnumerator();
          this.state = 2;
          goto case 2;
        case 2:
          while (this.duplicateKeysIterator.MoveNext())
          {
            this.Current = this.visited[this.duplicateKeysIterator.Current];
            return true;
          }

          // Reaching the end disposes this enumerator, which clears both collections and disposes
          // the source.
          this.Dispose();
          break;
      }

      return false;
    }

    public void Reset()
    {
      throw new NotSupportedException();
    }
  }
}
