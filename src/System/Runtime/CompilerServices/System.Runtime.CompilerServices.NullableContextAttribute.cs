/*
 * Internal attribute holding one Version number. It may be placed once on a module, class,
 * delegate, interface, method or struct, and it is not inherited.
 */
#region

using System;
using Microsoft.CodeAnalysis;

#endregion

#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
    [Embedded]
    [AttributeUsage(AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly int Version;

        /// <summary>
        /// Both constructors store their argument unchanged; the byte overload widens into the int
        /// field.
        /// </summary>
        public NullableContextAttribute(int ver)
        {
            Version = ver;
        }

        public NullableContextAttribute(byte ver)
        {
            Version = ver;
        }
    }
}

#pragma warning restore 1591
