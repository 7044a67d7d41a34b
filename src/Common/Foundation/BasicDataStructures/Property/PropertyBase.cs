/*
 * Serves as an abstract base for properties that read a value of type R from an owner of type T.
 * Each function accessor returns null by default and throws NotImplementedException on set, so
 * subclasses override only what they support. Change notification runs through ChangedWrapper:
 * Changed adds and removes handlers on it, RaiseEvent fires it with this as sender, and Dispose
 * disposes it before the base. Transaction methods do nothing and succeed at once with a null
 * instance.
 */
using System;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Property {
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class PropertyBase<T, R> : DisposableBase, IProperty<T, R>, ITransaction, IAdditionalInformation {

        /// <summary>
        /// Public and shared by the Changed accessors, both RaiseEvent overloads and Dispose, so it
        /// must be usable before any handler is added.
        /// </summary>
        public EventWrapper<object, PropertyChangedEventArgs<T, R>> ChangedWrapper;

        /// <summary>
        /// By default no extra information exists: lookups yield null and setting reports false for
        /// any name.
        /// </summary>
        public virtual object AdditionalInformation(string name) { return null; }
        public virtual bool SetAdditionalInformation(string name, object v) { return false; }

        public virtual IFunction<Pair<T, string>, object> IndividualAdditionalInformationFunction {
            get { return null; }
            set { throw new NotImplementedException(); }
        }
        public virtual IFunction<Pair<Pair<T, string>, object>, bool> IndividualAdditionalInformationSetterFunction {
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public virtual IFunction<T, IType> ValueTypeFunction {
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public virtual IFunction<T, R> GetterFunction {
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public virtual IFunction<T, Bool3> SettableFunction {
            // Settability follows from SetterFunction: with the default null setter every owner
            // maps to false. Once a subclass supplies a setter, the result is unknown rather than
            // true.
            get { return (SetterFunction == null) ? PropertyBase<T, R>.s_ConstantFalseFunction : s_ConstantUnknownFunction; }
            set { throw new NotImplementedException(); }
        }

        public virtual IFunction<Pair<T, R>, bool> SetterFunction {
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public virtual IFunction<T, string> StringGetterFunction {
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public virtual IFunction<Pair<T, string>, bool> StringSetterFunction {
            get { return null; }
            set { throw new NotImplementedException(); }
        }

        public virtual event VoidFunctor<object, PropertyChangedEventArgs<T, R>> Changed {
            add { ChangedWrapper.Event += value; }
            remove { ChangedWrapper.Event -= value; }
        }
        public virtual void RaiseEvent(PropertyChangedEventArgs<T, R> eA) { ChangedWrapper.RaiseEvent(this, eA); }
        /// <summary>
        /// The passed sender is dropped, so handlers always see this property as the sender.
        /// </summary>
        public virtual void RaiseEvent(object sender, PropertyChangedEventArgs<T, R> eA) { RaiseEvent(eA); }

        /// <summary>
        /// One day, built from days, hours, minutes and seconds as 1, 0, 0, 0. The parameterless
        /// Begin methods pass it as their timeout.
        /// </summary>
        public static readonly TimeSpan Infinity = new TimeSpan(1, 0, 0, 0);

        public virtual void BeginTransaction(bool undoRequested) { }
        public virtual IUndo EndTransaction() { return null; }

        /// <summary>
        /// Delegates to the timed overload and throws only if that returns false. With the defaults
        /// this returns a null transaction.
        /// </summary>
        public virtual ITransactionInstance BeginReadTransaction() {
            ITransactionInstance transaction;
            if(!BeginReadTransaction(Infinity, out transaction))
                throw new Exception("ReadTransaction could not begin");
            return transaction;
        }
        /// <summary>
        /// The default ignores tS and always succeeds without creating an instance.
        /// </summary>
        public virtual bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI) {
            tI = null;
            return true;
        }
        public virtual void EndReadTransaction(ITransactionInstance tI) { }

        /// <summary>
        /// Mirrors BeginReadTransaction: it waits up to Infinity through the timed overload and
        /// throws on failure.
        /// </summary>
        public virtual ITransactionInstance BeginWriteTransaction() {
            ITransactionInstance transaction;
            if(!BeginWriteTransaction(Infinity, out transaction))
                throw new Exception("WriteTransaction could not begin");
            return transaction;
        }
        public virtual bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI) {
            tI = null;
            return true;
        }
        public virtual void EndWriteTransaction(ITransactionInstance tI) { }

        public virtual void ResetEventKnowledge() { }

        /// <summary>
        /// The wrapper is disposed first so that its handlers are released before base disposal
        /// runs.
        /// </summary>
        public override void Dispose() {
            ChangedWrapper.Dispose();
            base.Dispose();
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Property(");
            DebugHelper.AppendDebugInfo(this, builder, true);
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// One instance exists per constructed generic type, and each ignores its argument and
        /// returns a fresh constant Bool3.
        /// </summary>
        private static IFunction<T, Bool3> s_ConstantFalseFunction = new SimpleFunction<T, Bool3>(delegate(T a) { return new Bool3(false); });
        private static IFunction<T, Bool3> s_ConstantTrueFunction = new SimpleFunction<T, Bool3>(delegate (T a) { return new Bool3(true); });
        private static IFunction<T, Bool3> s_ConstantUnknownFunction = new SimpleFunction<T, Bool3>(delegate (T a) { return new Bool3(Bool3.BoolValues.IsUnknown); });

    }
}
