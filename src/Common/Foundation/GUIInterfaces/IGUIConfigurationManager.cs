/*
 * Looks up configured GUI pieces by a name made of several strings plus an argument map from
 * string to object. The pieces include properties, forests, columns, signal chains, settings
 * adjusters, sets of related names, types, plain objects, event functors and whole view
 * controllers. Many lookups come in pairs. The form ending in 1 takes the name as an
 * IEnumerable<string>. The form without it takes the argument map first and the name parts as a
 * params array. SetViewControllers1 and SetViewControllers work the other way round: they fill an
 * IViewControllerVisualization instead of returning a piece.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Windows.Forms;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IGUIConfigurationManager
    {
        /// <summary>
        /// The generic arguments come from the caller, so each lookup must state the key and value
        /// types it expects of the property.
        /// </summary>
        IProperty<T, R> GetProperty1<T, R>(IEnumerable<string> name, IFunction<string, object> args);
        /// <summary>
        /// The argument map comes before the names because a params array must be the last
        /// parameter. This is what lets callers list the name parts inline.
        /// </summary>
        IProperty<T, R> GetProperty<T, R>(IFunction<string, object> args, params string[] names);
        IForest<T> GetForest1<T>(IEnumerable<string> name, IFunction<string, object> args);
        IForest<T> GetForest<T>(IFunction<string, object> args, params string[] names);
        /// <summary>
        /// Columns come back as a forest of IColumn&lt;T&gt;, so column definitions are arranged as
        /// a hierarchy rather than a flat list.
        /// </summary>
        IForest<IColumn<T>> GetColumns1<T>(IEnumerable<string> name, IFunction<string, object> args);
        IForest<IColumn<T>> GetColumns<T>(IFunction<string, object> args, params string[] names);
        ISignalChain<T> GetSignalChain1<T>(IEnumerable<string> name, IFunction<string, object> args);
        ISignalChain<T> GetSignalChain<T>(IFunction<string, object> args, params string[] names);
        Functor<string, object, object> GetSettingsAdjuster1(IEnumerable<string> name, IFunction<string, object> args);
        Functor<string, object, object> GetSettingsAdjuster(IFunction<string, object> args, params string[] names);
        /// <summary>
        /// The extra relation string is part of the lookup beside the name. The result is a set of
        /// NTuple&lt;string&gt; entries.
        /// </summary>
        IReadSet<NTuple<string>> GetRelated1(string relation, IEnumerable<string> name, IFunction<string, object> args);
        IReadSet<NTuple<string>> GetRelated(string relation, IFunction<string, object> args, params string[] names);
        /// <summary>
        /// Unlike its neighbours this method takes no argument map. Its only input besides the name
        /// is the type parameter T.
        /// </summary>
        IEnumerable<string> GetHierarchyRoles<T>(IEnumerable<string> name);
        /// <summary>
        /// This overload receives the name through a functor rather than as a ready sequence.
        /// </summary>
        IType GetOneOfRelatedType1(string relation, Functor<IEnumerable<string>> nameFunctor, IFunction<string, object> args);
        IType GetOneOfRelatedType1(string relation, IEnumerable<string> name, IFunction<string, object> args);
        IType GetOneOfRelatedType(string relation, IFunction<string, object> args, params string[] names);
        object GetObject1(IEnumerable<string> name, IFunction<string, object> args);
        object GetObject(IFunction<string, object> args, params string[] names);
        /// <summary>
        /// The mapName overloads add a leading string to the lookup alongside the usual name and
        /// argument map.
        /// </summary>
        object GetObject1(string mapName, IEnumerable<string> name, IFunction<string, object> args);
        object GetObject(string mapName, IFunction<string, object> args, params string[] names);
        /// <summary>
        /// Returns a functor from a sender and ViewControllerEventArgs to a ContextMenuStrip. It
        /// has the same shape as IViewController.ContextMenu, as the tooltip, click and
        /// double-click functors below have with their IViewController counterparts.
        /// </summary>
        Functor<object, ViewControllerEventArgs, ContextMenuStrip> GetContextMenuStripFunctor1(
                IEnumerable<string> name, IFunction<string, object> args);
        Functor<object, ViewControllerEventArgs, ContextMenuStrip> GetContextMenuStripFunctor(
                IFunction<string, object> args, params string[] names);
        Functor<object, ViewControllerEventArgs, IToolTipInfo> GetToolTipInfoFunctor1(
                IEnumerable<string> name, IFunction<string, object> args);
        Functor<object, ViewControllerEventArgs, IToolTipInfo> GetToolTipInfoFunctor(
                IFunction<string, object> args, params string[] names);

        VoidFunctor<object, ViewControllerEventArgs> GetClickFunctor1(
                IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetClickFunctor(
                IFunction<string, object> args, params string[] names);
        VoidFunctor<object, ViewControllerEventArgs> GetDoubleClickFunctor1(
                IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetDoubleClickFunctor(
                IFunction<string, object> args, params string[] names);

        /// <summary>
        /// Whole view controllers exist only in the 1 form, so the name has to be passed as a
        /// sequence.
        /// </summary>
        IViewController GetViewController1(
                IEnumerable<string> name, IFunction<string, object> args);


        /// <summary>
        /// The seven drag functors correspond one-to-one to the methods of IViewControllerDragDrop
        /// and share their sender and event-args signature.
        /// </summary>
        VoidFunctor<object, ViewControllerEventArgs> GetDragDropFunctor1(
            IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetDragEnterFunctor1(
            IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetDragLeaveFunctor1(
            IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetDragOverFunctor1(
            IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetGiveFeedbackDragFunctor1(
            IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetQueryContinueDragFunctor1(
            IEnumerable<string> name, IFunction<string, object> args);
        VoidFunctor<object, ViewControllerEventArgs> GetStartDragFunctor1(
            IEnumerable<string> name, IFunction<string, object> args);


        IViewControllerDragDrop GetViewControllerDragDrop1(
                IEnumerable<string> name, IFunction<string, object> args);

        IViewControllerKey GetViewControllerKey1(
                IEnumerable<string> name, IFunction<string, object> args);

        IViewControllerMouse GetViewControllerMouse1(
                IEnumerable<string> name, IFunction<string, object> args);

        /// <summary>
        /// Writes into the controller slots of the given visualization instead of returning
        /// controllers. It relies on the setters that IViewControllerVisualization adds to the
        /// provider properties.
        /// </summary>
        void SetViewControllers1(IViewControllerVisualization vCV, IEnumerable<string> name, IFunction<string, object> args);
        void SetViewControllers(IViewControllerVisualization vCV,IFunction<string, object> args, params string[] names);

    }
}
