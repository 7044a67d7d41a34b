/*
 * Tests foundation services: nesting transaction scopes, undoing graph edits, running scheduled
 * tasks after their predecessors, steerers filled by a command-line parser, per-thread message
 * contexts and localisation. xUnit creates a new class instance for every test, so the constructor
 * runs BasicInitialization before each one. The assembly attribute keeps those runs from
 * overlapping.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.MessageHandling;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Scheduler;
using torneTec.Common.Foundation.BasicDataStructures.Steerer;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using torneTec.Common.Foundation.FundamentalTypes;
using Xunit;

// Initialization.BasicInitialization is process-wide and not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Foundation.Tests
{
    public class ServicesTests
    {
        public ServicesTests()
        {
            Initialization.BasicInitialization();
        }

        [Fact]
        public void TransactionScopesPairBeginAndEnd()
        {
            var log = new List<string>();
            // Each functor only logs its call and each Begin returns null, so the log records the
            // order in which scopes begin and end.
            var trans = new SimpleTransaction
            {
                BeginReadTransactionFunctor = (t, ts) => { log.Add("r+"); return null; },
                EndReadTransactionFunctor = (t, i) => log.Add("r-"),
                BeginWriteTransactionFunctor = (t, ts) => { log.Add("w+"); return null; },
                EndWriteTransactionFunctor = (t, i) => log.Add("w-")
            };
            // The read scope begins first and ends last, wrapping the write scope.
            using (new ReadTransactionScope(trans))
            using (var write = new WriteTransactionScope(trans))
            {
                // The write scope is disposed here and again when its using block ends; the log
                // holding a single w- shows that the second Dispose ends nothing.
                write.Dispose();
            }
            Assert.Equal(new[] { "r+", "w+", "w-", "r-" }, log);
            var set = new Set<int>();
            int raised = 0;
            set.Changed += (s, e) => raised++;
            // Inside a transaction scope on the set, adding two items raises Changed once in all.
            using (new TransactionScope(set))
            {
                set.Add(new[] { 1, 2 });
            }
            Assert.Equal(1, raised);
        }

        [Fact]
        public void GraphUndoAndRedo()
        {
            var graph = new SimpleDirectedGraph<string>();
            graph.AddNode("a");
            // Edits between BeginTransaction(true) and EndTransaction go into the returned IUndo,
            // so node a, added before, survives Undo.
            graph.BeginTransaction(true);
            graph.AddNode("b");
            graph.AddArc("a", "b");
            IUndo undo = graph.EndTransaction();
            Assert.Equal(new[] { "b" }, graph.GetSuccessors("a").ToArray());
            // Undo removes both node b and the arc a->b, and Redo restores them.
            undo.Undo();
            Assert.Equal(new[] { "a" }, graph.NodeSet.ToArray());
            Assert.Empty(graph.GetSuccessors("a"));
            undo.Redo();
            Assert.Equal(new[] { "b" }, graph.GetSuccessors("a").ToArray());
        }

        [Fact]
        public void SchedulerRunsTasksAfterPredecessors()
        {
            var scheduler = new SimpleScheduler(false, 2);
            var order = new List<string>();
            // The first task sleeps 50 ms so that, without the dependency, the second could finish
            // before it.
            IScheduledTask first = scheduler.SubmitTask((s, t) => { System.Threading.Thread.Sleep(50); lock (order) order.Add("first"); });
            // SubmitTaskAndWait blocks until the task ends, and naming first as a predecessor
            // makes the second task wait for it. The list is locked because the tasks may run on
            // different threads.
            scheduler.SubmitTaskAndWait((s, t) => { lock (order) order.Add("second"); }, 0, new[] { first });
            Assert.Equal(new[] { "first", "second" }, order);
            Assert.True(first.Finished);
        }

        [Fact]
        public void SteererAndCommandLine()
        {
            var baseSteerer = new SimpleSteerer();
            // The base steerer answers only the query "mode"; the parsed steerer falls back to it
            // for that name.
            baseSteerer.AddQueryFunctor((string name) => name == "mode" ? "base" : null);
            var args = new CmdLineArgsInterpreter();
            args.AddSimpleOptionalArgument("v", true, "verbose");
            args.AddOptionalArgument("n", s => int.Parse(s), "count");
            args.AddCumulativeArgument("f", null, "files");
            // Options may start with - or /. The cumulative f gathers a and b from both
            // occurrences, v takes no value, and n's value is converted by int.Parse.
            ISteerer steerer = args.Parse(baseSteerer, new[] { "-v", "-n", "3", "-f", "a", "/f", "b" });
            Assert.Equal(true, steerer.Query("v"));
            Assert.Equal(3, steerer.Query("n"));
            Assert.Equal(new object[] { "a", "b" }, ((IEnumerable<object>)steerer.Query("f")).ToArray());
            Assert.Equal("base", steerer.Query("mode"));
            // An unknown option, or n with no value after it, makes Parse throw.
            Assert.Throws<System.Exception>(() => args.Parse(baseSteerer, new[] { "-x" }));
            Assert.Throws<System.Exception>(() => args.Parse(baseSteerer, new[] { "-n" }));
        }

        /// <summary>
        /// A context that carries only a label path; Dispose has nothing to release.
        /// </summary>
        class Context : IMessageContext
        {
            public string Label;
            public void Dispose() { }
        }

        [Fact]
        public void MessageContextsNestPerThread()
        {
            var handling = new SimpleNamespacedMessageHandling();
            // A new context's label is its parent's label, or empty at the root, followed by / and
            // its own label, so nesting gives /outer/inner.
            handling.SetDefaultContextFunctors("slot", (ns, label, a, parent) => new Context { Label = ((Context)parent)?.Label + "/" + label }, null);
            var infos = new List<string>();
            handling.SetInitializeThreadFunctor((ns, label, a) => { });
            handling.InitializeMessageHandlingFactory();
            // Each Info call records the current context's label path followed by the message.
            handling.SetDefaultInfoFunctor(cxt => (ns, label, a) => infos.Add(((Context)cxt)?.Label + ":" + label));
            IMessageHandling mH = handling.CreateMessageHandling("test");
            mH.CreateContext("outer");
            mH.CreateContext("inner");
            mH.Info("one");
            // Saving the stack while inner is current lets the restore bring inner back after it
            // has been popped.
            IMessageContextStack saved = mH.GetCurrentMessageContextStack("save");
            mH.PopContext("inner");
            mH.Info("two");
            mH.SetMessageContextStack("restore", saved);
            mH.Info("three");
            mH.PopContext("inner");
            mH.PopContext("outer");
            Assert.Equal(new[] { "/outer/inner:one", "/outer:two", "/outer/inner:three" }, infos);
        }

        [Fact]
        public void Localisation()
        {
            // Registers "Hello " for the key Greeting under these selectors; Localize appends the
            // argument, giving "Hello Bob".
            LocalizationImpl.AddLocalization("Greeting", "TestEnv", "TestDyn", "Text", "Hello ");
            Assert.Equal("Hello Bob", Localization.Localize("Greeting", "TestEnv", "TestDyn", "Text", "Bob"));
            // An unregistered key falls back to the key itself with the argument appended; with a
            // null argument nothing is appended.
            Assert.Equal("Unknown1", Localization.Localize("Unknown", "TestEnv", "TestDyn", "Text", 1));
            Assert.Equal("Unknown", Localization.Localize1("Unknown", "TestEnv", "TestDyn", "Text", null));
            // A text containing a format placeholder is formatted rather than concatenated.
            Assert.Equal("a-1", LocalizationImpl.FormatOrConcatStrings("a-{0}", new object[] { 1 }));
        }
    }
}
