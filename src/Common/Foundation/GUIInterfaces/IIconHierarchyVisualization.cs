/*
 * Sets the type icon and the state icon of a hierarchy view. Each icon is a property keyed by a
 * Pair of an int and an element.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IIconHierarchyVisualization<T>
    {
        IProperty<Pair<int, T>, object> TypeIcon { get; set; }
        /// <summary>
        /// Each Simple setter takes an icon source keyed by T alone, without the int half of the
        /// Pair. Three overloads accept a property, a function or a functor, and the state icon has
        /// the same three.
        /// </summary>
        void SetTypeIconSimple(IProperty<T, object> prop);
        void SetTypeIconSimple(IFunction<T, object> f);
        void SetTypeIconSimple(Functor<T, object> f);
        IProperty<Pair<int, T>, object> StateIcon { get; set; }
        void SetStateIconSimple(IProperty<T, object> prop);
        void SetStateIconSimple(IFunction<T, object> f);
        void SetStateIconSimple(Functor<T, object> f);
    }

}
