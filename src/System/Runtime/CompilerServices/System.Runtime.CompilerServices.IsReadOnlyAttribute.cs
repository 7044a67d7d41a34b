/*
 * Empty internal marker attribute in the compiler-services namespace, itself marked with Embedded.
 */
#region

using System;
using Microsoft.CodeAnalysis;

#endregion

#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
    [Embedded]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}

#pragma warning restore 1591
