/*
 * Adds typed accessors for element type T to the command base, each pairing the inherited GetValue
 * with a matching virtual conversion. The IChangeSet, IEqualityComparer and IReadSet conversions
 * use as casts, which yield null when the value does not fit. IEnumerable and IForest conversions
 * are handed to the interpreter's generic converters. ConvertToTypedValue casts directly and
 * throws when the value does not fit.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    [ComVisible(false)]
    public class SimpleInterpreterGenericCommandBase<T> : SimpleInterpreterCommandBase
    {
        public SimpleInterpreterGenericCommandBase(String dynEnv, SimpleInterpreter sI)
            : base(dynEnv, sI) { }

        #region Conversion methods

        public virtual IChangeSet<T> ConvertToIChangeSet(SimpleInterpreter sI, XmlNode node, Object o)
        { return o as IChangeSet<T>; }

        public virtual IEnumerable<T> ConvertToIEnumerable(SimpleInterpreter sI, XmlNode node, Object o)
        { return sI.ConvertToIEnumerable<T>(node, o); }

        public virtual IEqualityComparer<T> ConvertToIEqualityComparer(SimpleInterpreter sI, XmlNode node, Object o)
        { return o as IEqualityComparer<T>; }

        public virtual IForest<T> ConvertToIForest(SimpleInterpreter sI, XmlNode node, Object o)
        { return sI.ConvertToIForest<T>(node, o); }

        public virtual IReadSet<T> ConvertToIReadSet(SimpleInterpreter sI, XmlNode node, Object o)
        { return o as IReadSet<T>; }

        /// <summary>
        /// Throws InvalidCastException on a type mismatch; when T is a non-nullable value type, a
        /// null value throws NullReferenceException on unboxing.
        /// </summary>
        public virtual T ConvertToTypedValue(SimpleInterpreter sI, XmlNode node, Object o)
        { return (T)o; }
        #endregion Conversion methods

        #region Accessor methods
        /// <summary>
        /// Callers should expect null rather than an exception when the node evaluates to something
        /// that is not an IChangeSet&lt;T&gt;.
        /// </summary>
        public virtual IChangeSet<T> GetIChangeSet(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToIChangeSet(sI, node, o);
        }

        public virtual IEnumerable<T> GetIEnumerable(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToIEnumerable(sI, node, o);
        }

        public virtual IEqualityComparer<T> GetIEqualityComparer(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToIEqualityComparer(sI, node, o);
        }

        public virtual IForest<T> GetIForest(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToIForest(sI, node, o);
        }

        public virtual IReadSet<T> GetIReadSet(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToIReadSet(sI, node, o);
        }

        /// <summary>
        /// The typed value is strict: mismatches surface as exceptions from ConvertToTypedValue,
        /// unlike the null-returning as-cast accessors.
        /// </summary>
        public virtual T GetTypedValue(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToTypedValue(sI, node, o);
        }
        #endregion Accessor methods
    }
}
