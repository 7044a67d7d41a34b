using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// A set of changes to elements of type T.
	/// </summary>
    [ComVisible(false)]
    public interface IChangeSet<T> : ITransaction
    {
		/// <summary>
		/// Reset the change set.
		/// </summary>
        void Clear();
		/// <summary>
		/// Add the specified T to the change set.
		/// </summary>
        void Add(T t);
		/// <summary>
		/// Add all elements from this enumerable to the change set.
		/// </summary>
        void Add(IEnumerable<T> eN);
		/// <summary>
		/// Remove the specified T from the change set.
		/// </summary>
        void Remove(T t);
		/// <summary>
		/// Remove all elements from this enumerable from the change set.
		/// </summary>
        void Remove(IEnumerable<T> eN);
		/// <summary>
		/// Toggle the specified T in the change set.
		/// </summary>
        void Toggle(T t);
		/// <summary>
		/// Toggle all of the elements in eN.
		/// </summary>
        void Toggle(IEnumerable<T> eN);
    }

    /// <summary>
    /// Zero-argument form; the other Functor overloads add inputs up to eleven, each contravariant
    /// in its inputs and covariant in R.
    /// </summary>
    [ComVisible(false)]
    public delegate R Functor<R>();

    /// <summary>
    /// FunctorO variants pass their first argument as out, so the callee must assign it before
    /// returning; that parameter cannot be variant.
    /// </summary>
    [ComVisible(false)]
    public delegate R FunctorO<T, out R>(out T t);
    [ComVisible(false)]
    public delegate R FunctorO<T1, in T2, out R>(out T1 t1, T2 t2);
    [ComVisible(false)]
    public delegate TResult FunctorO<T1, in T2, in T3, out TResult>(out T1 t1,
        T2 t2, T3 t3);
    [ComVisible(false)]
    public delegate R FunctorO<T1, in T2, in T3, in T4, out R>(out T1 t1, T2 t2,
         T3 t3, T4 t4);
    [ComVisible(false)]
    public delegate R FunctorO<T1, in T2, in T3, in T4, in T5, out R>
        (out T1 t1, T2 t2, T3 t3, T4 t4, T5 t5);
    [ComVisible(false)]
    public delegate R FunctorO<T1, in T2, in T3, in T4, in T5, in T6, out R>
        (out T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6);

    /// <summary>
    /// FunctorR variants pass the first argument by ref, so the callee sees the caller's value and
    /// may replace it; like out, it rules out variance on that parameter.
    /// </summary>
    [ComVisible(false)]
    public delegate R FunctorR<T, out R>(ref T t);
    [ComVisible(false)]
    public delegate R FunctorR<T1, in T2, out R>(ref T1 t1, T2 t2);
    [ComVisible(false)]
    public delegate R FunctorR<T1, in T2, in T3, out R>(ref T1 t1, T2 t2, T3 t3);
    [ComVisible(false)]
    public delegate R FunctorR<T1, in T2, in T3, in T4, out R>(ref T1 t1,
        T2 t2, T3 t3, T4 t4);

	/// <summary>
	/// One-argument form; it keeps the same shape as the zero-argument Functor, differing only in
	/// arity.
	/// </summary>
	[ComVisible(false)]
    public delegate R Functor<in T, out R>(T t);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, out R>(T1 t1, T2 t2);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, out R>(T1 t1, T2 t2,
        T3 t3);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, out R>(T1 t1,
        T2 t2, T3 t3, T4 t4);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, in T5, out R>(
        T1 t1, T2 t2, T3 t3, T4 t4, T5 t5);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, in T5, in T6, out R>(
        T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, in T5, in T6, in T7, out R>(
        T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, in T5, in T6, in T7,
        in T8, out R>(
        T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, in T5, in T6, in T7,
        in T8, in T9, out R>(
        T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, in T5, in T6, in T7,
        in T8, in T9, in T10, out R>(
        T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10);
	[ComVisible(false)]
    public delegate R Functor<in T1, in T2, in T3, in T4, in T5, in T6, in T7,
        in T8, in T9, in T10, in T11, out R>(
        T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10,
        T11 t11);

    /// <summary>
    /// Functors returning no value, from none up to four inputs, each contravariant in its inputs.
    /// </summary>
    [ComVisible(false)]
    public delegate void VoidFunctor();
    [ComVisible(false)]
    public delegate void VoidFunctor<in T>(T t);
    [ComVisible(false)]
    public delegate void VoidFunctor<in T1, in T2>(T1 t1, T2 t2);
    [ComVisible(false)]
    public delegate void VoidFunctor<in T1, in T2, in T3>(T1 t1, T2 t2, T3 t3);
    [ComVisible(false)]
    public delegate void VoidFunctor<in T1, in T2, in T3, in T4>(T1 t1,
        T2 t2, T3 t3, T4 t4);

    /// <summary>
    /// Lets callers attach named values to an object without changing its type.
    /// </summary>
    [ComVisible(false)]
    public interface IAdditionalInformation
    {
        /// <summary>
        /// Returns the value stored under name as an untyped object, so callers must cast it.
        /// </summary>
        object AdditionalInformation(string name);
        /// <summary>
        /// Returns a bool so the implementer can report that a value was not stored.
        /// </summary>
        bool SetAdditionalInformation(string name, object v);
    }

    /// <summary>
    /// Extends IFunctor with Revert, pairing a forward step with a way back from a derived state.
    /// </summary>
    [ComVisible(false)]
    public interface IBackForthManipulator<T, R> : IFunctor<T, R, T>
    {
        /// <summary>
        /// Takes both the derived state and the previous state along with the change, so an
        /// implementation can rebuild or check the prior state rather than rely on the change
        /// alone.
        /// </summary>
        T Revert(T derivedState, T prevState, R change);
    }

    /// <summary>
    /// Collects generated code by phase; overloads that take a phase name target that phase, and
    /// the others use the phase last given to SetPhase.
    /// </summary>
    [ComVisible(false)]
    public interface ICodeWriter
    {
        void SetPhase(string phase);
        string GetPhase();
        /// <summary>
        /// PushIndent and PopIndent are meant to be paired, with the phase overloads acting on the
        /// named phase.
        /// </summary>
        void PushIndent();
        void PushIndent(string phase);
        void PopIndent();
        void PopIndent(string phase);
        void WriteCode(string code);
        void WriteCode(string phase, string code);
        /// <summary>
        /// The three port overloads differ in the extra object or id handed to the implementation
        /// alongside the port.
        /// </summary>
        string GetReadPortCode<P>(P port);
        string GetReadPortCode<P>(P port, object o);
        string GetReadPortCode<P>(P port, string id);
        string GetWritePortCode<P>(P port, string valueCode);
        /// <summary>
        /// Builds a name from baseName and id so that declarations from different ids do not
        /// collide.
        /// </summary>
        string GetUniqueName(string baseName, string id);
        /// <summary>
        /// The overloads with id take the same extra key as GetUniqueName, and both return a string
        /// for the generated code to refer to the definition by.
        /// </summary>
        string DefineHelperFunction(string name, string decl, string code);
        string DefineHelperFunction(string name, string decl, string code, string id);
        string DefineGlobalVariable(string name, string type);
        string DefineGlobalVariable(string name, string type, string id);
        void RequireInclude(string file);
        /// <summary>
        /// The single-argument overload leaves the global and system flags to the implementation.
        /// </summary>
        void RequireInclude(string file, bool isGlobalInclude, bool isSystemInclude);
        void RequireLinking(string lib);
    }

	/// <summary>
	/// An IAction instance represents an action.
	/// </summary>
    [ComVisible(false)]
	public interface IAction
	{
		/// <summary>
		/// A human readable string that describes the action.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// The static part of the environment.
		/// </summary>
		string StaticEnv { get; }
		/// <summary>
		/// Executes the action.
		/// </summary>
		/// <param name="dynEnv">The dynamic environment.</param>
		IProblemDesc DoOp(string dynEnv);

		/// <summary>
		/// Determines if this action makes sense in the current dynamic 
		/// environment
		/// </summary>
		/// <param name="dynEnv">The current dynamic environment.</param>
		bool OpMakesSense(string dynEnv);
		/// <summary>
		/// Determines if <c>DoOp</c> can be called with the given dynamic
		/// environment.
		/// </summary>
		/// <param name="dynEnv">The current dynamic environment.</param>
		bool CanDoOp(string dynEnv);
	} // IAction
}
