/*
 * Stores objects of type T that are created or registered under string IDs, with named registries
 * of properties, parents, forests, levelled forests, signal chains and read sets, each exposed as
 * an IProperty keyed by string. It inherits transactions from ITransaction, carries a fixed call
 * delay and a delay function from object to TimeSpan, and raises OnRemoving for removals.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ITestCoreModel<T> : ITransaction
	{
		System.TimeSpan CallDelay { get; }
		Functor<object, System.TimeSpan> DataDelayFunctor { get; }

		void SuppressChangeNotifications();

		IProperty<string, IProperty<T, object>> SimpleProperties { get; }
		IProperty<string, IProperty<T, T>> ParentProperties { get; }
		IProperty<string, IForest<T>> Forests { get; }
		IProperty<string, ILevelledForest<T>> LevelledForests { get; }
		IProperty<string, ISignalChain<T>> SignalChains { get; }
		IProperty<string, IReadSet<T>> ReadSets { get; }

		T Create();
		T Create(string Id);
		void RegisterNewObject(T t);
		void RegisterNewObject(T t, string Id);
		string ID(T t);
		T FindByID(string Id);
		void RemoveByID(string Id);
		void RemoveObject(T t);
        event VoidFunctor<object, TestCoreModelRemovingObjectEventArgs<T>> OnRemoving;
	}
}
