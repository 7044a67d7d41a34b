/*
 * Lets a column keep its own additional-information values on top of a decorated column. Writes go
 * into a local ExtendedDictionary, and reads go through that dictionary. The dictionary is built
 * with a functor that passes a name on to the decorated column's AdditionalInformation.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.Column
{
    [ComVisibleAttribute(false)]
    public class AddLocalAdditionalInformationColumn<T> : DecoratorColumn<T>
    {
        private ExtendedDictionary<String, Object> additionalInformation;
        
        public AddLocalAdditionalInformationColumn(IColumn<T> decorated)
            : base(decorated)
        {
            additionalInformation =
              new ExtendedDictionary<String, Object>(null,
                    new Functor<String, Object>
                      (
                      name => Decorated.AdditionalInformation(name)), false, false);
        }

        /// <summary>
        /// A value held locally is cast straight to R with no conversion, so a stored value of
        /// another type throws here. A name that is not held locally goes to the base
        /// implementation instead.
        /// </summary>
        public override bool AdditionaInformationTyped<R>(String name, ref R v)
        {
            Object o;

            if (additionalInformation.TryGetValue(name, out o))
            {
                v = (R)o;
                
                return true;
            }
            else
            {
                return base.AdditionaInformationTyped(name, ref v);
            }
        }

        #region Overridden members of IColumn

        public override Object AdditionalInformation(String name)
        {
            return additionalInformation[name];
        }

        public override void SetAdditionalInformation(String name, Object v)
        {
            additionalInformation[name] = v;
        }

        #endregion
    }
}
