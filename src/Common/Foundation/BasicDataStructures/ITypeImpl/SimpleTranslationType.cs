/*
 * Decorates an IType so its values are shown as translated strings and parsed back from them,
 * through an IFunction whose forward functor turns a value into text and whose backward functor
 * turns text into candidate values. The static factories build that function from a localization
 * service, a ResourceManager with a key prefix, or an explicit dictionary, and each sets
 * ChangedWrapper.IgnoreEventHandlers on the new instance. ValueToString translates only values the
 * decorated type accepts. Parsing goes through TryStringToValue, which takes the first candidate
 * and falls back to the decorated type's own parsing only when there is no candidate and
 * AllowOriginalStringToValue is set. Values, Types and default values come from the decorated type
 * or from optional functors.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Resources;
using torneTec.Common.Foundation.BasicDataStructures.Function;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleTranslationType : DecoratorType 
    {
        /// <summary>
        /// Used in both directions: Apply gives the text for a value, and GetRelatedBackward gives
        /// the values that match a text.
        /// </summary>
        private IFunction<object, string> translateFunction;
        /// <summary>
        /// Stays false unless set; when true, a string with no translated match is handed to the
        /// decorated type's own TryStringToValue.
        /// </summary>
        private bool allowOriginalStringToValue;
        /// <summary>
        /// Both functors are optional; while they are null, TryGetDefaultValue returns false and
        /// DefaultValueViewPointSet returns null.
        /// </summary>
        private FunctorO<object, string, bool> m_TryGetDefaultValueFunctor;
        private Functor<IReadSet<string>> m_DefaultValueViewsFunctor;

        /// <summary>
        /// Creates a SimpleTranslationType, which receives the language texts from localization services.
        /// </summary>
        /// <param name="localizeName">Group name for localization via localization service / menubar / default.</param>
        public static IType CreateLocalizationBased(IType elemType, string localizeName)
        {
            // An empty sequence means only elemType.Values are searched when parsing.
            return CreateLocalizationBased(elemType, localizeName, System.Linq.Enumerable.Empty<object>());
        }

        /// <summary>
        /// Creates a SimpleTranslationType, which receives the language texts from localization services.
        /// </summary>
        /// <param name="localizeName">Group name for localization via localization service / menubar / default.</param>
        /// <param name="additionalValues">Additional values to the values of elemType</param>
        public static IType CreateLocalizationBased(IType elemType, string localizeName, IEnumerable<object> additionalValues)
        {

            // A localization result that is not a string becomes null through the as cast.
            var forwardFunctor
                = new Functor<object, string>(
                    value =>
                    Localization.Localize( value, "Foundation.SimpleTranslationType", localizeName, "Text" ) as string
                );

            var backwardFunctor
                = new Functor<string, IEnumerable<object>>(
                    (str) =>
                        {
                            // Each call localizes every candidate again, so cost grows with the
                            // number of values; elemType.Values are tried before additionalValues,
                            // and the first match wins when two values share a text.
                            foreach (object o in elemType.Values.Concat(additionalValues)) {
                                string s
                                    = Localization.Localize( o, "Foundation.SimpleTranslationType", localizeName, "Text" ) as string;
                                // A value without a string localization never matches, even when
                                // str is null.
                                if (s != null && s == str) {
                                    return System.Linq.Enumerable.Repeat( o, 1 );
                                }
                            }
                            return System.Linq.Enumerable.Empty<object>();
                        }
                );

            var translationFunction
                = new SimpleFunction<object,string>( forwardFunctor )
                {
                    GetRelatedBackwardFunctor = backwardFunctor
                };

            // The nested initializer sets IgnoreEventHandlers on the existing ChangedWrapper
            // object rather than assigning a new wrapper.
            return new SimpleTranslationType( elemType, translationFunction ) { ChangedWrapper = { IgnoreEventHandlers = true } };
        }

        /// <summary>
        /// Creates a simple translation type based on the basetype.
        /// </summary>
        /// <param name="elemType">basetype</param>
        /// <param name="resMan">ResourceManager, which calls the resources</param>
        /// <param name="resKeyPrefix">The prefix string of the resource</param>
        public static IType Create( IType elemType, ResourceManager resMan, string resKeyPrefix )
        {
            // The default suffix is the decorated type's own string form, so prefix "Color_" and a
            // value shown as "Red" give the resource key "Color_Red".
            return Create(
                elemType, resMan, resKeyPrefix,
                new Functor<object, string>( obj => elemType.ValueToString( obj ) )
            );
        }


        /// <summary>
        /// Creates a simple translation type based on the basetype.
        /// </summary>
        /// <param name="elemType">basetype</param>
        /// <param name="resMan">ResourceManager, which calls the resources</param>
        /// <param name="resKeyPrefix">The prefix string of the resource</param>
        /// <param name="suffixFunctor">returns the suffix string of the value</param>
        public static IType Create( IType elemType, ResourceManager resMan, string resKeyPrefix, Functor<object, string> suffixFunctor )
        {
            var forwardFunctor
                = new Functor<object, string>(
                    obj =>
                        {
                            string suffixPart = suffixFunctor(obj);
                            String key = resKeyPrefix + suffixPart;
                            string str = resMan.GetString( key );
                            // A missing resource yields the key itself, so the displayed text is
                            // the raw key instead of null.
                            return ( str == null ) ? key : str;
                        }
               );

            var backwardFunctor
                = new Functor<string, IEnumerable<object>>(
                    (str) =>
                        {
                            // Only elemType.Values are searched, and the input is compared with
                            // the resource text, not with the key that the forward direction shows
                            // for a missing resource.
                            foreach (var o in elemType.Values) {
                                string suffixPart = suffixFunctor( o );
                                string key = resKeyPrefix + suffixPart;

                                if (resMan.GetString( key ) == str) {
                                    return System.Linq.Enumerable.Repeat( o, 1 );
                                }
                            }
                            return System.Linq.Enumerable.Empty<object>();
                        }

                );

            var translationFunction
                = new SimpleFunction<object, string>( forwardFunctor )
                {
                    GetRelatedBackwardFunctor = backwardFunctor
                };

            return new SimpleTranslationType( elemType, translationFunction ) { ChangedWrapper = { IgnoreEventHandlers = true } };
        }

        /// <summary>
        /// Creates a simple translation type where translations are stored in a string array dictionary.
        /// </summary>
        /// <param name="table">Translation dictionary value -> string array, where first element in array is the value returned for ValueToString.
        /// All strings in the array are accepted for StringToValue conversion.</param>
        public static IType Create( IType elemType, IDictionary<object, string[]> table )
        {
            var forwardFunctor
                = new Functor<object, string>(
                    obj => table.TryGetValue( obj, out var arr ) ? arr.FirstOrDefault() : obj.ToString()
               );

            var backwardFunctor
                = new Functor<string, IEnumerable<object>>(
                    str => table.Where(trs => trs.Value.Contains(str)).Select(trs => trs.Key)
                );

            var translationFunction
                = new SimpleFunction<object, string>( forwardFunctor )
                {
                    GetRelatedBackwardFunctor = backwardFunctor
                };

            return new SimpleTranslationType( elemType, translationFunction ) { ChangedWrapper = { IgnoreEventHandlers = true } };

        }


        public bool AllowOriginalStringToValue 
        { 
            get 
            { 
                return allowOriginalStringToValue; 
            } 
            set 
            { 
                allowOriginalStringToValue = value; 
            } 
        }


        /// <summary>
        /// AllowOriginalStringToValue and both default-value functors keep their defaults until
        /// set.
        /// </summary>
        public SimpleTranslationType(IType elemType, IFunction<object, string> translateFunction)
            : base(elemType)
        {
            this.translateFunction = translateFunction;
        }

        public override string GetName(string staticEnv, string dynEnv)
        {
            return GetNameImplementation(staticEnv, dynEnv);
        }

        /// <summary>
        /// A string counts as a value when it translates back to something; anything else goes to
        /// the decorated type.
        /// </summary>
        public override bool IsValue(object v)
        {
            string str = v as string;
            if (str != null)
            {
                object obj;
                if (TryStringToValue(str, out obj))
                {
                    return true;
                }
            }
            return Decorated.IsValue(v);
        }

        /// <summary>
        /// The decorated type is tried first, so its own conversion wins over translation. Null
        /// passes the string check and goes on to TryStringToValue.
        /// </summary>
        public override bool FromArbitraryValue(ref object v)
        {
            if (Decorated.FromArbitraryValue(ref v))
            {
                return true;
            }
            if (v != null && v.GetType() != typeof(string))
            {
                return false;
            }
            object ret;
            if (TryStringToValue((string)v, out ret))
            {
                v = ret;
                return true;
            }
            return false;
        }

        public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
        {
            if (Decorated.FromArbitraryValue(ref v, staticEnv, dynEnv))
            {
                return true;
            }
            if (v != null && v.GetType() != typeof(string))
            {
                return false;
            }
            object ret = null;
            if (TryStringToValue((string)v, out ret, staticEnv, dynEnv))
            {
                v = ret;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decorated values get their translation. A string that is not a decorated value but
        /// passes IsValue is returned as a copy of itself. Anything else gives null.
        /// </summary>
        public override string ValueToString(object o)
        {
            string retStr = null;
            if (Decorated.IsValue(o))
            {
                retStr = translateFunction.Apply(o);
            }
            else if (IsValue(o))
            {
                retStr = String.Copy((string)o);
            }
            return retStr;
        }

        public override string ValueToString(object o, string staticEnv, string dynEnv)
        {
            // Currently StaticEnvs or DynEnvs are ignored
            return ValueToString(o);
        }

        /// <summary>
        /// The success flag is dropped, so a failed parse returns whatever TryStringToValue left in
        /// o, which is null unless the decorated fallback set it.
        /// </summary>
        public override object StringToValue(string s)
        {
            object o;
            TryStringToValue(s, out o);
            return o;
        }

        public override bool TryStringToValue(string s, out object v)
        {
            // The static environment matters only if the call falls back to the decorated type.
            return TryStringToValue(s, out v, "SimpleType", null);
        }

        public override bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv)
        {
            IEnumerable<object> relatedObjects = translateFunction.GetRelatedBackward(s);
            // The loop stops at the second candidate, so cnt ends at 0, 1 or 2 and lastElem holds
            // the first candidate. For example, if "x" appears in the arrays of keys A and B, the
            // result is A with cnt 2, which still counts as success.
            int cnt = 0;
            object lastElem = null;
            foreach (var o in relatedObjects)
            {
                cnt++;
                if ( cnt != 1)
                    break;
                lastElem = o;
            }

            v = lastElem;
            // The fallback runs only when there are no candidates at all, and the decorated result
            // overwrites v.
            if (cnt == 0 && AllowOriginalStringToValue)
                return Decorated.TryStringToValue(s, out v, staticEnv, dynEnv);

            return cnt >= 1;
        }

        /// <summary>
        /// These are the untranslated decorated values; the additionalValues given to the
        /// localization factory are not included here.
        /// </summary>
        public override IEnumerable<object> Values
        {
            get { return Decorated.Values; }
        }

        public override IEnumerable<Type> Types
        {
            get { return Decorated.Types; }
        }

        public FunctorO<object, string, bool> TryGetDefaultValueFunctor
        {
            get
            {
                return m_TryGetDefaultValueFunctor;
            }

            set
            {
                m_TryGetDefaultValueFunctor = value;
            }
        }

        public Functor<IReadSet<string>> GetDefaultValueViewsFunctor
        {
            get
            {
                return m_DefaultValueViewsFunctor;
            }

            set
            {
                m_DefaultValueViewsFunctor = value;
            }
        }

        public override bool TryGetDefaultValue(string viewName, out object defaultValue)
        {
            // The field is copied to a local first, so the null check and the call use the same
            // delegate.
            var getValueFunctor = m_TryGetDefaultValueFunctor;
            if (getValueFunctor != null )
            {
                // The functor takes the out parameter first and the view name second.
                return getValueFunctor( out defaultValue, viewName );
            }
            defaultValue = null;
            return false;
        }

        public override IReadSet<string> DefaultValueViewPointSet
        {
            get
            {
                // Same local-copy pattern as TryGetDefaultValue; without a functor the result is
                // null rather than an empty set.
                var getViewsFunctor = m_DefaultValueViewsFunctor;
                return getViewsFunctor != null ? getViewsFunctor() : null;
            }
        }
    }
}
