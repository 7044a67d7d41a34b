/*
 * Keeps a lock-guarded dictionary of named localization functor factories. RegisterFunctor adapts
 * a simpler functor, one without a value-type parameter, into such a factory, and a null functor
 * removes the name. GetFunctor1 returns a delegate that looks up the name on every call, not when
 * it is created. It then builds the functor from the captured arguments and runs it while holding
 * the lock.
 */
using System.Collections;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class LocalizationFunctorManager
    {
        public static void RegisterFunctor(string name, Functor<object, string, string, string, IList, object> f)
        {
            Functor<string, IDictionary<string, IList>, Functor<object, string, string, string, string, IList, object>> wrapped = null;
            if (f != null)
            {
                // The adapter ignores the factory's name and arguments and drops the value-type
                // parameter. It forwards (v, staticEnv, dynEnv, prop, args) to f.
                wrapped = new Functor<string, IDictionary<string, IList>, Functor<object, string, string, string, string, IList, object>>(delegate(string myName, IDictionary<string,IList> arguments)
                    {
                        return new torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<object,string,string,string,string,System.Collections.IList,object>(delegate(object v, string type, string staticEnv, string dynEnv, string prop, IList args){
                            return f(v,staticEnv,dynEnv,prop,args);
                        }
                        );
                    }
                    );
            }
            // When f is null, wrapped stays null, and RegisterFunctor1 then removes any existing
            // entry for this name.
            RegisterFunctor1(name, wrapped);
        }

        public static void RegisterFunctor1(string name, Functor<string, IDictionary<string, IList>, Functor<object, string, string, string, string, IList, object>> f)
        {
            lock (dict)
            {
                // A null factory means unregister. Removing an absent name is a no-op. A non-null
                // factory adds the name or replaces its entry.
                if (f == null)
                {
                    dict.Remove(name);
                    return;
                }
                dict[name] = f;
            }
        }

        public static Functor<object, string, string, string, string, IList, object> GetFunctor1(string name, IDictionary<string, IList> arguments)
        {
            // Lookup is deferred. A registration or removal made after GetFunctor1 returns still
            // affects every later call of the returned delegate. An unknown name makes that call
            // return null.
            return new Functor<object, string, string, string, string, IList, object>(delegate(object v, string type, string staticEnv, string dynEnv, string prop, IList args)
                {
                    lock (dict)
                    {
                        Functor<string, IDictionary<string, IList>, Functor<object, string, string, string, string, IList, object>> f;
                        if (dict.TryGetValue(name, out f))
                        {
                            // The factory runs again on each call with the captured name and
                            // arguments. Both it and the produced functor execute inside the lock,
                            // so localizations through these delegates run one at a time.
                            return f(name, arguments)(v, type, staticEnv, dynEnv, prop, args);
                        }
                        return null;
                    }
                }
                );
        }

        /// <summary>
        /// Shared by all threads. Every access in this class locks on this dictionary instance.
        /// </summary>
        private static IDictionary<string, Functor<string,IDictionary<string, IList>, Functor<object, string, string, string, string, IList, object>>> dict
             = new Dictionary<string, Functor<string, IDictionary<string, IList>,Functor<object, string, string, string, string, IList, object>>>();

    }
}
