/*
 * Process-wide registry mapping service names to a pair of delegates: an initializer and a state
 * getter. RegisterService stores or replaces that pair under a lock on the dictionary.
 * InitializeService and GetServiceState fetch their delegate under the lock and call it only after
 * releasing the lock. A name that was never registered makes the dictionary indexer throw
 * KeyNotFoundException in either call.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.Logging;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ServicesManager
    {
        #region services management

        static IDictionary<string, Tuple<VoidFunctor<string, IFunction<string, object>>, Functor<string, IFunction<string, object>>>> servicesDictionary
            = new Dictionary<string, Tuple<VoidFunctor<string, IFunction<string, object>>, Functor<string, IFunction<string, object>>>>();

        #endregion

        #region methods

        public static void RegisterService(string name, VoidFunctor<string, IFunction<string, object>> initializer, Functor<string, IFunction<string, object>> stateGetter)
        {
            lock (servicesDictionary)
            {
                // Registering an existing name again replaces both of its delegates at once.
                servicesDictionary[name] = Tuple.Create(initializer, stateGetter);
            }
        }

        public static void InitializeService(string name, IFunction<string, object> args)
        {
            VoidFunctor<string, IFunction<string, object>> initF;
            lock (servicesDictionary)
            {
                initF = servicesDictionary[name].Item1;
            }
            // Invoked outside the lock, so a slow initializer does not block registrations or
            // lookups on other threads.
            initF(name, args);
        }

        public static IFunction<string, object> GetServiceState(string name)
        {
            Functor<string, IFunction<string, object>> stateF;
            lock (servicesDictionary)
            {
                stateF = servicesDictionary[name].Item2;
            }
            // The state getter receives the service name and its result is returned as is.
            return stateF(name);
        }
        public static IEnumerable<string> GetAllServiceNames()
        {
            lock (servicesDictionary)
            {
                // Returns a copy of the keys taken under the lock, so enumerating it does not
                // touch the live collection.
                return new List<string>(servicesDictionary.Keys);
            }
        }

        #endregion
    }
}
