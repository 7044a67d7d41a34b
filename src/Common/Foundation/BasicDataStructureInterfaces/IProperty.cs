using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Every access goes through functions keyed by the object, so one property instance serves all
	/// objects.
	/// </summary>
	[ComVisible(false)]
	public interface IProperty<T, R> : ITransaction, IAdditionalInformation
	{
		/// <summary>
		/// Function from (identified) object to type of property
		/// </summary>
		IFunction<T, IType> ValueTypeFunction { get; }
		/// <summary>
		/// Function from (identified) object to value of property
		/// </summary>
		IFunction<T, R> GetterFunction { get; }
		/// <summary>
		/// Function from (identified) objects to whether the property is settable
		/// </summary>
		IFunction<T, Bool3> SettableFunction { get; }
		/// <summary>
		/// Function from pair of (identified) object and new property value to success flag
		/// </summary>
		IFunction<Pair<T, R>, bool> SetterFunction { get; }
		/// <summary>
		/// Function from (identified) objects to string representation of value of property
		/// </summary>
		IFunction<T, string> StringGetterFunction { get; }
		/// <summary>
		/// Function from pair of (identified) object and new string property value to success flag
		/// </summary>
		IFunction<Pair<T, string>, bool> StringSetterFunction { get; }
        /// <summary>
        /// Function from pair of (identified) object and additional info to additional info value
        /// </summary>
        IFunction<Pair<T, string>, object> IndividualAdditionalInformationFunction { get; }
        /// <summary>
        /// Function from pair of (identified) object and additional info and additional information value to success flag
        /// </summary>
        IFunction<Pair<Pair<T, string>, object>, bool> IndividualAdditionalInformationSetterFunction { get; }
		/// <summary>
		/// Sender is passed as object.
		/// </summary>
		event VoidFunctor<object, PropertyChangedEventArgs<T, R>> Changed;
	}
}
