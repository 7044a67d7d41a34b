using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.CodeWriter;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace torneTec.Common.Foundation.GraphAlgorithms.DataflowNetwork
{
    /// <summary>
    /// Static helpers only; every overload ends in the first Generate, which writes blocks one at a
    /// time in the order it receives them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class GenerateCode
    {
        /// <summary>
        /// Each block gets its own writer from codeWriterPrepator before codeWriteFunctor runs, so
        /// the preparer decides where that block's code lands. An empty sequence writes nothing.
        /// </summary>
        public static void Generate<B>(IEnumerable<B> blocks, Functor<B, ICodeWriter> codeWriterPrepator, VoidFunctor<ICodeWriter, B> codeWriteFunctor)
        {
            foreach (B block in blocks)
            {
                ICodeWriter w = codeWriterPrepator(block);
                codeWriteFunctor(w, block);
            }
        }

        /// <summary>
        /// Blocks are put in dependency order first, so a block's code is emitted only after the
        /// code of the blocks in its predecessor forest.
        /// </summary>
        public static void Generate<B>(IEnumerable<B> blocks, IForest<B> predecessors, Functor<B, ICodeWriter> codeWriterPrepator, VoidFunctor<ICodeWriter, B> codeWriteFunctor)
        {
            // topological sorting of blocks
            IEnumerable<B> orderedNodes = OrderNodes.OrderLinearly<B>(null, predecessors, blocks);
            Generate(orderedNodes, codeWriterPrepator, codeWriteFunctor);
        }

        /// <summary>
        /// Only the forest's top nodes are passed as the starting blocks; the ordering call is left
        /// to reach the rest through the forest.
        /// </summary>
        public static void Generate<B>(IForest<B> predecessors, Functor<B, ICodeWriter> codeWriterPrepator, VoidFunctor<ICodeWriter, B> codeWriteFunctor)
        {
            Generate(predecessors.TopNodes, predecessors, codeWriterPrepator, codeWriteFunctor);
        }

        // for hierarchical blocks
        public static void Generate<B, P>(IDataflowNetwork<B, P> dFN, B block, Functor<B, ICodeWriter> codeWriterPrepator, VoidFunctor<ICodeWriter, B> codeWriteFunctor)
        {
            IDirectedGraph<B, Pair<P, P>> connections = dFN.GetConnectionGraph(block);
            // The connection graph runs source to destination; reversing it makes each node's
            // forest entries its predecessors, which the ordering overload expects.
            connections = connections.ReverseGraph;
            Generate(dFN.GetContainedBlocks(block), connections.NodeForest, codeWriterPrepator, codeWriteFunctor);
        }

        public static string GenerateCPPFunction<B, P>(ICodeWriter baseWriter, IDataflowNetwork<B, P> dFN, B block, Functor<P, bool> isOutPortFunctor, Functor<P, string> portTypeFunctor, Functor<P, string> portNameFunctor, VoidFunctor<ICodeWriter, B> codeWriteFunctor)
        {
            // writer for code containing C++, variable declarations / initializations etc
            FunctorBasedCodeWriter myWriter = new FunctorBasedCodeWriter();

            // snippets: where the code is not generated directly but written to different snippets (each have a phase) first
            // then the snippets are generated to baseWriter at the end

            // init: write code to snippets 
            ExtendedDictionary<string, StringBuilder> snippets = new ExtendedDictionary<string, StringBuilder>();
            // Any phase name gets a fresh builder on first use, so writing to a new phase never
            // fails on a missing key.
            snippets.SetDefaultFunction((string name1) => new StringBuilder());
            snippets.CacheCaculatedValue = true;

            // "default phase" if code_phase == null
            myWriter.SetDefaultCodeWriteFunctors((string phase1, string code1) =>
            {
                // Code written without a phase is collected under "default", since a null
                // dictionary key is not allowed.
                if (phase1 == null)
                {
                    phase1 = "default";
                }

                snippets[phase1].Append(code1);
            });

            myWriter.SetDefaultCPPDefiners();
            // Names come from baseWriter so that locals made here cannot clash with names already
            // used in the code baseWriter holds.
            myWriter.UniqueNameFunctor = baseWriter.GetUniqueName;

            PortCodeGenerator<B, P> portCG = new PortCodeGenerator<B, P>(myWriter, dFN, isOutPortFunctor, portTypeFunctor, portNameFunctor);
            portCG.InitializePrepareReadWriteFunctorForCPPLocalVariables();

            // The signature comes from the block argument's ports, and the body below is
            // generated from the contained blocks of the same block.
            List<P> inPorts = new List<P>();
            List<P> outPorts = new List<P>();

            // reading from input port will replaced with the ones passed in as arguments
            ExtendedDictionary<P, Functor<P, string, string>> getReadCodeFunctorFunctor = new ExtendedDictionary<P, Functor<P, string, string>>(dFN.PortEqualityComparer);

            foreach (P port in dFN.GetPorts(block))
            {
                if (isOutPortFunctor(port))
                {
                    outPorts.Add(port);
                }
                else
                {
                    inPorts.Add(port);
                    string portName = portNameFunctor(port);
                    string type = portTypeFunctor(port);

                    // Reads of a block input port become the function argument itself. A cast
                    // is added only when the reader expects another type; for example an int port
                    // read as float gives "(float)x".
                    getReadCodeFunctorFunctor[port] = (port1, expectedType) =>
                    {
                        if (type == expectedType)
                        {
                            return portName;
                        }

                        return "(" + expectedType + ")" + portName;
                    };
                }
            }

            // Only the block's input ports are in this map, so reads of other ports go through
            // whatever the port code generator does on a missing entry.
            portCG.GetReadCodeFunctorFunctor = getReadCodeFunctorFunctor.Apply;

            StringBuilder sb = new StringBuilder();
            // "%Name%" stays literal in the returned signature; the caller must replace it with
            // the function name.
            sb.Append("void %Name%(");

            bool isFirst = true;

            // Output ports come first as pointer parameters so results can be written back. Inputs
            // follow by value, for example "void %Name%(int *y, float a, float b)".
            foreach (P port in outPorts)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sb.Append(", ");
                }

                sb.Append(portTypeFunctor(port));
                sb.Append(" *");
                sb.Append(portNameFunctor(port));
            }

            foreach (P port in inPorts)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sb.Append(", ");
                }

                sb.Append(portTypeFunctor(port));
                sb.Append(" ");
                sb.Append(portNameFunctor(port));
            }

            sb.Append(")");
            string functionSignature = sb.ToString();

            // body of functor{}
            myWriter.PushIndent();
            // The body is indented one level and written through the port generator's writers, so
            // input reads use the argument names set up above.
            Generate(dFN, block, portCG.GetCodeWriter, codeWriteFunctor);

            foreach (P port in outPorts)
            {
                // Only an output fed by exactly one inner connection is assigned. With zero or
                // several sources, no assignment is written and the output parameter is left
                // untouched.
                if (dFN.GetInnerPredecessors(port).Count() == 1)
                {
                    P sourcePort = dFN.GetInnerPredecessors(port).AccessIndex<P>(0);
                    myWriter.WriteCode("*" + portNameFunctor(port) + " = " + myWriter.GetReadPortCode(sourcePort) + ";\n");
                }
            }

            myWriter.PopIndent();

            // second phase: generate code for snippets
            foreach (string snippet in snippets.Keys)
            {
                baseWriter.WriteCode(snippet, snippets[snippet].ToString());
            }

            return functionSignature;
        }
    }
}
