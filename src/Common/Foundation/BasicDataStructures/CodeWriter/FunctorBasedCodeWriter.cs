using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.CodeWriter
{
    [ComVisible(false)]
    public class FunctorBasedCodeWriter : CodeWriterBase
    {
        #region helper classes
        private class PhaseIndent
        {
            public int Indent;
            public bool AlreadyWritten;
        }
        #endregion helper classes

        #region fields

        private VoidFunctor<string> setPhaseFunctor;
        private Functor<string> getPhaseFunctor;
        private VoidFunctor<string/*phase*/> pushIndentFunctor;
        private VoidFunctor<string/*phase*/> popIndentFunctor;
        private VoidFunctor<string/*phase*/, string/*code*/> writeCodeFunctor;
        private Functor<Type, object, string/*id*/, string/*read port code*/> getReadPortCodeFunctor;
        private Functor<Type, object, object, string/*read port code*/> getReadPortCodeForOwnerFunctor;
        private Functor<Type, object, string/*valueCode*/, string/*write port code*/> getWritePortCodeFunctor;
        private Functor<string/*baseName*/, string/*context*/, string/*uniqueName*/> uniqueNameFunctor;
        private Functor<string/*name*/, string/*decleration*/, string/*code*/, string/*id*/, string/*name*/> defineHelperFunctionFunctor;
        private Functor<string/*name*/, string/*type*/, string/*id*/, string/*name*/> defineGlobalVariableFunctor;
        private VoidFunctor<string/*name*/, bool/*isGlobalInclude*/, bool/*isSystemInclude*/> requireIncludeFunctor;
        private VoidFunctor<string/*name*/> requireLinkingFunctor;
                                                            
        #endregion fields

        #region methods

        /// <summary>
        /// Indents every line that begins in this phase. A line continued from an earlier write is
        /// left unindented. For example, with Indent 1, writing "a\nb" gives "\ta\r\n\tb". The next
        /// write "c\n" then continues b, so it gives "c" plus a newline.
        /// </summary>
        private string IndentCode(string code, PhaseIndent pI)
        {
            // Empty code is returned unchanged, and AlreadyWritten keeps its value.
            if (code == "")
                return code;
            var firstHalf = !pI.AlreadyWritten;
            IList<string> lines = code.Split('\n');
            for (int i = 0; i < lines.Count; i++)
                lines[i] = lines[i].Trim('\r');
                
            int lastLineNumber = lines.Count - 1;
            // Whether the output ended mid-line decides whether the next write's first line gets
            // an indent.
            pI.AlreadyWritten = lines[lastLineNumber] != "";
            if (!pI.AlreadyWritten)
                lastLineNumber--;
            var ind = new string('\t',pI.Indent);
            var resultCode = new StringBuilder();
            for (int i = 0; i <= lastLineNumber; i++)
            {
                if (i > 0 || firstHalf)
                    resultCode.Append(ind);
                resultCode.Append(lines[i]);
                // The line break is still appended after the last kept line, because i stays below
                // Count - 1 when the empty tail was dropped.
                if (i < lines.Count - 1)
                    resultCode.AppendLine();
            }
            return resultCode.ToString();
        }
        #endregion methods

        #region properties

        public VoidFunctor<string> SetPhaseFunctor
        {
            get { return this.setPhaseFunctor; }
            set { this.setPhaseFunctor = value; }
        }
        public Functor<string> GetPhaseFunctor
        {
            get { return this.getPhaseFunctor; }
            set { this.getPhaseFunctor = value; }
        }
        public VoidFunctor<string/*phase*/> PushIndentFunctor
        {
            get { return this.pushIndentFunctor; }
            set { this.pushIndentFunctor = value; }
        }
        public VoidFunctor<string/*phase*/> PopIndentFunctor
        {
            get { return this.popIndentFunctor; }
            set { this.popIndentFunctor = value; }
        }
        public VoidFunctor<string/*phase*/, string/*code*/> WriteCodeFunctor
        {
            get { return this.writeCodeFunctor; }
            set { this.writeCodeFunctor = value; }
        }
        public Functor<Type, object, string/*id*/, string/*read port code*/> GetReadPortCodeFunctor
        {
            get { return this.getReadPortCodeFunctor; }
            set { this.getReadPortCodeFunctor = value; }
        }
        public Functor<Type, object, object, string/*read port code*/> GetReadPortCodeForOwnerFunctor
        {
            get { return this.getReadPortCodeForOwnerFunctor; }
            set { this.getReadPortCodeForOwnerFunctor = value; }
        }
        public Functor<Type, object, string/*valueCode*/, string/*write port code*/> GetWritePortCodeFunctor
        {
            get { return this.getWritePortCodeFunctor; }
            set { this.getWritePortCodeFunctor = value; }
        }
        public Functor<string/*baseName*/, string/*context*/, string/*uniqueName*/> UniqueNameFunctor
        {
            get { return this.uniqueNameFunctor; }
            set { this.uniqueNameFunctor = value; }
        }
        public Functor<string/*name*/, string/*decleration*/, string/*code*/, string/*id*/, string/*name*/> DefineHelperFunctionFunctor
        {
            get { return this.defineHelperFunctionFunctor; }
            set { this.defineHelperFunctionFunctor = value; }
        }
        public Functor<string/*name*/, string/*type*/, string/*id*/, string/*name*/> DefineGlobalVariableFunctor
        {
            get { return this.defineGlobalVariableFunctor; }
            set { this.defineGlobalVariableFunctor = value; }
        }
        public VoidFunctor<string/*name*/, bool/*isGlobalInclude*/, bool/*isSystemInclude*/> RequireIncludeFunctor
        {
            get { return this.requireIncludeFunctor; }
            set { this.requireIncludeFunctor = value; }
        }
        public VoidFunctor<string/*name*/> RequireLinkingFunctor
        {
            get { return this.requireLinkingFunctor; }
            set { this.requireLinkingFunctor = value; }
        }

        /// <summary>
        /// Allows to set SetPhaseFunctor, PushIndentFunctor, PopIndentFunctor and WriteCodeFunctor 
        /// in a default way.
        /// </summary>
        public void SetDefaultCodeWriteFunctors(VoidFunctor<string/*phase*/, string/*code*/> writer)
        {
            string startPhase = null;
            var indents = new ExtendedDictionary<string, PhaseIndent>();
            indents.SetDefaultFunction(new Functor<string, PhaseIndent>(n => new PhaseIndent()));
            indents.CacheCaculatedValue = true;
            var defaultIndent = new PhaseIndent();
            // The null phase cannot be a dictionary key, so it maps to defaultIndent. It indents
            // separately from whatever phase SetPhase selected.
            Functor<string, PhaseIndent> accessIndent = new Functor<string, PhaseIndent>(phase => phase == null ? defaultIndent : indents[phase]);
            VoidFunctor<string, int> changeIndent = new VoidFunctor<string, int>((phase, i) =>
            {
                // Nothing stops a pop below zero. A negative Indent would make the string
                // constructor in IndentCode throw.
                accessIndent.Invoke(phase).Indent += i;
            });

            SetPhaseFunctor = new VoidFunctor<string>(phase =>
            {
                // SetPhase only changes where null-phase output is routed. It has no effect on
                // indentation.
                startPhase = phase; 
            });
            PushIndentFunctor = new VoidFunctor<string>(phase =>
            {
                changeIndent.Invoke(phase, 1);
            });
            PopIndentFunctor = new VoidFunctor<string>(phase =>
            {
                changeIndent.Invoke(phase, -1);
            });
            WriteCodeFunctor = new VoidFunctor<string, string>((phase, code) =>
            {
                code = IndentCode(code, accessIndent.Invoke(phase));
                // Code written to the null phase is indented with the null phase's state but
                // delivered under the phase last set by SetPhase. Before SetPhase is called, that
                // phase is null.
                if (phase == null)
                    writer.Invoke(startPhase, code);
                else
                    writer.Invoke(phase, code);
            });
        }

        /// <summary>
        /// Installs definers that write C declarations into the named phases. Helper functions and
        /// globals are de-duplicated by id, includes and libraries by name. The sets live in the
        /// closures, so calling this again starts empty sets.
        /// </summary>
        public void SetDefaultCPPDefiners()
        {
            Functor<string/*name*/, string/*baseName*/, string> uniquifyFunctor = new Functor<string, string, string>(GetUniqueName);
            var helperFunctionNames = new ExtendedDictionary<string, string>();
            var globalVariableNames = new ExtendedDictionary<string, string>();
            var includes = new Set<string>();
            var libs = new Set<string>();

            Functor<string, string, string, string, string> defHelper = new Functor<string, string, string, string, string>((name, decl, code, id) =>
                {
                    // A null id always produces a new helper. A non-null id returns the first name
                    // defined under it, and the later decl and code are ignored.
                    if (id != null)
                    {
                        // This relies on the dictionary returning null for a missing key rather
                        // than throwing.
                        var n = helperFunctionNames[id];
                        if (n != null)
                            return n;
                    }
                    var uniqueName = uniquifyFunctor.Invoke(name, "HelperFunction");
                    // Every occurrence of %Name% is replaced, so the definition and the extern
                    // declaration share the uniquified name.
                    decl = decl.Replace("%Name%", uniqueName);
                    WriteCode("HelperFunctionDefinition", decl);
                    // The braces are written with their own newlines so that IndentCode indents
                    // the body one level, between PushIndent and PopIndent.
                    WriteCode("HelperFunctionDefinition", "\n{\n");
                    PushIndent("HelperFunctionDefinition");
                    WriteCode("HelperFunctionDefinition", code);
                    PopIndent("HelperFunctionDefinition");
                    WriteCode("HelperFunctionDefinition", "\n}\n");
                    // The extern line reuses decl after substitution. decl must therefore be a
                    // bare declaration with no trailing semicolon or body.
                    WriteCode("HelperFunctionDeclaration", "extern " + decl + ";\n");
                    if (id != null)
                        helperFunctionNames[id] = uniqueName;
                    return uniqueName;
                });
            DefineHelperFunctionFunctor = defHelper;

            Functor<string, string/*type*/, string, string> defGlobal = new Functor<string, string, string, string>((name, type, id) =>
                {
                    if (id != null)
                    {
                        var n = globalVariableNames[id];
                        if (n != null)
                            return n;
                    }
                    var uniqueName = uniquifyFunctor.Invoke(name, "GlobalVariable");
                    // The same text serves as both the definition and, with the extern prefix, the
                    // declaration. For example, type "int" and name "x_1" give "int x_1;\n" and
                    // "extern int x_1;\n".
                    var decl = type + " " + uniqueName + ";\n";
                    WriteCode("GlobalVariableDeclaration", "extern " + decl);
                    WriteCode("GlobalVariableDefinition", decl);
                    if (id != null)
                        globalVariableNames[id] = uniqueName;
                    return uniqueName;
                });
            // This assigns the field directly. The DefineGlobalVariableFunctor property setter
            // does the same.
            defineGlobalVariableFunctor = defGlobal;

            VoidFunctor<string/*name*/, bool/*isGlobalInclude*/, bool/*isSystemInclude*/> reqInclude = new VoidFunctor<string, bool, bool>((name, isGlobalInclude, isSystemInclude) =>
                {
                    // Names are compared exactly, so the same file spelled differently is included
                    // twice.
                    if (includes.IsIn(name))
                        return;
                    includes.Add(name);
                    // The two flags are accepted but do not change the output. Every include is
                    // written in quoted form.
                    WriteCode("Include", "#include \"" + name + "\"\n");
                });
            RequireIncludeFunctor = reqInclude;

            VoidFunctor<string/*name*/> reqLib = new VoidFunctor<string>((name) =>
            {
                if (libs.IsIn(name))
                    return;
                libs.Add(name);
                // Each library is written as one line in the Link phase, once per distinct name.
                WriteCode("Link", name + "\n");
            });
            RequireLinkingFunctor = reqLib;
        }
        /// <summary>
        /// Set the phase for the following WriteCode calls.
        /// </summary>
        /// <param name="phase">Phase. null references the initial phase.</param>
        public override void SetPhase(string phase)
        {
            // Each of these forwarding members calls its functor without a null check. The functor
            // must be set first, for example by SetDefaultCodeWriteFunctors or
            // SetDefaultCPPDefiners.
            setPhaseFunctor.Invoke(phase);
        }
        /// <summary>
        /// Push a new indent.
        /// </summary>
        public override void PushIndent(string phase)
        {
            pushIndentFunctor.Invoke(phase);
        }
        /// <summary>
        /// Removes an indent.
        /// </summary>
        public override void PopIndent(string phase)
        {
            popIndentFunctor.Invoke(phase);
        }
        /// <summary>
        /// Writes code.
        /// </summary>
        /// <param name="phase">Phase to which the code should contribute. null references the initial phase.</param>
        public override void WriteCode(string phase, string code)
        {
            writeCodeFunctor.Invoke(phase, code);
        }
        /// <summary>
        /// Gets code which may be written to the code at the WriteCode location to read the variable 'port' from.
        /// </summary>
        /// <returns>The read port code for the variable.</returns>
        public override string GetReadPortCode<P>(P port)
        {
            // A null id here shares the same functor as the id overload below, so that functor
            // must accept null.
            return getReadPortCodeFunctor.Invoke(typeof(P), port, null);
        }
        /// <summary>
        /// Gets code which may be written to the code at the WriteCode location to read the variable 'port' from.
        /// You may provide an owner to the port. All variables from the same owner may be bundled by the code writer structurally.
        /// </summary>
        /// <returns>The read port code for the variable.</returns>
        public override string GetReadPortCode<P>(P port, object o)
        {
            return getReadPortCodeForOwnerFunctor.Invoke(typeof(P), port, o);
        }
        /// <summary>
        /// Gets code which may be written to the code at the WriteCode location to read the variable 'port' from.
        /// You may provide an id to the port. The id is used to make every port with the same id in the same context
        /// to the same variable read location. Every port that had been written to will overwrites the last value at the
        /// variable read location.
        /// </summary>
        /// <returns>The read port code for the variable.</returns>
        public override string GetReadPortCode<P>(P port, string id)
        {
            return getReadPortCodeFunctor.Invoke(typeof(P), port, id);
        }
        /// <summary>
        /// Gets code which calculates valueCode in the initial part of the code, and gets code which may be
        /// written to the code at the WriteCode location to write the variable 'port'.
        /// valueCode should be written at the requested position (within or directly before the code written
        /// to the WriteCode location) every time the function is called. The compiler may avoid to create 
        /// unnessecary local copies of valueCode (by the means it is used with const qualifier).
        /// Usage with '+=' wil probably not (it will typically be optimized to '=' anyway).
        /// </summary>
        /// <returns>The write port code for the variable.</returns>
        public override string GetWritePortCode<P>(P port, string valueCode)
        {
            return getWritePortCodeFunctor.Invoke(typeof(P), port, valueCode);
        }
        /// <summary>
        /// Invents a new, uniqe name for <paramref name="baseName" />, using <paramref name="context" />
        /// to provide additional information.
        /// </summary>
        public override string GetUniqueName(string baseName, string context)
        {
            // This is the only forwarder that falls back to the base implementation when its
            // functor is unset.
            return uniqueNameFunctor != null ? uniqueNameFunctor.Invoke(baseName, context) : base.GetUniqueName(baseName, context);
        }
        /// <summary>
        /// Creates a new helper function and returns its name. The helper function
        /// ...&lt;br&gt;
        /// - must return after calling WriteCode("Return", returnValue)&lt;br&gt;
        /// - is implicitly made externally linkable&lt;br&gt;
        /// - may be written by WriteCodeToHelperFunction&lt;br&gt;
        /// - may be accessed by GetReadPortCode
        /// - must not depend on objects with life-time not lasting to the end of the code.
        /// </summary>
        /// <param name="name">A name hint.</param>
        /// <param name="decl">A declaration of the helper function where '%Name%' gets replace by the real function name.</param>
        public override string DefineHelperFunction(string name, string decl, string code)
        {
            return defineHelperFunctionFunctor.Invoke(name, decl, code, null);
        }
        /// <summary>
        ///  Same as DefineHelperFunction(name, decl), but multiple calls with same id result
        ///  in the same function name.
        /// </summary>
        public override string DefineHelperFunction(string name, string decl, string code, string id)
        {
            return defineHelperFunctionFunctor.Invoke(name, decl, code, id);
        }
        /// <summary>
        /// Creates a new global variable and returns its name. The global variable will continue
        /// to exist until the code is destructed.
        /// </summary>
        /// <param name="name">A name hint.</param>
        public override string DefineGlobalVariable(string name, string type)
        {
            return defineGlobalVariableFunctor.Invoke(name, type, null);
        }
        /// <summary>
        /// As DefineGlobalVariable(name, type), but 
        /// multiple calls with the same id result in the same variable.
        /// </summary>
        public override string DefineGlobalVariable(string name, string type, string id)
        {
            return defineGlobalVariableFunctor.Invoke(name, type, id);
        }
        /// <summary>
        /// Causes the compiler to include 'file', if 'file' does not yet get included.
        /// (GetReadPortCode or GetWritePortCode may do so transparently and internally.)
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="isGlobalInclude">Include from the project directory.</param>
        /// <param name="isSystemInclude">Include from the system directory.</param>
        public override void RequireInclude(string file, bool isGlobalInclude, bool isSystemInclude)
        {
            requireIncludeFunctor.Invoke(file, isGlobalInclude, isSystemInclude);
        }
        /// <summary>
        /// Causes the compiler to link with 'lib', if 'lib' does not yet get included.
        /// (GetReadPortCode or GetWritePortCode may do so transparently and internally.)
        /// </summary>
        public override void RequireLinking(string lib)
        {
            requireLinkingFunctor.Invoke(lib);
        }

        #endregion properties

    }
}
