using System;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    /// <summary>
    /// Extensions for IFunction<string, object> classes 
    /// </summary>
    [ComVisible(false)]
    public static class AdditionalControlDataExtensions
    {
        /// <summary>
        /// Get the value of the tag from the IFunction<string, object> and return it if it can be converted to a TResult
        /// </summary>
        /// <typeparam name="TResult">The type of the return value</typeparam>
        /// <param name="controlTagFunction">The IFunction<string, object></param>
        /// <param name="key">The key for tag retrieval</param>
        /// <returns>Value of the tag from the IFunction<string, object> as TResult, or default(TResult)</returns>
        public static TResult Apply<TResult>(this IFunction<string, object> controlTagFunction, string key)
        {
            // Any tag is accepted by this predicate, so only a missing value or one of another
            // type falls back to default(TResult).
            return Apply<TResult>(controlTagFunction, key, x => true, default(TResult));
        }

        /// <summary>
        /// Get the value of the tag from the IFunction<string, object> and return it, if there is one that can be converted to a TResult, and pass the predicate 
        /// </summary>
        /// <typeparam name="TResult">The type of the return value</typeparam>
        /// <param name="controlTagFunction">The controlTagFunction: IFunction<string, object></param>
        /// <param name="key">Key for tag retrieval</param>
        /// <param name="predicate">A predicate for the retrieved value</param>
        /// <param name="defaultValue">The predefined default value, used under certain conditions</param>
        /// <returns>Value from the IFunction<string, object> or the default(TResult)</returns>
        public static TResult Apply<TResult>(this IFunction<string, object> controlTagFunction, string key, Predicate<TResult> predicate, TResult defaultValue)
        {
            object obj = controlTagFunction.Apply(key);
            // A null tag fails this type test even when TResult is a reference or nullable type,
            // so a null is always reported as defaultValue.
            if (!(obj is TResult))
            {
                return defaultValue;
            }
            TResult result = (TResult)obj;
            // The predicate only sees values that already have the right type; a value it rejects
            // is replaced by defaultValue, not by default(TResult).
            if (!predicate(result))
            {
                return defaultValue;
            }
            return result;
        }
    }
}
