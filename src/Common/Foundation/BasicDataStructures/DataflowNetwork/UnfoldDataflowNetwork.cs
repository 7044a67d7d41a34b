using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
  /// <summary>
  /// An unfold dataflow network is a dataflow network that is obtained from unfolding another
  /// dataflow network along the composite block structure of the latter dataflow network. The unfold
  /// dataflow network is thus needed to describe a certain composite block completely, since the
  /// block structure is no longer used. A composite block is obtained by applying the composite functor
  /// of the unfold dataflow network <see cref="DataflowNetworkUnfoldExtensions.Unfold(IDataflowNetwork{BF, PF}, Functor{BF, IEnumerable{BF}}, Functor{PF, BF, IEnumerable{PF}}, Functor{PF, BF, BF})"/>
  /// or <see cref="DataflowNetworkUnfoldExtensions.Unfold(IDataflowNetwork{BF, PF}, Functor{BF, IEnumerable{BF}}, Functor{PF, BF, IEnumerable{PF}})"/>
  /// to the basic block of the basic dataflow network. To actually unfold the hierarchical dataflow network
  /// <see cref="DataflowUnfolding"/> object must be used.
  /// </summary>
  /// <typeparam name="BF">The basic block type used for describing the structure of blocks and their port properties.</typeparam>
  /// <typeparam name="PF">The basic port type used for describing the structure of blocks and their port properties.</typeparam>
  /// <typeparam name="BU">The unfolded block type used to instantiate blocks in the unfolded dataflow network.</typeparam>
  /// <typeparam name="PU">The unfolded port type used to instantiate ports in the unfolded dataflow network.</typeparam>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class UnfoldDataflowNetwork<BF, PF, BU, PU> : DataflowNetworkBase<BU, PU>
  {
    /// <summary>
    /// Top block of the unfold dataflow network.
    /// </summary>
    private BU topBlock;

    /// <summary>
    /// See property <see cref="CreateUnfoldedBlockFunctor"/>
    /// </summary>
    private Functor<BU, BF, BU> createUnfoldedBlockFunctor;

    /// <summary>
    /// See property <see cref="LastBlockFunctor"/>
    /// </summary>
    private Functor<BU, BF> lastBlockFunctor;

    /// <summary>
    /// See property <see cref="ParentUnfoldedBlockFunctor"/>
    /// </summary>
    private Functor<BU, BU> parentUnfoldedBlockFunctor;

    /// <summary>
    /// See property <see cref="CreateUnfoldedPortFunctor"/>
    /// </summary>
    private Functor<BU, PF, PU> createUnfoldedPortFunctor;

    /// <summary>
    /// See property <see cref="UnfoldedPortPartsFunctor"/>
    /// </summary>
    private Functor<PU, Pair<BU, PF>> unfoldedPortPartsFunctor;

    /// <summary>
    /// See property <see cref="TypeFunctor"/>
    /// </summary>
    private Functor<BF, IDataflowNetwork<BF, PF>> typeFunctor;

    /// <summary>
    /// See property <see cref="FromTypePortFunctor"/>
    /// </summary>
    private Functor<PF, BF, PF> fromTypePortFunctor;

    /// <summary>
    /// See property <see cref="ToTypePortFunctor"/>
    /// </summary>
    private Functor<PF, IDataflowNetwork<BF, PF>, PF> toTypePortFunctor;

    /// <summary>
    /// The <see cref="IEqualityComparer{T}"/> object used to determine
    /// whether two unfolded block objects are equal.
    /// </summary>
    private IEqualityComparer<BU> unfoldedBlockEqualityComparer;

    /// <summary>
    /// The <see cref="IEqualityComparer{T}"/> object used to determine
    /// whether two unfolded port objects are equal.
    /// </summary>
    private IEqualityComparer<PU> unfoldedPortEqualityComparer;

    /// <summary>
    /// Get the dataflow network type from the folded block of the last level.
    /// </summary>
    /// <param name="block">Unfolded block that helps retrieving the folded block of
    /// the last level, that gives information on the actual dataflow network type.</param>
    /// <returns>Dataflow network instance of the white box type corresponding to <paramref name="block"/>.</returns>
    private IDataflowNetwork<BF, PF> GetTypeOfLastFoldedBlock(BU block)
    {
      // Every unfolded block must resolve to a folded block whose type is a white box network; a
      // block whose type functor cannot provide one cannot be expanded.
      BF fBlock = lastBlockFunctor.Invoke(block);
      return typeFunctor.Invoke(fBlock);
    }

    /// <summary>
    /// Get the dataflow network type from the folded block one level above the last level.
    /// </summary>
    /// <param name="block">The unfolded block that helps retrieving the folded block of the second last level,
    /// that gives information on the actual dataflow network type.</param>
    /// <returns>Dataflow network instance of the white box type corresponding to
    /// the second innermost mask corresponding to <paramref name="block"/>.</returns>
    private IDataflowNetwork<BF, PF> GetTypeOfSecondLastFoldedBlock(BU block)
    {
      // Moves one level up before reading the last folded block, so the type returned is that of
      // the enclosing level, not of this block.
      block = parentUnfoldedBlockFunctor.Invoke(block);
      BF fBlock = lastBlockFunctor.Invoke(block);
      return typeFunctor.Invoke(fBlock);
    }

    /// <summary>
    /// Helper to calculate the outer connections of an unfolded port.
    /// </summary>
    /// <param name="port">The port whose connections to calculate.</param>
    /// <param name="portsFunctor">
    /// The functor that is used to determine which connections to calculate. This functor gets
    /// two arguments, a dataflow network instance of the white box type as first argument and
    /// a port as second argument. In order to calculate the outer connections, the implementation
    /// of this functor typically calls <see cref="IDataflowNetwork{BF, PF}.GetOuterSuccessors(PF)"/> or
    /// <see cref="IDataflowNetwork{BF, PF}.GetOuterPredecessors(PF)"/> on the white box type passed.
    /// </param>
    /// <returns>The connections as determined by <paramref name="portsFunctor"/>.</returns>
    private IEnumerable<PU> GetOuterConnections(PU port, Functor<IDataflowNetwork<BF, PF>, PF, IEnumerable<PF>> portsFunctor)
    {
      Pair<BU, PF> portParts = unfoldedPortPartsFunctor.Invoke(port);
      BU block = portParts.First;
      // The top block has no enclosing level, so there is nothing outward to resolve and the
      // sequence ends empty.
      if (IsTopBlock(block))
        yield break;
      BF fblock = lastBlockFunctor.Invoke(block);
      BU parent = parentUnfoldedBlockFunctor.Invoke(block);
      BF parentBlock = lastBlockFunctor.Invoke(parent);
      IDataflowNetwork<BF, PF> parentType = typeFunctor.Invoke(parentBlock);
      // The port is first mapped from the block's type onto the block itself, because the parent's
      // network only knows ports as they appear on its contained blocks.
      PF fromPort = fromTypePortFunctor.Invoke(portParts.Second, fblock);
      // Connections are looked up in the parent's type network, one nesting level up from the
      // port's own block, since outer connections run in the surrounding level.
      foreach (PF otherPort in portsFunctor(parentType, fromPort))
      {
        BF otherFblock = parentType.GetOwningBlock(otherPort);
        // A partner on the parent type's top block is a boundary port of the parent itself, so it
        // is wrapped with the existing parent rather than unfolding a new child block.
        if (parentType.IsTopBlock(otherFblock))
        {
          yield return createUnfoldedPortFunctor(parent, otherPort);
          continue;
        }
        // Any other partner sits on a sibling block inside the parent, which is unfolded on demand
        // under the same parent.
        BU otherUBlock = createUnfoldedBlockFunctor(parent, otherFblock);
        // The partner port is converted into the sibling's own type network before wrapping, so
        // that ports always refer to a block's type and stay consistent with GetPorts.
        yield return createUnfoldedPortFunctor(otherUBlock, toTypePortFunctor.Invoke(otherPort, typeFunctor.Invoke(otherFblock)));
      }
    }

    /// <summary>
    /// Helper to calculate the inner connections of an unfolded port.
    /// </summary>
    /// <param name="port">The port whose connections to calculate.</param>
    /// <param name="portsFunctor">
    /// The functor that is used to determine which connections to calculate. This functor gets
    /// two arguments, a dataflow network instance of the white box type as first argument and
    /// a port as second argument. In order to calculate the inner connections, the implementation
    /// of this functor typically calls <see cref="IDataflowNetwork{BF, PF}.GetInnerSuccessors(PF)"/> or
    /// <see cref="IDataflowNetwork{BF, PF}.GetInnerPredecessors(PF)"/> on the white box type passed.
    /// </param>
    /// <returns>The connections as determined by <paramref name="portsFunctor"/>.</returns>
    private IEnumerable<PU> GetInnerConnections(PU port, Functor<IDataflowNetwork<BF, PF>, PF, IEnumerable<PF>> portsFunctor)
    {
      Pair<BU, PF> portParts = unfoldedPortPartsFunctor.Invoke(port);
      BU block = portParts.First;
      // Inner connections stay within the block's own type network, so unlike the outer case no
      // parent lookup is needed and the top block is allowed.
      BF fblock = lastBlockFunctor.Invoke(block);
      IDataflowNetwork<BF, PF> type = typeFunctor.Invoke(fblock);
      // The folded port is used as is, because an unfolded port already stores its port in terms
      // of its block's type.
      foreach (PF otherPort in portsFunctor(type, portParts.Second))
      {
        BF otherFblock = type.GetOwningBlock(otherPort);
        // A partner on the type's top block is another boundary port of this same block, so it is
        // wrapped with this block.
        if (type.IsTopBlock(otherFblock))
        {
          yield return createUnfoldedPortFunctor(block, otherPort);
          continue;
        }
        // Otherwise the partner lies on a block nested inside this one, which is unfolded as a
        // child of this block.
        BU otherUblock = createUnfoldedBlockFunctor(block, otherFblock);
        // As in the outer case, the partner is converted into the child's type so its
        // representation matches the one GetPorts produces.
        yield return createUnfoldedPortFunctor(otherUblock, toTypePortFunctor.Invoke(otherPort, typeFunctor.Invoke(otherFblock)));
      }
    }

    #region IDataflowNetworkBase<BU, PU> Members

    /// <summary>
    /// Set the top block of the unfold dataflow network.
    /// </summary>
    /// <param name="topBlock">The top block of the unfold dataflow network.</param>
    public void SetTopBlock(BU topBlock)
    {
      // All functors and the top block must be set before any query; the queries call them without
      // null checks.
      this.topBlock = topBlock;
    }

    /// <summary>
    /// Functor that is used to unfold a folded block to an unfolded block. The first
    /// argument to the functor is the parent, the second is the block to unfold within
    /// the parent.
    /// </summary>
    public Functor<BU, BF, BU> CreateUnfoldedBlockFunctor
    {
      get
      {
        return createUnfoldedBlockFunctor;
      }
      set
      {
        createUnfoldedBlockFunctor = value;
      }
    }

    /// <summary>
    /// Functor that is used to retrieve the folded block of the last level.
    /// </summary>
    public Functor<BU, BF> LastBlockFunctor
    {
      get
      {
        return lastBlockFunctor;
      }
      set
      {
        lastBlockFunctor = value;
      }
    }

    /// <summary>
    /// Retrieve the parent unfolded block from the unfolded block.
    /// </summary>
    public Functor<BU, BU> ParentUnfoldedBlockFunctor
    {
      get
      {
        return parentUnfoldedBlockFunctor;
      }
      set
      {
        parentUnfoldedBlockFunctor = value;
      }
    }

    /// <summary>
    /// Functor that is used to unfold a folded port to an unfolded port. The first argument
    /// is the unfolded block within which the folded port is located, the second argument
    /// is the folded port.
    /// </summary>
    public Functor<BU, PF, PU> CreateUnfoldedPortFunctor
    {
      get
      {
        return createUnfoldedPortFunctor;
      }
      set
      {
        createUnfoldedPortFunctor = value;
      }
    }

    /// <summary>
    /// Functor to retrieve the unfolded block and the folded port from an unfolded port.
    /// </summary>
    public Functor<PU, Pair<BU, PF>> UnfoldedPortPartsFunctor
    {
      get
      {
        return unfoldedPortPartsFunctor;
      }
      set
      {
        unfoldedPortPartsFunctor = value;
      }
    }

    /// <summary>
    /// Functor to retrieve the dataflow network type from the folded block.
    /// </summary>
    public Functor<BF, IDataflowNetwork<BF, PF>> TypeFunctor
    {
      get
      {
        return typeFunctor;
      }
      set
      {
        typeFunctor = value;
      }
    }

    /// <summary>
    /// Functor to convert a combination of a folded port and a folded block of the dataflow network
    /// type to a folded port of the folded block.
    /// </summary>
    public Functor<PF, BF, PF> FromTypePortFunctor
    {
      get
      {
        return fromTypePortFunctor;
      }
      set
      {
        fromTypePortFunctor = value;
      }
    }

    /// <summary>
    /// Functor to convert a folded port of a folded block or a white box dataflow network type to a folded
    /// port of a dataflow network. Usually this functor is merely the identity.
    /// </summary>
    public Functor<PF, IDataflowNetwork<BF, PF>, PF> ToTypePortFunctor
    {
      get
      {
        return toTypePortFunctor;
      }
      set
      {
        toTypePortFunctor = value;
      }
    }

    /// <summary>
    /// Set the desired <see cref="IEqualityComparer{T}"/> object
    /// used in this dataflow network to determine whether unfolded block objects
    /// are equal.
    /// </summary>
    /// <param name="eC">Desired <see cref="IEqualityComparer{T}"/> object.</param>
    public void SetUnfoldedBlockEqualityComparer(IEqualityComparer<BU> eC)
    {
      // A null comparer is replaced with the default comparer for the type, so
      // BlockEqualityComparer is never null once this setter has been called.
      if (eC == null)
        eC = System.Collections.Generic.EqualityComparer<BU>.Default;
      unfoldedBlockEqualityComparer = eC;
    }

    /// <summary>
    /// Set the desired <see cref="IEqualityComparer{T}"/> object
    /// used in this dataflow network to determine whether unfolded port objects
    /// are equal.
    /// </summary>
    /// <param name="eC">Desired <see cref="IEqualityComparer{T}"/> object.</param>
    public void SetUnfoldedPortEqualityComparer(IEqualityComparer<PU> eC)
    {
      // Same fallback as for blocks: null selects the default comparer for the port type.
      if (eC == null)
        eC = System.Collections.Generic.EqualityComparer<PU>.Default;
      unfoldedPortEqualityComparer = eC;
    }

    #endregion

    #region IDataflowNetworkBase<BU,PU> Members

    /// <summary>
    /// Get the top block of the unfold dataflow network.
    /// </summary>
    /// <returns>The top block of the dataflow network.</returns>
    public override BU TopBlock
    {
      get { return topBlock; }
    }

    /// <summary>
    /// Check whether the top block the unfold dataflow network.
    /// </summary>
    /// <param name="block">Block to check.</param>
    /// <returns>Whether the <paramref name="block"/> is the top block.</returns>
    public override bool IsTopBlock(BU block)
    {
      // Decides top-block identity through the base class, which is expected to use the block
      // equality comparer against TopBlock.
      return base.IsTopBlock(block);
    }

    /// <summary>
    /// Get the child blocks of a block.
    /// </summary>
    /// <param name="parent">The block whose children to retrieve.
    /// All blocks must be present.</param>
    /// <returns>Child blocks of <paramref name="parent"/>.</returns>
    public override IEnumerable<BU> GetContainedBlocks(BU parent)
    {
      // Children are the blocks directly inside the top block of this block's type network, each
      // unfolded with this block as parent; a type whose top block contains nothing yields no
      // children.
      IDataflowNetwork<BF, PF> parentType = GetTypeOfLastFoldedBlock(parent);
      foreach (BF fblock in parentType.GetContainedBlocks(
        parentType.TopBlock))
      {
        // A new unfolded block is created on every enumeration, so repeated calls rely on the
        // block equality comparer, not reference identity, to match results.
        yield return createUnfoldedBlockFunctor(parent, fblock);
      }
    }

    /// <summary>
    /// Get the parent block of a block.
    /// </summary>
    /// <param name="block">The block whose parent to retrieve.</param>
    /// <returns>The parent block of <paramref name="block"/>.</returns>
    public override BU GetParentBlock(BU block)
    {
      // Delegates directly; what the parent of the top block is depends entirely on the supplied
      // functor.
      return parentUnfoldedBlockFunctor(block);
    }

    /// <summary>
    /// The block equality comparer used by this dataflow network.
    /// </summary>
    public override IEqualityComparer<BU> BlockEqualityComparer
    {
      get { return unfoldedBlockEqualityComparer; }
    }

    /// <summary>
    /// Get all ports of a block.
    /// </summary>
    /// <param name="block">The block to get the ports of.</param>
    /// <returns>The ports of <paramref name="block"/></returns>
    public override IEnumerable<PU> GetPorts(BU block)
    {
      // Ports are taken from the top block of the block's type, meaning each unfolded port is the
      // pair of this block and a boundary port of its type.
      IDataflowNetwork<BF, PF> type = GetTypeOfLastFoldedBlock(block);
      foreach (PF fport in
        type.GetPorts(type.TopBlock))
      {
        // Each enumeration creates fresh unfolded ports; comparisons must go through the port
        // equality comparer.
        yield return createUnfoldedPortFunctor(block, fport);
      }
    }

    /// <summary>
    /// Get the owning block of a port.
    /// </summary>
    /// <param name="p">Port that belongs to one of the blocks of <see cref="GetContainedBlocks(BU)"/>
    /// with arbitrary <see langword="null"/>-argument.
    /// </param>
    /// <returns>Block to which the port belongs.</returns>
    public override BU GetOwningBlock(PU p)
    {
      // The owning block is read from the port's stored parts, so it is only as correct as the
      // pair given when the port was created.
      return unfoldedPortPartsFunctor.Invoke(p).First;
    }

    /// <summary>
    /// The port equality comparer used by this dataflow network.
    /// </summary>
    public override IEqualityComparer<PU> PortEqualityComparer
    {
      get { return unfoldedPortEqualityComparer; }
    }

    #region Connections

    /// <summary>
    /// Retrieve those output ports of an output port which lie within the parent
    /// block of the output port.
    /// </summary>
    /// <param name="port">Output port.</param>
    /// <returns>Outer successors of <paramref name="port"/>.</returns>
    public override IEnumerable<PU> GetOuterSuccessors(PU port)
    {
      // Outer successors are resolved one level up in the parent's type network.
      return GetOuterConnections(port, (parentType, fPort) =>
          parentType.GetOuterSuccessors(fPort));
    }

    /// <summary>
    /// Retrieve those output ports of an output port which lie within the child
    /// block of the output port.
    /// </summary>
    /// <param name="port">Output port.</param>
    /// <returns>Inner successors of <paramref name="port"/>.</returns>
    public override IEnumerable<PU> GetInnerSuccessors(PU port)
    {
      // Inner successors are resolved inside the port's own block type.
      return GetInnerConnections(port, (type, fPort) =>
        type.GetInnerSuccessors(fPort));
    }

    /// <summary>
    /// Retrieve those input ports of an input port which lie within the parent
    /// block of the input port.
    /// </summary>
    /// <param name="port">Input port.</param>
    /// <returns>Outer predecessors of <paramref name="port"/>.</returns>
    public override IEnumerable<PU> GetOuterPredecessors(PU port)
    {
      // Outer predecessors mirror outer successors, searched in the parent's type.
      return GetOuterConnections(port, (parentType, fPort) =>
          parentType.GetOuterPredecessors(fPort));
    }

    /// <summary>
    /// Retrieve those input ports of an input port which lie within the child
    /// block of the input port.
    /// </summary>
    /// <param name="port">Input port.</param>
    /// <returns>Inner predecessors of <paramref name="port"/>.</returns>
    public override IEnumerable<PU> GetInnerPredecessors(PU port)
    {
      // Inner predecessors mirror inner successors, searched in the block's own type.
      return GetInnerConnections(port, (type, fPort) =>
          type.GetInnerPredecessors(fPort));
    }

    #endregion

    #endregion
  }
}
