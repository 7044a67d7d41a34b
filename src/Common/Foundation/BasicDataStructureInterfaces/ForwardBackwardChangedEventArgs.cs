/*
 * Empty abstract event-argument base for T; the protected constructor leaves creation to
 * subclasses.
 */
using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class ForwardBackwardChangedEventArgs<T> : EventArgs
    {
        protected ForwardBackwardChangedEventArgs() {}
    }
}
