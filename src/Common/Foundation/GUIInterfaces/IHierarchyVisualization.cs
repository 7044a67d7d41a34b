using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures;
using System.Windows.Forms;


namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// Binds a tree of T items to a view. Setting Forest has no getter, so the tree can only be
    /// read back through LevelledForest.
    /// </summary>
    [ComVisible(false)]
    public interface IHierarchyVisualization<T>
    {
        /// <summary>
        /// Takes an ordered forest, so sibling order is kept in the view.
        /// </summary>
        void SetSeqForest(ISeqForest<T> forest);
        ILevelledForest<T> LevelledForest { get; set; }
        IForest<T> Forest { set; }
        /// <summary>
        /// Assignment of T to all elements of the level the element is at; if those are not visible they are selected anyway
        /// used for current hierarchy browser in link editor of variant management;
        /// default is always false;
        /// At least one Roots of the underlying forest must become true to make the control expanded;
        /// if for all Roots the functor becomes false all All Roots of all levels up to the current one which are not visible are expanded
        /// so that there is at least one branch from the root to the current level that is expanded
        /// </summary>
        Functor<Pair<int, T>, bool> InitiallyExpanded { get; set; }
        
        /// <summary>
        /// Helper used to set the InitiallyExpanded as function without parameters
        /// </summary>
        void SetInitiallyExpanded(Functor<T, bool> f);
    }
}
