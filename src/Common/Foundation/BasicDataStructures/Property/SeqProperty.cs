/*
 * Lifts an element-level property to sequences and derives from a three-state sequence property a
 * boolean that checks the sequence and its successive tails. Both results are SimpleProperty
 * instances built from the base property's functions. Each re-raises Changed with null arguments
 * when the base reports a change, through the connect and disconnect functors handed to
 * ChangedWrapper.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    [ComVisible(false)]
    public static class SeqProperty
    {
        public static IProperty<IEnumerable<T>, R> CreateFromSimpleProperty<T,R>(IProperty<T,R> baseProp)
        {
            // A null base yields a null property rather than an exception.
            if(baseProp == null)
                return null;
            SimpleProperty<IEnumerable<T>, R> sP = new SimpleProperty<IEnumerable<T>, R>();
            sP.AdditionalInformationFunctor = baseProp.AdditionalInformation;
            sP.SetAdditionalInformationFunctor = delegate(string name, object v){return baseProp.SetAdditionalInformation(name, v);};
            sP.GetterFunction = SeqFunction.CreateFromSimpleFunction<T,R>(baseProp.GetterFunction);
            sP.SetterFunction = SeqFunction.CreateFromSetterFunction<T,R>(baseProp.SetterFunction);
            sP.SettableFunction = SeqFunction.CreateFromSimpleFunction<T,Bool3>(baseProp.SettableFunction);
            sP.ValueTypeFunction = SeqFunction.CreateFromSimpleFunction<T,IType>(baseProp.ValueTypeFunction);
            // The base's event arguments are typed for T, not IEnumerable<T>, so they cannot be
            // passed on; listeners of the sequence property receive null instead.
            VoidFunctor<object, PropertyChangedEventArgs<T,R>> eH = delegate(object sender, PropertyChangedEventArgs<T,R> eA)
            {
                sP.RaiseEvent(null);
            };
            sP.ChangedWrapper.SetConnectFunctors(delegate(object a) { baseProp.Changed += eH; }, delegate(object a) { baseProp.Changed -= eH; });
            return sP;
        }
      
        public static IProperty<IEnumerable<T>, bool> CreateHasTruePredecessor<T>(IProperty<IEnumerable<T>, Bool3> baseProp)
        {
            IFunction<IEnumerable<T>, Bool3> baseFunction = baseProp.GetterFunction;

            SimpleProperty<IEnumerable<T>, bool> sP = new SimpleProperty<IEnumerable<T>, bool>();
            Functor<IEnumerable<T>, bool> apply = delegate(IEnumerable<T> eN)
            {
                Containers.LinkedList<T> cur = Containers.LinkedList<T>.Create(eN);
                // The full sequence counts when the base gives anything but false, so an
                // undetermined result already returns true; for the later tails only a definite
                // true counts. Example: results (unknown) give true, (false, false, true) give
                // true at the third step, and (false, unknown) give false.
                if(!baseFunction.Apply(cur.GetEnumerable()).IsFalse)
                    return true;
                // The walk then moves on to the tail, applying the base to each shorter remainder
                // until the list runs out.
                if(cur != null)
                    cur = cur.Tail;
                for(; cur!=null; cur = cur.Tail)
                {
                    if(baseFunction.Apply(cur.GetEnumerable()).IsTrue)
                        return true;
                }
                return false;
            };
            sP.SetGetterFunction(apply);
            VoidFunctor<object, PropertyChangedEventArgs<IEnumerable<T>, Bool3>, SimpleProperty<IEnumerable<T>, bool>> raiser = delegate(object sender, PropertyChangedEventArgs<IEnumerable<T>, Bool3> eA, SimpleProperty<IEnumerable<T>, bool> x)
            {
                x.RaiseEvent(null);
            };
            // EventHandlerHelper.Create is given raiser and sP; raiser raises a null-argument
            // change on the property it receives as x.
            VoidFunctor<object, PropertyChangedEventArgs<IEnumerable<T>, Bool3>> eH = EventHandlerHelper.Create(raiser, sP);
            sP.ChangedWrapper.SetConnectFunctors(delegate(object a) { baseProp.Changed += eH; }, delegate(object a) { baseProp.Changed -= eH; });
            return sP;
        }
    }
}
