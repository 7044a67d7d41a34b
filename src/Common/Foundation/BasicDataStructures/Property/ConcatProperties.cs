using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
   public partial class ConcatProperties<T, M, R>
   {
      /// <summary>
      /// Sets the inner property (T -> M); its getter becomes the inner function. While this
      /// property has listeners, the change handler moves from the old to the new property.
      /// </summary>
      public void SetInnerProperty(IProperty<T, M> prop)
      {
         bool connected = ChangedWrapper.HasEventHandlers;
         if (connected && m_InnerProperty != null) m_InnerProperty.Changed -= GetInnerEventHandler();
         ReplaceAndReferenceCount(ref m_InnerProperty, prop);
         ReplaceAndReferenceCount(ref m_InnerFunction, prop != null ? prop.GetterFunction : null);
         if (connected && m_InnerProperty != null) m_InnerProperty.Changed += GetInnerEventHandler();
      }

      /// <summary>
      /// Sets the outer property (M -> R); its getter becomes the outer function.
      /// </summary>
      public void SetOuterProperty(IProperty<M, R> prop)
      {
         bool connected = ChangedWrapper.HasEventHandlers;
         if (connected && m_OuterProperty != null) m_OuterProperty.Changed -= GetOuterEventHandler();
         ReplaceAndReferenceCount(ref m_OuterProperty, prop);
         ReplaceAndReferenceCount(ref m_OuterFunction, prop != null ? prop.GetterFunction : null);
         if (connected && m_OuterProperty != null) m_OuterProperty.Changed += GetOuterEventHandler();
      }
   }
}
