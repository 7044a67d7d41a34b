/*
 * Base ICodeWriter in which each overload without a phase forwards to its phase overload, passing
 * GetPhase(). The base keeps no phase, so GetPhase returns null, and SetPhase and the indent
 * methods do nothing. Writing code, port code, helper functions, global variables, includes and
 * linking throw NotImplementedException unless a subclass overrides them. GetUniqueName is the
 * only member that produces a real result here.
 */
using Microsoft.CodeAnalysis;
using System;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures
{
    /// <summary>
    /// Class for generating code.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CodeWriterBase : ICodeWriter
    {
        #region code writing

        public virtual void SetPhase(string phase)
        { }
        public virtual string GetPhase()
        { return null; }

        /// <summary>
        /// A subclass that overrides GetPhase changes the phase passed by every forwarding
        /// overload.
        /// </summary>
        public virtual void PushIndent()
            => PushIndent(GetPhase());
        public virtual void PushIndent(string phase)
        { }

        public virtual void PopIndent()
            => PopIndent(GetPhase());
        public virtual void PopIndent(string phase)
        { }

        public virtual void WriteCode(string code)
            => WriteCode(GetPhase(), code);
        public virtual void WriteCode(string phase, string code)
            => throw new NotImplementedException();

        public virtual string GetReadPortCode<P>(P port)
            => throw new NotImplementedException();
        public virtual string GetReadPortCode<P>(P port, object o)
            => throw new NotImplementedException();
        public virtual string GetReadPortCode<P>(P port, string id)
            => throw new NotImplementedException();

        public virtual string GetWritePortCode<P>(P port, string valueCode)
            => throw new NotImplementedException();

        /// <summary>
        /// Ignores id and appends a new Guid with hyphens turned into underscores, so the result
        /// contains only letters, digits and underscores beyond baseName. Example: baseName "tmp"
        /// gives "tmp_" followed by 32 hex digits in groups of 8, 4, 4, 4 and 12 joined by
        /// underscores.
        /// </summary>
        public virtual string GetUniqueName(string baseName, string id)
        {
            Guid g = Guid.NewGuid();
            string uniqueName = g.ToString();
            uniqueName = uniqueName.Replace('-', '_');
            return baseName + "_" + uniqueName;
        }

        public virtual string DefineHelperFunction(string name, string decl, string code)
            => throw new NotImplementedException();
        public virtual string DefineHelperFunction(string name, string decl, string code, string id)
            => throw new NotImplementedException();

        public virtual string DefineGlobalVariable(string name, string type)
            => throw new NotImplementedException();
        public virtual string DefineGlobalVariable(string name, string type, string id)
            => throw new NotImplementedException();

        /// <summary>
        /// Defaults to an include that is neither global nor a system include.
        /// </summary>
        public virtual void RequireInclude(string file)
            => RequireInclude(file, false, false);
        public virtual void RequireInclude(string file, bool isGlobalInclude, bool isSystemInclude)
            => throw new NotImplementedException();

        public virtual void RequireLinking(string lib)
            => throw new NotImplementedException();

        #endregion
    }
}
