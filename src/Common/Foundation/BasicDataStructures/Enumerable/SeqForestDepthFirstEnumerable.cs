namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable;

#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;

#endregion

/// <summary>
/// Utility methods for ISeqForest{TSource} to create enumerables based on the given forest.
/// </summary>
[ComVisible(false)]
public static class SeqForestDepthFirstEnumerable
{
    /// <summary>
    /// Enumerate the forest in depth first into a LinkedList.
    /// </summary>
    /// <typeparam name="TSource">Value type of the forest.</typeparam>
    /// <param name="forest">Forest base.</param>
    /// <param name="nodes">Nodes to start, usually the top nodes of the forst.</param>
    /// <returns>The enumerable.</returns>
    public static IEnumerable<TSource> Create<TSource>(
        ISeqForest<TSource> forest, params IEnumerable<TSource>[] nodes)
    {
        // AsEnumerable selects the IEnumerable overload, so this params overload does not call
        // itself.
        return SeqForestDepthFirstEnumerable.Create(forest, nodes.AsEnumerable());
    }

    /// <summary>
    /// Enumerate the forest in depth first into a LinkedList.
    /// </summary>
    /// <typeparam name="TSource">Value type of the forest.</typeparam>
    /// <param name="forest">Forest base.</param>
    /// <param name="nodes">Nodes to start, usually the top nodes of the forst.</param>
    /// <returns>The enumerable.</returns>
    public static IEnumerable<TSource> Create<TSource>(
        ISeqForest<TSource> forest, IEnumerable<IEnumerable<TSource>> nodes)
    {
        // Construction is lazy: forest and nodes are only stored here and are first used when an
        // enumerator is requested.
        return new SeqForestDepthFirstEnumerable<TSource>(forest, nodes);
    }

    /// <summary>
    /// Enumerate the forest in depth first into a LinkedList.
    /// </summary>
    /// <typeparam name="TSource">Value type of the forest.</typeparam>
    /// <typeparam name="TTarget">Value type of the target enumeration.</typeparam>
    /// <param name="forest">Forest base.</param>
    /// <param name="extractor">Value extractor.</param>
    /// <param name="nodes">Nodes to start, usually the top nodes of the forst.</param>
    /// <returns>The enumerable.</returns>
    public static IEnumerable<TTarget> Create<TSource, TTarget>(
        ISeqForest<TSource> forest,
        Functor<Containers.LinkedList<TSource>, TTarget> extractor,
        IEnumerable<IEnumerable<TSource>> nodes)
    {
        // The extractor receives a linked list of TSource values for each visited position and
        // turns it into one TTarget value; it runs during enumeration, not here.
        return new SeqForestDepthFirstGeneralEnumerable<TSource, TTarget>(forest, extractor, nodes);
    }
}

/// <summary>
/// Enumerator for the SeqForestDepthFirstEnumerable.
/// </summary>
/// <typeparam name="TSource">Type of element the forest holds.</typeparam>
internal sealed class SeqForestDepthFirstEnumerable<TSource> : IEnumerable<TSource>
{
    #region Fields

    /// <summary>
    /// The forest to enumerate.
    /// </summary>
    private readonly ISeqForest<TSource> forest;

    /// <summary>
    /// The start nodes for enumeration.
    /// </summary>
    private readonly IEnumerable<IEnumerable<TSource>> nodes;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SeqForestDepthFirstEnumerable&lt;TSource&gt;"/> class.
    /// </summary>
    /// <param name="forest">The forest.</param>
    /// <param name="nodes">The nodes.</param>
    internal SeqForestDepthFirstEnumerable(ISeqForest<TSource> forest, IEnumerable<IEnumerable<TSource>> nodes)
    {
        // Neither argument is checked for null here; a null argument only fails later, when the
        // enumerator created in GetEnumerator uses it.
        this.forest = forest;
        // The start sequence is kept by reference and not copied, so changes to it before
        // enumeration affect what is visited.
        this.nodes = nodes;
    }

    #endregion

    #region IEnumerable<TSource> Members

    /// <summary>
    /// Returns an enumerator.
    /// </summary>
    /// <returns>The enumerator.</returns>
    public IEnumerator<TSource> GetEnumerator()
    {
        // Each call creates a separate enumerator over the same forest and start nodes, so
        // enumerations run independently and start from the beginning every time.
        return new SeqForestDepthFirstEnumerator<TSource>(this.forest, this.nodes);
    }

    /// <summary>
    /// Returns an enumerator.
    /// </summary>
    /// <returns>The enumerator.</returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        // Routes the non-generic interface through the generic implementation so both paths behave
        // the same.
        return ((IEnumerable<TSource>)this).GetEnumerator();
    }

    #endregion
}

/// <summary>
/// Enumerator for the SeqForestDepthFirstEnumerable.
/// </summary>
/// <typeparam name="T">Type of element the forest holds.</typeparam>
/// <typeparam name="R">Type of value to extract from the enumeration.</typeparam>
[ComVisible(false)]
public class SeqForestDepthFirstGeneralEnumerable<T, R> : IEnumerable<R>
{
    #region Fields

    /// <summary>
    /// The forest to enumerate.
    /// </summary>
    private readonly ISeqForest<T> forest;

    /// <summary>
    /// The start nodes for enumeration.
    /// </summary>
    private readonly IEnumerable<IEnumerable<T>> nodes;

    /// <summary>
    /// The extractor function for the values.
    /// </summary>
    private readonly Functor<Containers.LinkedList<T>, R> extractor;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="SeqForestDepthFirstGeneralEnumerable&lt;T, R&gt;"/> class.
    /// </summary>
    /// <param name="forest">The forest.</param>
    /// <param name="extractor">The extractor functor.</param>
    /// <param name="nodes">The nodes.</param>
    public SeqForestDepthFirstGeneralEnumerable(ISeqForest<T> forest, Functor<Containers.LinkedList<T>, R> extractor, IEnumerable<IEnumerable<T>> nodes)
    {
        // As with the non-general variant, nothing is checked for null here; failures surface only
        // when enumeration starts.
        this.forest = forest;
        this.extractor = extractor;
        // The start nodes are stored by reference and read only when an enumerator is created, so
        // each enumeration sees their current contents.
        this.nodes = nodes;
    }

    #region IEnumerable<R> Members

    /// <summary>
    /// Returns an enumerator.
    /// </summary>
    /// <returns>The enumerator.</returns>
    public IEnumerator<R> GetEnumerator()
    {
        // The extractor is passed through unchanged and is invoked by the enumerator, once per
        // produced value.
        return new SeqForestDepthFirstGeneralEnumerator<T, R>(this.forest, this.extractor, this.nodes);
    }

    /// <summary>
    /// Returns an enumerator.
    /// </summary>
    /// <returns>The enumerator.</returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        // Delegates to the generic implementation so both interfaces produce the same values in
        // the same order.
        return ((IEnumerable<R>)this).GetEnumerator();
    }

    #endregion
}
