/*
 * Drives a SimpleInterpreter with XML scripts and checks each script's value: control flow,
 * scopes, .NET construction and calls, file inclusion, registered command families and their
 * generated reference text. Every interpreter comes from Create, which sends each steerer error's
 * name into a list, so a test can assert both the result and which errors were raised. Run wraps
 * Create and InterpretXMLString for one-off scripts. Tests that register command families keep
 * their instance so later scripts see those commands. Trace listeners and temporary files are
 * removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructures.Steerer;
using torneTec.Common.Foundation.FundamentalTypes;
using Xunit;
using GraphCommands = torneTec.Common.Foundation.GraphAlgorithms.SimpleInterpreter.BasicCommands<object>;

namespace FoundationInterpreter.Tests
{
    public class InterpreterTests
    {
        /// <summary>
        /// Builds an interpreter whose steerer records only the error name, the functor's second
        /// argument, in errors. The list must be non-null because the lambda calls Add on it.
        /// PropertyTests reuses this helper.
        /// </summary>
        internal static SimpleInterpreter Create(List<string> errors)
        {
            var sI = new SimpleInterpreter();
            // The first and third functor arguments are dropped, so ErrorsReachTheSteerer compares
            // plain name strings.
            sI.Steerer = new SimpleSteerer { ErrorFunctor = (s, name, args) => errors.Add(name) };
            return sI;
        }

        /// <summary>
        /// Without a list, errors go to a fresh one that is discarded, so callers that ignore
        /// errors still get a non-null sink.
        /// </summary>
        private static object Run(string xml, List<string> errors = null)
        {
            return Create(errors ?? new List<string>()).InterpretXMLString(xml);
        }

        [Fact]
        public void ScriptRunsValuesLoopsFunctionsIncludeAndDotNetCalls()
        {
            // End is exclusive, as the expected 10 shows: i runs 1..4 and t goes 0→1→3→6→10.
            // Assign takes the target name as a String child, and the Sequence yields its last
            // child's value.
            Assert.Equal(10, Run(@"<Sequence><Create VariableName='t'><Int>0</Int></Create>
                <For VariableName='i' Start='1' End='5'><Assign><String>t</String><Sum><Variable VariableName='t'/><Variable VariableName='i'/></Sum></Assign></For>
                <Variable VariableName='t'/></Sequence>"));
            // The body runs for n = 0, 1, 2, giving 1, 2, 3. The loop stops at n == 3, and the
            // While's last value, 3, becomes the Sequence's result.
            Assert.Equal(3, Run(@"<Sequence><Create VariableName='n'><Int>0</Int></Create>
                <While><Not><Equal><Variable VariableName='n'/><Int>3</Int></Equal></Not><Assign><String>n</String><Sum><Variable VariableName='n'/><Int>1</Int></Sum></Assign></While></Sequence>"));
            // If takes condition, then-branch and else-branch as its three children in that order.
            // Since 1 ≠ 2, the third child is chosen.
            Assert.Equal("no", Run("<If><Equal><Int>1</Int><Int>2</Int></Equal><String>yes</String><String>no</String></If>"));
            // Role attributes mark which child holds the values and which is the body. The result
            // lists one body value per element: "a"+"!" and "b"+"!".
            Assert.Equal(new object[] { "a!", "b!" }, (IEnumerable<object>)Run(@"<Foreach Variable='x'><Array Role='Values'><String>a</String><String>b</String></Array>
                <Concat Role='Body'><Variable VariableName='x'/><String>!</String></Concat></Foreach>"));
            // Proc lists its body first and then its parameter names. Expr applies it to the
            // arguments that follow: a=2, b=3, so Sum gives 5.
            Assert.Equal(5, Run(@"<Expr><Proc><Sum><Variable VariableName='a'/><Variable VariableName='b'/></Sum><String>a</String><String>b</String></Proc><Int>2</Int><Int>3</Int></Expr>"));
            // Let evaluates its first child with each Name-attributed sibling bound as a variable:
            // x="a", y="b", giving "ab".
            Assert.Equal("ab", Run("<Let><Concat><Variable VariableName='x'/><Variable VariableName='y'/></Concat><String Name='x'>a</String><String Name='y'>b</String></Let>"));
            // Construct runs new StringBuilder("ab"), Append("c") returns the builder, and its
            // Length reads 3.
            Assert.Equal(3, Run(@"<Property PropertyName='Length'><CallMethod Method='Append'><Construct Type='System.Text.StringBuilder'><String>ab</String></Construct><String>c</String></CallMethod></Property>"));

            // The Guid makes the file name unique per run, and finally deletes the file even when
            // the assertion fails.
            string inc = Path.Combine(Path.GetTempPath(), "h2inc" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(inc, "<Sum><Int>40</Int><Int>2</Int></Sum>");
            try
            {
                // Include evaluates the file's script in place: 40 + 2 = 42.
                Assert.Equal(42, Run("<Include File='" + inc + "'/>"));
            }
            finally
            {
                File.Delete(inc);
            }
        }

        [Fact]
        public void ErrorsReachTheSteerer()
        {
            var errors = new List<string>();
            // Each failing script returns null and adds exactly one name, so the list order below
            // matches these three calls: unknown tag, unknown type, and Construct without a Type.
            Assert.Null(Run("<Sequence><NoSuchCommand/></Sequence>", errors));
            Assert.Null(Run("<Construct Type='No.Such.Type'/>", errors));
            Assert.Null(Run("<Construct/>", errors));
            // Each name joins the reporting method and a message with "= ".
            Assert.Equal(new[] { "SimpleInterpreter_Interpret= No functor for tag", "SimpleInterpreter_InterpretConstruct= No type of this name",
                "SimpleInterpreter_InterpretConstruct= No typename" }, errors);
        }

        [Fact]
        public void InnerScopeShadowsAndAssignWritesTheDefiningScope()
        {
            // Let binds x="inner" in an inner scope. The Assign to x changes that binding, so the
            // Let yields "inner2" while the outer x stays "outer". g is defined nowhere, yet after
            // its Assign it reads 1 in the outer Sequence.
            Assert.Equal("inner2/outer/1", Run(@"<Sequence><Create VariableName='x'><String>outer</String></Create>
                <Create VariableName='seen'><Let><Sequence><Assign><String>x</String><String>inner2</String></Assign><Assign><String>g</String><Int>1</Int></Assign><Variable VariableName='x'/></Sequence><String Name='x'>inner</String></Let></Create>
                <Concat><Variable VariableName='seen'/><String>/</String><Variable VariableName='x'/><String>/</String><Variable VariableName='g'/></Concat></Sequence>"));
        }

        [Fact]
        public void RoleChildOverridesTheSameAttribute()
        {
            // A child with Role='TypeName' wins over the TypeName attribute, so System.String is
            // used. The next line, with no such child, falls back to the attribute.
            Assert.Equal(typeof(string), Run("<DotNetType TypeName='System.Int32'><String Role='TypeName'>System.String</String></DotNetType>"));
            Assert.Equal(typeof(int), Run("<DotNetType TypeName='System.Int32'/>"));
        }

        [Fact]
        public void CommandFamiliesRegisterRunAndAreDocumented()
        {
            var errors = new List<string>();
            var sI = Create(errors);
            // n returns each name unchanged, so every family is handed the identity and the plain
            // names asserted below appear.
            Functor<string, string> n = name => name;
            new MiscCommands("Misc", sI).RegisterCommands(n);
            ForestCommands.AddCommands<object>(sI, n);
            PropertyCommands.AddCommands(sI, n);
            // The generic overloads for one to four type arguments all go onto one interpreter.
            // The empty error list checked after the script covers these registrations too, since
            // the steerer's list is shared.
            PropertyCommands.AddCommands<object>(sI, n);
            PropertyCommands.AddCommands<object, object>(sI, n);
            PropertyCommands.AddCommands<object, object, object>(sI, n);
            PropertyCommands.AddCommands<object, object, object, object>(sI, n);
            FunctorCommands.AddCommands(sI, n);
            IEnumerableCommands.AddCommands(sI, n);
            SetCommands<object>.AddCommands("Set", sI, n);
            IFunctionCommands<object, object>.AddCommands("IFunction", sI, n);
            SeqForestCommands.AddCommands<object>(sI, n);
            SignalChainCommands.AddCommands<object>(sI, n);
            GraphCommands.AddCommands("Graph", sI, n);
            new PropertyManager<object>(o => o.GetType(), null).AddInterpreterCommands(sI);

            var names = sI.GetRegisteredCommandNames().ToList();
            Assert.Contains("CombinePath", names);
            Assert.Contains("CreateCacheProperty", names);
            Assert.Contains("CreateSet", names);
            Assert.Contains("CompareForest", names);
            Assert.Contains("SetPropertyOrderNumber", names);

            // Repeated Role='Path' children combine like Path.Combine("a", "b"), so the separator
            // follows the platform.
            Assert.Equal(Path.Combine("a", "b"), sI.InterpretXMLString("<CombinePath><String Role='Path'>a</String><String Role='Path'>b</String></CombinePath>"));
            Assert.Empty(errors);

            var ms = new MemoryStream();
            // The reference is written to the stream and decoded as UTF-8. It holds both built-in
            // commands such as Sequence and registered ones such as CombinePath.
            DocumentedCommand.WriteCommandDescriptions(ms, sI);
            string reference = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            Assert.Contains("CombinePath", reference);
            Assert.Contains("Sequence", reference);
        }

        [Fact]
        public void CommandsGiveTheDocumentedResults()
        {
            var errors = new List<string>();
            var sI = Create(errors);
            Functor<string, string> n = name => name;
            new MiscCommands("Misc", sI).RegisterCommands(n);
            FunctorCommands.AddCommands(sI, n);

            // The cast requires the result to be exactly a Functor<bool, Bool3>.
            var toBool3 = (Functor<bool, Bool3>)sI.InterpretXMLString("<CreateBoolToBool3Converter/>");
            Assert.Equal(new[] { new Bool3(true), new Bool3(false) }, new[] { toBool3(true), toBool3(false) });
            // The input nests two Hold levels and the resulting node's OuterXml keeps one, so Eval
            // removes exactly one level of holding here.
            Assert.Equal("<Hold><Int>1</Int></Hold>", ((System.Xml.XmlNode)sI.InterpretXMLString("<Eval><Hold><Hold><Int>1</Int></Hold></Hold></Eval>")).OuterXml);

            var debugOutput = new StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(debugOutput);
            // Trace.Listeners is process-wide, so the listener is removed in finally to keep other
            // tests' trace output out of debugOutput.
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                sI.InterpretXMLString("<Debug><String>hello</String></Debug>");
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            Assert.Contains("hello", debugOutput.ToString());

            // The expected directory comes from the interpreter assembly's CodeBase URI. The
            // command's result is compared after trimming a trailing '/'.
            string libraryDir = Path.GetDirectoryName(new Uri(typeof(SimpleInterpreter).Assembly.CodeBase).LocalPath);
            Assert.Equal(libraryDir, ((string)sI.InterpretXMLString("<ExecutingAssemblyDirectory/>")).TrimEnd('/'));
            // HOME is read on both sides, so if it is unset, both are null and still equal.
            Assert.Equal(Environment.GetEnvironmentVariable("HOME"), sI.InterpretXMLString("<EnvironmentVariable><String Role='Name'>HOME</String></EnvironmentVariable>"));
            // With UseAppDomain='true', the value 5 is stored as AppDomain data under the key
            // "InAppDomain", which the next line reads back.
            sI.InterpretXMLString("<SetProductEnvironmentGenericInformation UseAppDomain='true'><String>InAppDomain</String><Int>5</Int></SetProductEnvironmentGenericInformation>");
            Assert.Equal(5, AppDomain.CurrentDomain.GetData("InAppDomain"));
            SimpleSteerer.FillISteererServicePoint();
            string tmp = Path.GetTempPath().TrimEnd('/');
            // Execute returns a Triple whose Second is the process output. /bin/pwd run in tmp
            // prints that directory.
            Assert.Equal(tmp, ((Triple<int, string, string>)sI.InterpretXMLString("<Execute Command='/bin/pwd' WorkingDirectory='" + tmp + "'/>")).Second.Trim());
            // The Arguments attribute comes before the Role='Argument' children, giving "a b".
            Assert.Equal("a b", ((Triple<int, string, string>)sI.InterpretXMLString("<Execute Command='/bin/echo' Arguments='a'><String Role='Argument'>b</String></Execute>")).Second.Trim());
            Assert.Empty(errors);
        }

        [Fact]
        public void LocalizationAndOptionFilesAreReadThroughTheInterpreter()
        {
            // A Guid-named directory is deleted recursively in finally, taking both written files
            // with it.
            string dir = Path.Combine(Path.GetTempPath(), "h2loc" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string loc = Path.Combine(dir, "Localization.xml");
                File.WriteAllText(loc, "<Localize text='Greeting' staticEnv='Tests'>Hello</Localize>");
                LocalizationImpl.Initialize();
                // Initialize runs first, then the file's single entry is read, keyed by text
                // 'Greeting' and staticEnv 'Tests'.
                LocalizationImpl.InterpretLocalizationFile(new FileInfo(loc));
                Assert.Equal("Hello", Localization.Localize("Greeting", "Tests", null, "Text"));

                string opt = Path.Combine(dir, "Options.xml");
                // The Steerer script pairs a String key with a value, here Mode = 7.
                File.WriteAllText(opt, "<Steerer><String>Mode</String><Int>7</Int></Steerer>");
                SimpleSteerer.FillISteererServicePoint();
                // No command-line arguments are passed; only the option file feeds the returned
                // steerer.
                ISteerer st = CmdLineArgsInterpreter.Parse(null, opt);
                Assert.Equal(7, st.Query("Mode"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
