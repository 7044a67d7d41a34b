/*
 * Builds functors that choose a control selector for a named setting, based on the type the
 * settings report for that name. A bool type gets a check-box selector, a string type gets a
 * string selector, and other types get a one-of or many-of list selector. Sizes are taken either
 * from an argument lookup or from fixed defaults. The changed functor passed in is handed through
 * to the list selectors.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    [ComVisible(false)]
    public static class ControlSelectorHelper
    {
        /// <summary>
        /// Packs the changed functor and a string-control size of 50 by 15 into an argument
        /// dictionary, then delegates to GetDefaultControlSelectorFunctorArgs. PreferredSize and
        /// MinimumSize are not supplied here, so they fall back to the defaults there whenever the
        /// lookup yields null for them.
        /// </summary>
        public static Functor<IProperty<string, object>, string, IControlSelector> GetDefaultControlSelectorFunctor(VoidFunctor<IProperty<string, object>, string, object> changedFunctor)
        {
            return ControlSelectorHelper.GetDefaultControlSelectorFunctorArgs(new ExtendedDictionary<string, object>
                {
                    ["ChangedFunctor"] = changedFunctor,
                    ["PreferredSizeForStringType"] = new System.Drawing.SizeF(50,15)
                });
        }

        /// <summary>
        /// Reads an optional argument. A null result from args gives defaultValue; otherwise the
        /// value is cast to T, and the cast throws if the stored object is of another type.
        /// </summary>
        private static T Get<T>(T defaultValue, IFunction<string, object> args, string name)
        {
            var value = args.Apply(name);
            if (value == null)
            {
                return defaultValue;
            }
            else
            {
                return (T)value;
            }
        }

        public static Functor<IProperty<string, object>, string, IControlSelector> GetDefaultControlSelectorFunctorArgs(IFunction<string, object> args)
        {
            // Read once, when the functor is built, and shared by every selector the functor
            // creates.
            var changedFunctor = (VoidFunctor<IProperty<string, object>, string, object>)args.Apply("ChangedFunctor");

            const string dynEnv = "torneTec.Common.Foundation.GUIDataStructures.ControlSelector.ControlSelectorHelper.GetDefaultControlSelectorFunctor";
            return new Functor<IProperty<string, object>, string, IControlSelector>(((prop1, name1) =>
                {
                    // Looked up on each call and defaults to 150 by 12. It also serves as the
                    // default for PreferredSizeForStringType and MinimumSize below.
                    var preferredSize = Get<System.Drawing.SizeF>(new System.Drawing.SizeF(150, 12), args, "PreferredSize");

                    var type = prop1.ValueTypeFunction.Apply(name1);
                    // The checks run in this order, so any type that is neither bool, string nor a
                    // set type ends up with the one-of selector.
                    if (type == ITypeServicePoint.boolType)
                    {
                        return new BoolControlSelector(name1, dynEnv);
                    }
                    else if (type == ITypeServicePoint.stringType)
                    {
                        return new StringControlSelector(Get<System.Drawing.SizeF>(preferredSize, args, "PreferredSizeForStringType"), name1, dynEnv);
                    }
                    else if (type.IsSetType)
                    {
                        return new ManyOfControlSelector(preferredSize, dynEnv, changedFunctor) { MinimumSize = Get<System.Drawing.SizeF>(preferredSize, args, "MinimumSize") };
                    }
                    else
                    {
                        return new OneOfControlSelector(preferredSize, dynEnv, changedFunctor) { MinimumSize = Get<System.Drawing.SizeF>(preferredSize, args, "MinimumSize") };
                    }
                }));
        }

        /// <summary>
        /// A variant with fixed sizes, no argument lookup and no set-type branch. String controls
        /// get 50 by 15, and list controls get 150 by 12 as both their preferred and their minimum
        /// size.
        /// </summary>
        public static Functor<IProperty<string, object>, string, IControlSelector> GetDefaultControlSelectorFunctor1(VoidFunctor<IProperty<string, object>, string, object> changedFunctor)
        {
            const string dynEnv = "torneTec.Common.Foundation.GUIDataStructures.ControlSelector.ControlSelectorHelper.GetDefaultControlSelectorFunctor";
            return new Functor<IProperty<string, object>, string, IControlSelector>(((prop1, name1) =>
                {
                    var type = prop1.ValueTypeFunction.Apply(name1);
                    if (type == ITypeServicePoint.boolType)
                    {
                        return new BoolControlSelector(name1, dynEnv);
                    }
                    else if (type == ITypeServicePoint.stringType)
                    {
                        return new StringControlSelector(new System.Drawing.SizeF(50, 15), name1, dynEnv);
                    }
                    else
                    {
                        var numberOfValues = type.NumberOfValues;
                        // A type with zero or one value yields null, so no selector is offered for
                        // a setting that has nothing to choose between.
                        if (numberOfValues == 0 || numberOfValues == 1)
                        {
                            return null;
                        }
                        return new OneOfControlSelector(new System.Drawing.SizeF(150, 12), dynEnv, changedFunctor) { MinimumSize = new System.Drawing.SizeF(150, 12) };
                    }
                }));
        }
    }
}
