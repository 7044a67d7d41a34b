/*
 * Subscribes to an exposed property's Changed event and keeps the handler, keyed by that property,
 * in eventHandlerDict. The dictionary holds exactly the delegate that was subscribed, which is
 * needed later to unsubscribe it.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.GenericObject
{
    using System;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    public partial class PropertyBasedGenericObject<T, R>
    {
        /// <summary>
        /// Listens to an exposed property; the handler holds this object only weakly.
        /// </summary>
        private void DoExpose(IProperty<T, R> prop)
        {
            VoidFunctor<Object, PropertyChangedEventArgs<T, R>> handler =
                EventHandlerHelper.Create<Object, PropertyChangedEventArgs<T, R>, PropertyBasedGenericObject<T, R>>(PropertyChangedEventHandler, this);
            // The stored delegate is the very one passed to +=, so DoUnExpose can remove it with
            // -=.
            this.eventHandlerDict.Set(prop, handler);
            prop.Changed += handler;
        }

        /// <summary>
        /// Does nothing for a property that is not in the dictionary, so a repeated unexpose is
        /// harmless.
        /// </summary>
        private void DoUnExpose(IProperty<T, R> prop)
        {
            VoidFunctor<Object, PropertyChangedEventArgs<T, R>> handler;
            if (this.eventHandlerDict.TryGetValue(prop, out handler))
            {
                prop.Changed -= handler;
                this.eventHandlerDict.Remove(prop);
            }
        }
    }
}
