using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    public partial class DispatchProperty<T, R>
    {
        /// <summary>
        /// Registers prop to forward its changes; if an equal property is registered already,
        /// prop is replaced by that one.
        /// </summary>
        private void RegisterWithProperty(ref IProperty<T, R> prop)
        {
            if (m_DispatchedProperties.IsIn(ref prop))
                return;
            m_DispatchedProperties.Add(prop);
            prop.Changed += RaiseEvent;
        }

        /// <summary>
        /// Drops every registration made by RegisterWithProperty.
        /// </summary>
        private void ReleaseProperties()
        {
            foreach (IProperty<T, R> prop in m_DispatchedProperties.ToArray())
                prop.Changed -= RaiseEvent;
            m_DispatchedProperties.Clear();
        }
    }
}
