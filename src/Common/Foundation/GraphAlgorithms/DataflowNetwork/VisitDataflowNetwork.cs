namespace torneTec.Common.Foundation.GraphAlgorithms.DataflowNetwork
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Xml;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Containers;
    using torneTec.Common.Foundation.FundamentalTypes;

    /// <summary>
    /// Implements a general visitor of <see cref="IDataflowNetwork{B,P}"/> instances.
    /// </summary>
    [ComVisible(false)]
    public class VisitDataflowNetwork<B, P>
    {
        #region member
        /// <summary>Reference field to store <see cref="StartVisitBlockFunctor"/> information</summary>
        private VoidFunctor<IDataflowNetwork<B, P>, B> startVisitBlockFunctor;
        /// <summary>Reference field to store <see cref="EndVisitBlockFunctor"/> information</summary>
        private VoidFunctor<IDataflowNetwork<B, P>, B> endVisitBlockFunctor;
        /// <summary>Reference field to store <see cref="VisitPortFunctor"/> information</summary>
        private VoidFunctor<IDataflowNetwork<B, P>, P> visitPortFunctor;
        /// <summary>Reference field to store <see cref="VisitConnectionFunctor"/> information</summary>
        private VoidFunctor<IDataflowNetwork<B, P>, B, P, P> visitConnectionFunctor;
        #endregion member
        #region (static) method

        #region counting number of items
        /// <summary>
        /// Counts the number of blocks, ports and connections contained in a <see cref="IDataflowNetwork{B,P}"/> instance.
        /// </summary>
        /// <returns> A triple containing numbers of blocks, ports and connections contained in <paramref name="dF"/></returns>
        public static Triple<int, int, int> CountElements(IDataflowNetwork<B, P> dF)
        {
            // This counts from TopBlock, so it covers the whole network.
            return CountElements(dF, dF.TopBlock);
        }

        /// <summary>
        /// Counts the number of blocks, ports and connections contained in a <paramref name="block"/> contained in a <see cref="IDataflowNetwork{B,P}"/> instance.
        /// </summary>
        /// <returns> A triple containing numbers of blocks, ports and connections contained in <paramref name="block"/></returns>
        public static Triple<int, int, int> CountElements(IDataflowNetwork<B, P> dF, B block)
        {
            // The lambdas below capture these locals. The counts are read only after Visit has
            // returned.
            int blocks = 0;
            int ports = 0;
            int cncts = 0;
            VisitDataflowNetwork<B, P> visitor =
                new VisitDataflowNetwork<B, P>
                {
                    StartVisitBlockFunctor = (IDataflowNetwork<B, P> a, B b) => ++blocks,
                    VisitPortFunctor = (IDataflowNetwork<B, P> a, P b) => ++ports,
                    VisitConnectionFunctor = (IDataflowNetwork<B, P> a, B b, P c, P d) => ++cncts
                };
            visitor.Visit(dF, block);
            // The triple is ordered as blocks, ports, connections.
            return FTuple.Get(blocks, ports, cncts);
        }
        #endregion counting number of items

        #region on the fly writing to XML
        /// <summary>
        /// Writes XML format of an <see cref="IDataflowNetwork{B,P}"/> to a XML writer on the fly.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="blockNameFunctor">A <see cref="Functor{B,String}"/> assigning a name to a block. If <see langword="null"/> no name attribute is written</param>
        /// <param name="portNameFunctor">A <see cref="Functor{P,String}"/> assigning a name to a port. If <see langword="null"/> no name attribute is written</param>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/> instance that should be serialized.</param>
        public static void WriteElementsToXML(XmlWriter writer, Functor<B, string> blockNameFunctor, Functor<P, string> portNameFunctor, IDataflowNetwork<B, P> dF)
        {
            // This serializes from TopBlock, so the root Block element is the top block.
            WriteElementsToXML(writer, blockNameFunctor, portNameFunctor, dF, dF.TopBlock);
        }

        /// <summary>
        /// Writes XML format of an <see cref="IDataflowNetwork{B,P}"/> to a XML writer on the fly.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="blockNameFunctor">A <see cref="Functor{B,String}"/> assigning a name to a block. If <see langword="null"/> no name attribute is written</param>
        /// <param name="portNameFunctor">A <see cref="Functor{P,String}"/> assigning a name to a port. If <see langword="null"/> no name attribute is written</param>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/> instance that should be serialized.</param>
        /// <param name="block">The block to be serialized</param>
        public static void WriteElementsToXML(XmlWriter writer, Functor<B, string> blockNameFunctor, Functor<P, string> portNameFunctor, IDataflowNetwork<B, P> dF, B block)
        {
            // This maps each visited port to the numeric ID written in its XML element. It uses
            // the network's own port comparer, so ports that compare equal share one entry.
            ExtendedDictionary<P, int> idDict = new ExtendedDictionary<P, int>(dF.PortEqualityComparer, null, false, false);
            // Blocks and ports draw IDs from one counter, so IDs are unique across the whole
            // document. For a block with two ports, the IDs are block 0, ports 1 and 2, and then
            // the next block gets 3.
            int id = 0;

            VisitDataflowNetwork<B, P> visitor =
                new VisitDataflowNetwork<B, P>
                {
                    StartVisitBlockFunctor = (dF1, block1) =>
                    {
                        writer.WriteStartElement("Block");
                        if (blockNameFunctor != null)
                        {
                            // The name comes from the caller's functor, and the writer escapes it.
                            // This only happens when a functor was given; otherwise the element
                            // has no Name attribute.
                            writer.WriteAttributeString("Name", blockNameFunctor(block1));
                        }

                        // The ID is written before the counter goes up, so the first block
                        // serialized gets 0.
                        writer.WriteAttributeString("ID", id.ToString());
                        ++id;
                    },
                    EndVisitBlockFunctor = (a, b) => writer.WriteEndElement(),
                    VisitPortFunctor = (dF1, port1) =>
                    {
                        // A Port element has no children and is closed at once. Only Block
                        // elements stay open across the callbacks.
                        writer.WriteStartElement("Port");
                        if (portNameFunctor != null)
                        {
                            writer.WriteAttributeString("Name", portNameFunctor(port1));
                        }

                        writer.WriteAttributeString("ID", id.ToString());
                        writer.WriteEndElement();
                        // The ID is recorded so that later Connection elements can refer to it.
                        // Every port of this block and of nested blocks is recorded before any
                        // connection of this block is written.
                        idDict[port1] = id;
                        ++id;
                    },
                    VisitConnectionFunctor = (dF1, block1, port1, port2) =>
                    {
                        writer.WriteStartElement("Connection");
                        // This looks up the IDs recorded when the ports were visited. A connection
                        // to a port outside the visited subtree has no entry here.
                        writer.WriteAttributeString("Start", idDict[port1].ToString());
                        writer.WriteAttributeString("End", idDict[port2].ToString());
                        writer.WriteEndElement();
                    }
                };
            visitor.Visit(dF, block);
        }
        #endregion on the fly writing to XML
        #endregion (static) method

        #region constructors
        #endregion constructors

        #region methods
        /// <summary>
        /// The method called at the start of a block visit.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        /// <param name="block">The block of <paramref name="dF"/> currently visited.</param>
        public virtual void StartVisitBlock(IDataflowNetwork<B, P> dF, B block)
        {
            // Each callback is optional. A null functor turns the matching step into a no-op,
            // though subclasses can still override these virtual methods.
            if (startVisitBlockFunctor != null)
            {
                startVisitBlockFunctor(dF, block);
            }
        }

        /// <summary>
        /// The method called at the end of a block visit.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        /// <param name="block">The block of <paramref name="dF"/> currently visited.</param>
        public virtual void EndVisitBlock(IDataflowNetwork<B, P> dF, B block)
        {
            if (endVisitBlockFunctor != null)
            {
                endVisitBlockFunctor(dF, block);
            }
        }

        /// <summary>
        /// The method called when a port is visited.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        /// <param name="port">The port of <paramref name="dF"/> currently visited.</param>
        public virtual void VisitPort(IDataflowNetwork<B, P> dF, P port)
        {
            if (visitPortFunctor != null)
            {
                visitPortFunctor(dF, port);
            }
        }

        /// <summary>
        /// The method called when a connection whithing a block is visited.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        /// <param name="fromPort">The port the connection emerges from.</param>
        /// <param name="toPort">The port the connection terminates at.</param>
        /// <param name="block">The block in which the connection is contained.</param>
        public virtual void VisitConnection(IDataflowNetwork<B, P> dF, B block, P fromPort, P toPort)
        {
            if (visitConnectionFunctor != null)
            {
                visitConnectionFunctor(dF, block, fromPort, toPort);
            }
        }

        /// <summary>
        /// The method called that visits all blocks contained in another block.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        /// <param name="block">The block whose child blocks are to be visited.</param>
        /// <param name="outerSuccessors">A <see cref="VoidFunctor{T1,T2}"/> instance that is called for all outer successor connections of the ports of the child blocks of <paramref name="block"/>.</param>
        private void VisitChildBlocks(IDataflowNetwork<B, P> dF, B block, VoidFunctor<P, P> outerSuccessors)
        {
            // visit all inner blocks
            foreach (B childBlock in dF.GetContainedBlocks(block))
            {
                // Outer successors of a child's ports are gathered before that child is visited
                // recursively. The caller only queues them, so they are handled after the whole
                // subtree.
                foreach (P childBlockPort in dF.GetPorts(childBlock))
                {
                    foreach (P outerSuccessor in dF.GetOuterSuccessors(childBlockPort))
                    {
                        // supply the outer successors back to the parent block
                        outerSuccessors(childBlockPort, outerSuccessor);
                    }
                }

                // visit block just like top block
                this.Visit(dF, childBlock);
            }
        }

        /// <summary>
        /// The method called that visits all ports of a block.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        /// <param name="block">The block whose ports are to be visited.</param>
        /// <param name="innerSuccessors">A <see cref="VoidFunctor{T1,T2}"/> instance that is called for all inner successor connections of the ports of <paramref name="block"/>.</param>
        private void VisitPorts(IDataflowNetwork<B, P> dF, B block, VoidFunctor<P, P> innerSuccessors)
        {
            // visit all inner ports
            foreach (P port in dF.GetPorts(block))
            {
                // Inner successors are gathered before the port itself is visited. The order
                // within one port does not matter, because the caller only queues them.
                foreach (P innerSuccessor in dF.GetInnerSuccessors(port))
                {
                    // supply the inner successors back to the parent block
                    innerSuccessors(port, innerSuccessor);
                }

                // now visit the port itself ...
                VisitPort(dF, port);
            }
        }
        #endregion methods

        #region properties
        /// <summary>
        /// Gets or sets the <see cref="VoidFunctor{T1,T2}"/> that is called at the start of each block visit.
        /// </summary>
        /// <value>The start visit block functor.</value>
        public VoidFunctor<IDataflowNetwork<B, P>, B> StartVisitBlockFunctor
        {
            get
            {
                return this.startVisitBlockFunctor;
            }

            set
            {
                this.startVisitBlockFunctor = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="VoidFunctor{T1,T2}"/> that is called at the end of each block visit.
        /// </summary>
        /// <value>The end visit block functor.</value>
        public VoidFunctor<IDataflowNetwork<B, P>, B> EndVisitBlockFunctor
        {
            get
            {
                return this.endVisitBlockFunctor;
            }

            set
            {
                this.endVisitBlockFunctor = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="VoidFunctor{T1,T2}"/> for visiting a port.
        /// </summary>
        /// <value>The visit port functor.</value>
        public VoidFunctor<IDataflowNetwork<B, P>, P> VisitPortFunctor
        {
            get
            {
                return this.visitPortFunctor;
            }

            set
            {
                this.visitPortFunctor = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="VoidFunctor{T1,T2,T3,T4}"/> for visiting a connection.
        /// </summary>
        /// <value>The visit connection functor.</value>
        public VoidFunctor<IDataflowNetwork<B, P>, B, P, P> VisitConnectionFunctor
        {
            get
            {
                return this.visitConnectionFunctor;
            }

            set
            {
                this.visitConnectionFunctor = value;
            }
        }
        #endregion properties

        #region visiting actions
        /// <summary>
        /// The method to start the dataflow network traversal.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        public void Visit(IDataflowNetwork<B, P> dF)
        {
            Visit(dF, dF.TopBlock);
        }

        /// <summary>
        /// The method to start the dataflow network traversal.
        /// </summary>
        /// <param name="dF">The <see cref="IDataflowNetwork{B,P}"/>that is visited.</param>
        /// <param name="block">The block of <paramref name="dF"/> currently visited.</param>
        public void Visit(IDataflowNetwork<B, P> dF, B block)
        {
            // Each block gets its start callback before any of its ports, child blocks or
            // connections, and its end callback only after all of them. Callers that write nested
            // output rely on this order.
            StartVisitBlock(dF, block);

            // Visit ports of the block and collect their connections.
            // Don't call VisitConnection directly as this functor might replace connections in dF and thus destroys the
            // circumstances under which this visitor is cycle-free. Store connections in a list first, then visit the
            // connections
            List<Pair<P, P>> cncts = new List<Pair<P, P>>();
            // Connections are only collected here. VisitConnection runs after ports and child
            // blocks are done, so a connection callback that changes connections in dF cannot
            // disturb the walk of GetPorts, GetInnerSuccessors or GetOuterSuccessors.
            VisitPorts(dF, block, (p1, p2) => cncts.Add(FTuple.Get(p1, p2)));

            // Visit all child blocks and collect their connections.
            // Don't call VisitConnection directly as this functor might replace connections in dF and thus destroys the
            // circumstances under which this visitor is cycle-free. Store connections in a list first, then visit the
            // connections
            VisitChildBlocks(dF, block, (p1, p2) => cncts.Add(FTuple.Get(p1, p2)));

            // Every connection is reported against the block being visited. This includes
            // outer-successor links of child ports, so a link between two sibling children belongs
            // to their parent.
            foreach (Pair<P, P> pair in cncts)
            {
                // By this point every port of this block and of all nested blocks has been
                // visited. The XML writer depends on this, because it needs IDs for both ends.
                VisitConnection(dF, block, pair.First, pair.Second);
            }

            // This closes what StartVisitBlock opened. With the XML writer, every Port and
            // Connection element is nested inside its Block element.
            EndVisitBlock(dF, block);
        }
        #endregion visiting actions
    }
}
