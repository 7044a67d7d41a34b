/*
 * Abstract event data exposing an object of type T and its string ObjectID, both supplied by
 * subclasses.
 */
using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class TestCoreModelRemovingObjectEventArgs<T>: EventArgs
    {
        public abstract T Object { get; }
        public abstract string ObjectID { get; }
    }
}
