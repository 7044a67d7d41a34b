/*
 * Empty internal marker attribute named Embedded, which also marks itself.
 */
#region

using System;

#endregion

#pragma warning disable 1591

namespace Microsoft.CodeAnalysis
{
    [Embedded]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}

#pragma warning restore 1591
