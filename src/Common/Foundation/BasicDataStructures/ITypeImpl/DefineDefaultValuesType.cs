/*
 * Decorates an IType so that default values come from a functor supplied by the caller, while
 * every other member still forwards through DecoratorType. The functor receives the view name and
 * writes the default into its out parameter. Its boolean result reports whether a default exists
 * for that view.
 */
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;


namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "SuppressMessage is ignored by torneTec XAD converter")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DefineDefaultValuesType : DecoratorType
    {
        private FunctorO<object, string, bool> tryGetDefaultValueFunctor;

        public DefineDefaultValuesType(IType decorated, FunctorO<object, string, bool> tryGetDefaultValueFunctor)
            : base(decorated)
        {
            this.tryGetDefaultValueFunctor = tryGetDefaultValueFunctor;
        }

        public override bool TryGetDefaultValue(string viewName, out object defaultValue)
        {
            return tryGetDefaultValueFunctor.Invoke(out defaultValue, viewName);
        }
    }
}
