/*
 * Registers two interpreter commands over forests of T: one returns the nodes a depth-first search
 * reaches, the other builds a DiffForest comparing two forests. Both read their inputs from XML
 * child nodes chosen by role, with some values also taken from attributes. The static AddCommands
 * creates an instance bound to a dynamic environment name and name translator, and registers both
 * commands on the interpreter.
 */
using System;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Xml;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.GraphAlgorithms.SimpleInterpreter {
    using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;

    [ComVisible(false)]
    public class BasicCommands<T> : SimpleInterpreterGenericCommandBase<T> {

        public static void AddCommands(string dynEnv, SimpleInterpreter sI, Functor<string,string> nameTranslatorFunctor) {
            BasicCommands<T> basicCommands = new BasicCommands<T>(dynEnv, sI);
            // The translator is set before registration, so both commands are added with it in
            // place.
            basicCommands.NameTranslator = nameTranslatorFunctor;
            basicCommands.AddCommands(sI);
        }

        public BasicCommands(string dynEnv, SimpleInterpreter sI): base(dynEnv, sI) {
        }

        public void AddCommands(SimpleInterpreter sI) {
            AddCommand(sI, "DepthFirstSearchDetermineVisitedNodes", GetDetermineVisitedNodesDocumentedCommand());
            // Registered as a plain functor, so unlike the search command it carries no role or
            // argument documentation.
            AddCommand(sI, "CompareForest", new Functor<SimpleInterpreter,XmlNode,Object>(this.CompareForest));
        }

        public DocumentedCommand GetDetermineVisitedNodesDocumentedCommand() {
            DocumentedCommand documentedCommand = new DocumentedCommand("Return the nodes that are reachable in an IForest");
            documentedCommand.AddRole<IForest<T>>("Forest", "IForest to use to determine reachable nodes");
            documentedCommand.AddRole<IEnumerable<T>>("StartNodes", "Nodes to start from (if not specified top nodes of Forest are used as StartNodes)");
            documentedCommand.AddArgument<Int64>("MaxVisited", "Maximum number of elements to visit");
            documentedCommand.AddArgument<bool>("IncludeLeaves", "Include the visited leaves in the returned set (default is true)");
            documentedCommand.AddArgument<bool>("IncludeNonLeaves", "Include the visited non-leaves in the returned set (default is true)");
            documentedCommand.SetReturn<IReadSet<T>>("IReadSet with all the elements reachable in Forest from the start nodes");
            documentedCommand.AddIndex("IForest", "Reachable", "Graph");

            documentedCommand.SetFullCommandFunctor((sI,node) => {
                IForest<T> forest = null;
                IEnumerable<T> startNodes = null;
                // Attribute values are read first as defaults; a child element with the matching
                // role, handled in the loop below, replaces them.
                Int64 maxVisited = sI.GetLongAttribute(node, "MaxVisited", -1);
                bool includeLeaves = sI.GetBoolAttribute(node, "IncludeLeaves", true);
                bool includeNonLeaves = sI.GetBoolAttribute(node, "IncludeNonLeaves", true);

                foreach (XmlNode child in node.ChildNodes) {
                    switch (GetRole(sI, child)) {
                        case "Forest":
                            forest = GetIForest(sI, child);
                            break;
                        case "StartNodes":
                            startNodes = GetIEnumerable(sI, child);
                            break;
                        case "MaxVisited":
                            maxVisited = sI.ConvertToLong(child, sI.Interpret(child));
                            break;
                        case "IncludeLeaves":
                            includeLeaves = GetBool(sI, child);
                            break;
                        case "IncludeNonLeaves":
                            includeNonLeaves = GetBool(sI, child);
                            break;
                    }
                }
                // Without a Forest child the command yields null instead of raising an error.
                if (forest == null)
                    return null;
                if (startNodes == null)
                    startNodes = forest.TopNodes;
                return DepthFirstSearch<T>.DetermineVisitedNodes(forest, startNodes, maxVisited, includeLeaves, includeNonLeaves);
            });
            return documentedCommand;
        }

        public object CompareForest(SimpleInterpreter sI, XmlNode node) {
            IForest<T> forest1 = null;
            IForest<T> forest2 = null;
            IEnumerable<T> startNodes1 = null;
            IEnumerable<T> startNodes2 = null;
            IEqualityComparer<T> eC = null;
            foreach (XmlNode child in node.ChildNodes) {
                switch (GetRole(sI, child)) {
                    case "Forest":
                        // The first Forest child fills forest1 and the second fills forest2; any
                        // further ones are ignored.
                        InitCoalesce<IForest<T>>(sI, child, ref forest1, ref forest2, GetIForest);
                        break;
                    case "EqualityComparer":
                        eC = GetIEqualityComparer(sI, child);
                        break;
                    case "StartNodes":
                        InitCoalesce<IEnumerable<T>>(sI, child, ref startNodes1, ref startNodes2, GetIReadSet);
                        break;
                }
            }
            // Only the first element is used as the start node, and an empty list gives no start
            // node. A missing StartNodes list is treated as empty.
            startNodes1 = startNodes1 ?? Enumerable.Empty<T>();
            IEnumerable<T> startNodes = startNodes1.FirstOrDefault() is T node1 ? new T[] {node1} : Enumerable.Empty<T>();
            IEnumerable<T> endNodes = Enumerable.Empty<T>();
            // An end node is set only when the list has at least two elements. Example: StartNodes
            // x, y, z gives start {x} and end {z}; a single x gives start {x} and no end.
            if (startNodes1.Count() > 1) {
                endNodes = startNodes1.LastOrDefault() is T node2 ? new T[] {node2} : Enumerable.Empty<T>();
            }
            // With only one Forest given, the forest is compared against itself.
            return new DiffForest<T>(startNodes, forest1, endNodes, forest2 ?? forest1, eC);
        }

        /// <summary>
        /// Fills the first empty slot of the two; once both are set, the getter is not called and
        /// the child is skipped.
        /// </summary>
        static void InitCoalesce<R>(SimpleInterpreter sI, XmlNode child, ref R first, ref R second, Functor<SimpleInterpreter,XmlNode,R> getter) where R: class {
            if (first == null) {
                first = getter(sI, child);
            } else if (first != null && second == null) {
                second = getter(sI, child);
            }
        }
    }
}
