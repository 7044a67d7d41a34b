/*
 * Routes text localization through one replaceable static functor, and provides the property-name
 * constants used to pick which aspect of a value is localized. Every Localize, LocalizeDefault and
 * LocalizeTyped variant ends in LocalizeTyped1. That method calls the installed functor, or, if
 * none is set, returns the value or the value concatenated with its extra arguments. Menu text and
 * icon property names can be redirected and fall back to the standard constants.
 * GetLocalizationForwarder packs a localization call into a functor that reports success as a
 * bool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Localization
    {
        /// <summary>
        /// Property-name constants passed as the prop argument. LocalizeDefault and
        /// LocalizeTypedDefault always use TextProperty.
        /// </summary>
        public const string TextProperty = "Text";
        public const string CaptionProperty = "Caption";
        public const string DescriptionProperty = "Description";
        public const string AutomationProperty = "Automation";
        public const string IconProperty = "Icon";
        public const string HelpIDProperty = "HelpId";
        public const string ElementTypeProperty = "ElementType";
        public const string BoolQuestionProperty = "BoolQuestion";
        public const string ShortCutProperty = "ShortCut";

        /// <summary>
        /// Shared read-only empty list. TryLocalize passes it instead of null when a caller
        /// explicitly passes a null args array.
        /// </summary>
        readonly private static IList EmptyArgs = new System.Collections.Generic.List<object>(0).AsReadOnly();
        
        /// <summary>
        /// Null means the menu uses TextProperty. Setting the property back to null restores that
        /// fallback.
        /// </summary>
        private static string menuTextProperty;
        public static string MenuTextProperty
        {
            get
            {
                return menuTextProperty ?? TextProperty;
            }
            set
            {
                menuTextProperty = value;
            }
        }

        private static string menuIconProperty;
        public static string MenuIconProperty
        {
            get
            {
                return menuIconProperty ?? IconProperty;
            }
            set
            {
                menuIconProperty = value;
            }
        }
        
        /// <summary>
        /// Receives (value, value type, static environment, dynamic environment, property, extra
        /// args). The untyped Localize variants pass null as the value type.
        /// </summary>
        private static Functor<object, string, string, string, string, IList, object> s_LocalizeFunctor;
        public static void SetLocalizeFunctor(Functor<object, string, string, string, string, IList, object> f)
        {
            s_LocalizeFunctor = f;
        }
        /// <summary>
        /// localizes value v to staticEnv and dynEnv for the given role prop and addArgs
        /// </summary>
        /// <param name="v"></param>
        /// <param name="staticEnv"></param>
        /// <param name="dynEnv"></param>
        /// <param name="prop"></param>
        /// <param name="addArgs"></param>
        /// <returns></returns>
        public static object Localize(object v, string staticEnv, string dynEnv, string prop, params object[] addArgs)
        {
            return Localize1(v, staticEnv, dynEnv, prop, addArgs);
        }
        /// <summary>
        /// localizes value v to staticEnv and dynEnv for the given role prop and addArgs
        /// </summary>
        /// <param name="v"></param>
        /// <param name="staticEnv"></param>
        /// <param name="dynEnv"></param>
        /// <param name="prop"></param>
        /// <param name="addArgs"></param>
        /// <returns></returns>
        public static object Localize1(object v, string staticEnv, string dynEnv, string prop, IList addArgs)
        {
            // Delegates with a null value type, so the installed functor must accept a missing
            // type name.
            return LocalizeTyped1(v, null, staticEnv, dynEnv, prop, addArgs);
        }

        public static string LocalizeDefault(object v, string staticEnv, string dynEnv, params object[] addArgs)
        {
            // The "as string" cast returns null for any non-string result. For example, with no
            // functor installed, value 5 and no args, LocalizeTyped1 returns the int 5 and this
            // method returns null.
            return Localize1(v, staticEnv, dynEnv, TextProperty, addArgs) as string;
        }

        /// <summary>
        /// Extension that reorders arguments for ILocalizable.TryLocalize. A params call with no
        /// extra arguments yields an empty array, not null. Only an explicit null is replaced by
        /// EmptyArgs.
        /// </summary>
        public static bool TryLocalize(this ILocalizable localizable, string staticEnv, string dynEnv, string prop, out object localization, params object[] addArgs)
        {
            return localizable.TryLocalize(staticEnv, dynEnv, prop, addArgs != null ? addArgs : EmptyArgs, out localization);
        }

        public static object LocalizeTyped(object v, string vType, string staticEnv, string dynEnv, string prop, params object[] addArgs)
        {
            return LocalizeTyped1(v, vType, staticEnv, dynEnv, prop, addArgs);
        }
        // default functor to be overwritted !
        public static object LocalizeTyped1(object v, string vType, string staticEnv, string dynEnv, string prop, IList addArgs)
        {
            // Reads the field once into a local, so the null check and the call below use the same
            // functor even if SetLocalizeFunctor runs concurrently.
            var localizeFunctor = s_LocalizeFunctor;
            if (localizeFunctor == null)
            {
                // Fallback with no args returns v itself, not v.ToString(), so non-string values
                // pass through unchanged.
                if (addArgs == null || addArgs.Count == 0) return v;
                StringBuilder result = new StringBuilder();
                // Fallback concatenation through StringBuilder.Append(object): v "Count: " with
                // args [3] gives "Count: 3". Null items append nothing.
                result.Append(v);
                foreach (var arg in addArgs)
                {
                    result.Append(arg);
                }
                return result.ToString();
            }
            return localizeFunctor(v, vType, staticEnv, dynEnv, prop, addArgs);
        }

        public static string LocalizeTypedDefault(object v, string vType, string staticEnv, string dynEnv, params object[] addArgs)
        {
            return LocalizeTyped1(v, vType, staticEnv, dynEnv, TextProperty, addArgs) as string;
        }

        /// <summary>
        /// The returned functor captures baseLoc and localizes it on each call. It reports success
        /// as loc != null, so with no functor and no args, success just means baseLoc was non-null.
        /// </summary>
        public static Functor<string, string, string, IList, Pair<object, bool>> GetLocalizationForwarder(object baseLoc)
        {
            var locForwarder = new Functor<string, string, string,IList, Pair<object, bool>>(delegate(string staticEnv, string dynamicEnv, string prop, IList args)
                                                                           {
                                                                               object loc = Localize1(baseLoc, staticEnv, dynamicEnv, prop, args);
                                                                               return FTuple.Get(loc,loc != null);
                                                                           }
                );
            return locForwarder;
        }
    }
}
