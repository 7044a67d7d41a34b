/*
 * Abstract event-argument base whose derived classes supply Changed, a function from T to bool.
 */
using Microsoft.CodeAnalysis;
using torneTec.Common.Foundation;
using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class TypeChangedEventArgs<T> : EventArgs
    {
        public abstract IFunction<T, bool> Changed { get; }
    }
}
