namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    using System;

    /// <summary>
    /// Decides whether an attribute of property <paramref name="prop"/> is copied (true) or dropped (false);
    /// may supply a replacement through <paramref name="repl"/>.
    /// </summary>
    public delegate bool AttributeFilter(string prop, Type attr, ref AttributeInfo repl);
}
