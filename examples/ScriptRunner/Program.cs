/*
 * Command-line host for the SimpleInterpreter. It initialises the library, registers the command
 * families on one interpreter, passes the single argument to Interpret and prints the result,
 * turning nested enumerables into bracketed lists. Errors that the interpreter reports through its
 * steerer are counted, and they decide the exit code: 0 with none, 1 with any, and 2 for a wrong
 * argument count.
 */
using System;
using System.Collections;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructures.Steerer;
using GraphCommands = torneTec.Common.Foundation.GraphAlgorithms.SimpleInterpreter.BasicCommands<object>;

namespace ScriptRunner
{
    /// <summary>
    /// Runs an XML script file through the SimpleInterpreter and prints its result.
    /// Usage: ScriptRunner.exe script.xml
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The library is initialised first, as its other callers do (value parsing, types).
            torneTec.Common.Foundation.BasicDataStructures.Misc.Initialization.BasicInitialization();
            // Exactly one argument is accepted; zero or two arguments both print the usage and
            // return 2 without interpreting anything.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: ScriptRunner.exe <script.xml>");
                return 2;
            }

            // The report lambda captures this counter, so every error reported through the steerer
            // during Interpret raises it; the lambda ignores the steerer and the argument array
            // and prints only the name.
            int errors = 0;
            VoidFunctor<ISteerer, string, object[]> report = (steerer, name, a) =>
            {
                errors++;
                Console.Error.WriteLine("error: " + name);
            };

            SimpleInterpreter sI = new SimpleInterpreter();
            sI.Steerer = new SimpleSteerer { ErrorFunctor = report };

            // The command families, registered for plain objects under their own names.
            Functor<string, string> n = name => name;
            // The identity name mapping means each command keeps the name its family gives it.
            new MiscCommands("Misc", sI).RegisterCommands(n);
            ForestCommands.AddCommands<object>(sI, n);
            PropertyCommands.AddCommands(sI, n);
            PropertyCommands.AddCommands<object>(sI, n);
            PropertyCommands.AddCommands<object, object>(sI, n);
            PropertyCommands.AddCommands<object, object, object>(sI, n);
            FunctorCommands.AddCommands(sI, n);
            IEnumerableCommands.AddCommands(sI, n);
            SetCommands<object>.AddCommands("Set", sI, n);
            IFunctionCommands<object, object>.AddCommands("IFunction", sI, n);
            SeqForestCommands.AddCommands<object>(sI, n);
            SignalChainCommands.AddCommands<object>(sI, n);
            GraphCommands.AddCommands("Graph", sI, n);
            // The type selector maps each object to its runtime type and maps null to null.
            new PropertyManager<object>(o => o == null ? null : o.GetType(), null).AddInterpreterCommands(sI);

            object result = sI.Interpret(args[0]);
            Console.WriteLine(Format(result));
            // The result is printed even when errors were reported, so only the exit code tells
            // the two cases apart.
            return errors == 0 ? 0 : 1;
        }

        private static string Format(object o)
        {
            if (o == null)
            {
                return "(null)";
            }
            // A string is itself IEnumerable, so it is tested first and printed as text rather
            // than as a list of characters.
            if (o is string || !(o is IEnumerable))
            {
                return o.ToString();
            }
            var parts = new System.Collections.Generic.List<string>();
            // Each element is formatted recursively, which keeps the nesting: a list holding 1 and
            // a list of 2 and 3 prints as [1, [2, 3]], and an empty enumerable prints as [].
            foreach (object e in (IEnumerable)o)
            {
                parts.Add(Format(e));
            }
            return "[" + string.Join(", ", parts) + "]";
        }
    }
}
