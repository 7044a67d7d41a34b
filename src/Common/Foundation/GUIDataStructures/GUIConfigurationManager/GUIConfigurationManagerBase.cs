using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.Foundation.GUIInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace torneTec.Common.Foundation.GUIDataStructures.GUIConfigurationManager
{
    /// <summary>
    /// On the base of this class the IGUIConfigurationManager implementations
    /// are implemented.
    /// </summary>
    [ComVisible(false)]
    public abstract class GUIConfigurationManagerBase :
        IGUIConfigurationManager
    {
        #region Others

        /// <summary>
        /// A functor returning the functor to transform a relation value
        /// to string. This is similar to Localize. The value of relation
        /// "Caption" in the same way as the Localize function gets localized!
        /// If this functor is null, etc. the following functor is used:
        /// (v) =&gt; Localize(v, null, null, "Caption");
        /// </summary>
        public static Functor<string, Functor<object, string, string, string>> OneOfRelatedTypeValueToStringFunctorFunctor { private get; set; }

        // This is similar to Localize. The value of relation "Caption"
        // in the same way as the Localize function gets localized!
        private static Functor<object, string, string, string> GetOneOfRelatedTypeValueToStringFunctor(string relation)
        {
            // The static property is read once into a local, so the null check and the call both
            // see the same functor even if another caller sets the property in between.
            Functor<string, Functor<object, string, string, string>> vFF =
                OneOfRelatedTypeValueToStringFunctorFunctor;         
            Functor<object, string, string, string> r = null;
            if (vFF != null)
            {
                r = vFF(relation);
            }         

            // This fallback also covers a configured functor-functor that returns null for this
            // particular relation. Any relation without its own converter then gets localized
            // under the "Caption" relation.
            if (r == null)
            {
                r = (v, staticEnv, dynEnv) => 
                    (string)
                    Localization.Localize(
                        v, staticEnv, dynEnv, "Caption");                 
            }

            return r;
        }

        #endregion

        #region IGUIConfigurationManager  

        /// <summary>
        /// Get the IProperty{T,R} with unique hierarchical name "name"
        /// (name is a list of identifiers) and the arguments "args". The
        /// actual result might depend on the arguments.
        /// </summary>
        /// <typeparam name="T">The potential type of stored
        /// values (meaning actual values shall be subtypes).</typeparam>
        /// <typeparam name="R">The type of the handles used to
        /// describe the positions in the
        /// collection of potential actual values.</typeparam>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property</param>
        /// <returns>The IProperty{T,R} with hierarchical name "names"
        /// and arguments "args".</returns>
        public abstract IProperty<T, R> GetProperty1<T, R>(
           IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Get the IForest{T} with unique hierarchical name "name" (name is a list of
        /// identifiers) and the arguments "args". The actual result might depend
        /// on the arguments.
        /// </summary>
        /// <typeparam name="T">The potential type of labels (meaning 
        /// subtypes of T might also be actual labels.</typeparam>
        /// <param name="name">The identifier making the forest unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the forest</param>
        /// <returns>The IForest{T} with hierarchical name "names" and arguments
        /// "args".</returns>
        public abstract IForest<T> GetForest1<T>(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Convenient version of GetForest returning an empty list if no
        /// story has been registered.
        /// </summary>
        /// <param name="name">Name specifying the actual tree.</param>
        /// <returns>List of used roles.</returns>
        public abstract IEnumerable<string> GetHierarchyRoles<T>(
           IEnumerable<string> name /* D */); 

        /// <summary>
        /// Get the IForest{IColumn{T}} with unique hierarchical name
        /// "name" (name is a list of identifiers) and the arguments
        /// "args". The actual result might depend on the arguments.
        /// </summary>
        /// <typeparam name="T">The potential type of labels (meaning 
        /// subtypes of T might also be actual labels of the core data 
        /// structures.</typeparam>
        /// <param name="name">The identifier making the forest unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the forest</param>
        /// <returns>The IForest{IColumn{T}} with hierarchical name
        /// "names" and arguments "args".</returns>
        public abstract IForest<IColumn<T>> GetColumns1<T>(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Get the ISignalChain{T} with unique hierarchical name "name" (name 
        /// is a list of identifiers) and the arguments "args". The actual 
        /// result might depend on the arguments.
        /// </summary>
        /// <typeparam name="T">The potential type of labels (meaning 
        /// subtypes of T might also be actual labels.</typeparam>
        /// <param name="name">The identifier making the forest unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the forest</param>
        /// <returns>The ISignalChain^T with hierarchical name
        /// "names" and arguments "args".</returns>
        public abstract ISignalChain<T> GetSignalChain1<T>(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Get the settings adjuster executed after settings update
        /// from saved settings.
        /// </summary>
        /// <param name="name">The identifier making the settings adjuster unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the settings adjuster</param>
        /// <returns>The Functor{string, object, object} with hierarchical
        /// name "names" and arguments "args".</returns>
        public abstract Functor<string, object, object> GetSettingsAdjuster1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Get relation with unique hierarchical name
        /// "name" (name is a list of identifiers) and the arguments
        /// "args". The actual result might depend on the arguments.
        /// </summary>
        /// <param name="name">The identifier making the relation unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the forest</param>
        /// <returns>The IReadSet{NTuple{string}} with hierarchical name
        /// "names" and arguments "args".</returns>
        public abstract IReadSet<NTuple<string>> GetRelated1(
            string relation /* D */,
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Get object in general (relation or ...).
        /// </summary>
        /// <param name="mapName"></param>
        /// <param name="name"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public abstract object GetObject1(
            string mapName /* D */,
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Context menu.
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract Functor<object, ViewControllerEventArgs, ContextMenuStrip> GetContextMenuStripFunctor1(
           IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Get tooltip info. This must be the same, as the Get Caption functor
        /// used to localize other relations, types etc.
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract Functor<object, ViewControllerEventArgs, IToolTipInfo> GetToolTipInfoFunctor1(
           IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Click default action.
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetClickFunctor1(
           IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Double Click default action.
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetDoubleClickFunctor1(
           IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// DragDrop default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetDragDropFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// DragDrop default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetDragEnterFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);
        /// <summary>
        /// DragDrop default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetDragLeaveFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);
        /// <summary>
        /// DragDrop default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetDragOverFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);
        /// <summary>
        /// DragDrop default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetGiveFeedbackDragFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);
        /// <summary>
        /// DragDrop default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetQueryContinueDragFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);
        /// <summary>
        /// DragDrop default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetStartDragFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Key default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetKeyDownFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Key default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetKeyUpFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Key default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetKeyPressFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Mouse default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetMouseDownFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Mouse default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetMouseUpFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);

        /// <summary>
        /// Mouse default method
        /// </summary>
        /// <param name="name">The identifier making the property unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        public abstract VoidFunctor<object, ViewControllerEventArgs> GetMouseMoveFunctor1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */);
        #endregion

        #region IGUIConfigurationManager_Convenience      
        /// <summary>
        /// Convenient version. 
        /// Get the IProperty{T,R} with unique hierarchical name "name"
        /// (name is a list of identifiers) and the arguments "args". The
        /// actual result might depend on the arguments.
        /// </summary>
        /// <typeparam name="T">The potential type of stored
        /// values (meaning actual values shall be subtypes).</typeparam>
        /// <typeparam name="R">The type of the handles used to
        /// describe the positions in the
        /// collection of potential actual values.</typeparam>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.</param>
        /// <param name="names">The identifier making the property unique.</param>
        /// <returns>The IProperty{T, R} with hierarchical name "names"
        /// and arguments "args".</returns>
        public IProperty<T, R> GetProperty<T, R>(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            // The convenience overloads take args first so the name parts can follow as params.
            // The arguments are only reordered before being passed on.
            return GetProperty1<T, R>(names, args);
        }

        /// <summary>
        /// Convenient version. 
        /// Get the IForest{T} with unique hierarchical name "name" (name is 
        /// a list of identifiers) and the arguments "args". The actual result 
        /// might depend on the arguments.
        /// </summary>
        /// <typeparam name="T">The potential type of labels (meaning subtypes of T
        /// might also be actual labels).</typeparam>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the forest</param>
        /// <param name="names">The identifier making the forest unique.</param>
        /// <returns>The IForest{T} with hierarchical name "names" and arguments
        /// "args".</returns>
        public IForest<T> GetForest<T>(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetForest1<T>(names, args);
        }

        /// <summary>
        /// Convenient version. 
        /// Get the IForest{Column{T}}^ with unique hierarchical name "name" (name is 
        /// a list of identifiers) and the arguments "args". The actual result 
        /// might depend on the arguments.
        /// </summary>
        /// <typeparam name="T">The potential type of labels (meaning subtypes of T
        /// might also be actual labels).</typeparam>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the forest</param>
        /// <param name="names">The identifier making the forest unique.</param>
        /// <returns>The IForest{Column{T}} with hierarchical name "names" and arguments
        /// "args".</returns>
        public IForest<IColumn<T>> GetColumns<T>(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetColumns1<T>(names, args);
        }

        /// <summary>
        /// Gets the signal chain.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="args"></param>
        /// <param name="names"></param>
        /// <returns></returns>
        public ISignalChain<T> GetSignalChain<T>(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetSignalChain1<T>(names, args);
        }

        /// <summary>
        /// Convenient version.
        /// Get the settings adjuster executed after settings update
        /// from saved settings.
        /// </summary>
        /// <param name="name">The identifier making the settings adjuster unique.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the settings adjuster</param>
        /// <returns>The Functor{string, object, object} with hierarchical
        /// name "names" and arguments "args".</returns>
        public Functor<string, object, object> GetSettingsAdjuster(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetSettingsAdjuster1(names, args);
        }

        /// <summary>
        /// Convenient version of GetRelated.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="relation"></param>
        /// <param name="names"></param>
        /// <returns></returns>
        public IReadSet<NTuple<string>> GetRelated(
            string relation /* D */,
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetRelated1(relation, names, args);
        }

        /// <summary>
        /// Convenient version of GetOneOfRelatedType.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="relation"></param>
        /// <param name="nameFunctor"></param>
        /// <returns></returns>
        public virtual IType GetOneOfRelatedType1(
            string relation /* D */, 
            Functor<IEnumerable<string>> nameFunctor,
            IFunction<string, object> args /* D */)
        {
            // Both lambdas call nameFunctor and GetRelated1 each time they run, not when the type
            // is built. The returned IType therefore follows whatever the relation holds at query
            // time, and the hierarchical name can change between calls.
            SimpleType oneOfRelatedTypeFunctor = new SimpleType()
            {
                IsValueFunctor = v =>
                {
                    NTuple<string> vt = v as NTuple<string>;
                    // Only NTuple<string> values can be members. Any other object, null included,
                    // is reported as not a value of this type.
                    if (vt == null) return false; // No nTuple.
                    IEnumerable<string> names = nameFunctor();
                    IReadSet<NTuple<string>> rltn =
                        GetRelated1(relation, names, args);
                    // A name with no registered relation makes every value fail the membership
                    // test instead of throwing.
                    if (rltn == null) return false; // No relation.
                    return rltn.IsIn(vt); // Probably local.
                },
                ValuesFunctor = () =>
                {
                    IEnumerable<string> names = nameFunctor() /* D */;
                    // The relation is wrapped as an untyped enumerable so SimpleType can list it
                    // as plain objects. It is looked up again on every enumeration request.
                    return WrapTypelessEnumerable<object>.Create(
                        GetRelated1(relation, names, args));
                }
            };
            // The string conversion is chosen per relation name, so a configured
            // OneOfRelatedTypeValueToStringFunctorFunctor can render values of different relations
            // differently.
            oneOfRelatedTypeFunctor.SetValueToStringFunctor(
                GetOneOfRelatedTypeValueToStringFunctor(relation));
            return oneOfRelatedTypeFunctor;
        }

        /// <summary>
        /// Convenient version of GetOneOfRelatedType.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="relation"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public IType GetOneOfRelatedType1(
            string relation /* D */,
            IEnumerable<string> name /* D */,
            IFunction<string, object> args /* D */)
        {
            // The closure always returns the same name sequence it captured. This overload
            // therefore gives a fixed-name type on top of the lazy, functor-based overload.
            Functor<IEnumerable<string>> nameFunctor = () =>
            {
                return name;
            };
            // The lazy overload is virtual, so a derived class that overrides it also changes the
            // behaviour of both fixed-name overloads.
            return GetOneOfRelatedType1(relation, nameFunctor, args);
        }

        /// <summary>
        /// Convenient version of GetOneOfRelatedType.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="relation"></param>
        /// <param name="names"></param>
        /// <returns></returns>
        public IType GetOneOfRelatedType(
            string relation /* D */,
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetOneOfRelatedType1(relation, names, args);
        }

        /// <summary>
        /// GetObject
        /// </summary>
        /// <param name="name"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object GetObject1(
            IEnumerable<string> name /* D */, IFunction<string, object> args /* D */)
        {
            // The empty string selects the default map for GetObject1. Both GetObject overloads
            // without a map name rely on this.
            return GetObject1("", name, args);
        }
        /// <summary>
        /// GetObject
        /// </summary>
        /// <param name="args"></param>
        /// <param name="names"></param>
        /// <returns></returns>
        public object GetObject(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            // The params array is passed on as the hierarchical name, in the order given. Calling
            // with no names passes an empty array, not null.
            return GetObject1("", names, args);
        }
        
        /// <summary>
        /// GetObject
        /// </summary>
        /// <param name="mapName"></param>
        /// <param name="args"></param>
        /// <param name="names"></param>
        /// <returns></returns>
        public object GetObject(
            string mapName /* D */,
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetObject1(mapName, names, args);
        }     

        /// <summary>
        /// Convenient version of GetContextMenuStripFunctor
        /// </summary>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        /// <param name="names"></param>
        /// <returns></returns>
        public Functor<object, ViewControllerEventArgs, ContextMenuStrip> GetContextMenuStripFunctor(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetContextMenuStripFunctor1(names, args);
        }

        /// <summary>
        /// Convenient version of GetToolTipInfoFunctor
        /// </summary>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        /// <param name="names"></param>
        /// <returns></returns>
        public Functor<object, ViewControllerEventArgs, IToolTipInfo> GetToolTipInfoFunctor(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetToolTipInfoFunctor1(names, args);
        }

        /// <summary>
        /// Convenient version of GetClickFunctor
        /// </summary>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        /// <param name="names"></param>
        /// <returns></returns>
        public VoidFunctor<object, ViewControllerEventArgs> GetClickFunctor(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetClickFunctor1(names, args);
        }

        /// <summary>
        /// Convenient version of GetDoubleClickFunctor
        /// </summary>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        /// <param name="names"></param>
        /// <returns></returns>
        public VoidFunctor<object, ViewControllerEventArgs> GetDoubleClickFunctor(
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            return GetDoubleClickFunctor1(names, args);
        }

        #endregion

        #region IViewControllerDefaultQuery

        /// <summary>
        /// Get the IViewController. 
        /// </summary>
        public virtual IViewController GetViewController1(
            IEnumerable<string> name /* D */,
            IFunction<string, object> args /* D */)
        {
            // This base version always builds a controller, even when all four functors are null.
            // In SetViewControllers1 it therefore always replaces the existing ViewController
            // unless a derived class returns null here.
            return new SimpleViewController()
            {
                ClickFunctor = GetClickFunctor1(name, args),
                ContextMenuFunctor = GetContextMenuStripFunctor1(name, args),
                DoubleClickFunctor = GetDoubleClickFunctor1(name, args),
                ToolTipFunctor = GetToolTipInfoFunctor1(name, args)
            };
        }

        /// <summary>
        /// Get the IViewControllerDragDrop.
        /// </summary>
        public virtual IViewControllerDragDrop GetViewControllerDragDrop1(
            IEnumerable<string> name /* D */,
            IFunction<string, object> args /* D */)
        {
            // Like GetViewController1, this always returns a new object, so any existing
            // drag-and-drop controller is overwritten. That holds even when every drag functor is
            // null.
            return new SimpleViewControllerDragDrop()
            {
                DragDropFunctor = GetDragDropFunctor1(name, args),
                DragEnterFunctor = GetDragEnterFunctor1(name, args),
                DragLeaveFunctor = GetDragLeaveFunctor1(name, args),
                DragOverFunctor = GetDragOverFunctor1(name, args),
                GiveFeedbackDragFunctor = GetGiveFeedbackDragFunctor1(name, args),
                QueryContinueDragFunctor = GetQueryContinueDragFunctor1(name, args),
                StartDragFunctor = GetStartDragFunctor1(name, args)
            };
        }

        /// <summary>
        /// Get the IViewControllerKey.
        /// </summary>
        public virtual IViewControllerKey GetViewControllerKey1(
            IEnumerable<string> name /* D */,
            IFunction<string, object> args /* D */)
        {
            // This always returns an instance as well, so the existing key controller is replaced
            // even if no key handler is configured.
            return new SimpleViewControllerKey()
            {
                KeyDownFunctor = GetKeyDownFunctor1(name, args),
                KeyUpFunctor = GetKeyUpFunctor1(name, args),
                KeyPressFunctor = GetKeyPressFunctor1(name, args)
            };
        }

        /// <summary>
        /// Get the IViewControllerMouse.
        /// </summary>
        public virtual IViewControllerMouse GetViewControllerMouse1(
            IEnumerable<string> name /* D */,
            IFunction<string, object> args /* D */)
        {
            VoidFunctor<object, ViewControllerEventArgs> md =
                GetMouseDownFunctor1(name, args);
            VoidFunctor<object, ViewControllerEventArgs> mu =
                GetMouseUpFunctor1(name, args);
            VoidFunctor<object, ViewControllerEventArgs> mm =
                GetMouseMoveFunctor1(name, args);

            // Returning null when no mouse handler is configured lets SetViewControllers1 keep the
            // mouse controller the visualization already has, instead of replacing it with an
            // empty one.
            if (md == null && mu == null && mm == null) return null;

            return new SimpleViewControllerMouse()
            {
                MouseDownFunctor = md,
                MouseUpFunctor = mu,
                MouseMoveFunctor = mm
            };
        }

        /// <summary>
        /// The new controller wins whenever it is non-null. A null result falls back to the current
        /// value, which may itself be null.
        /// </summary>
        private VCT Choose<VCT>(VCT v, VCT defaultValue) 
        {
            if (v != null) return v;
            return defaultValue;
        }
        /// <summary>
        /// Set all view controls available in the optional interfaces.
        /// </summary>
        public virtual void SetViewControllers1(
            IViewControllerVisualization vCV,
            IEnumerable<string> name /* D */,
            IFunction<string, object> args /* D */)
        {
            // A null visualization is ignored. No lookups are made for it at all.
            if (vCV == null) return;

            // Each of the four controllers is looked up and assigned independently. A lookup that
            // yields null leaves that one property unchanged, while the others are still replaced.
            vCV.ViewController = Choose<IViewController>(
                GetViewController1(name, args), vCV.ViewController);

            vCV.ViewControllerDragDrop = Choose<IViewControllerDragDrop>(
                GetViewControllerDragDrop1(name, args), vCV.ViewControllerDragDrop);

            vCV.ViewControllerKey = Choose<IViewControllerKey>(
                GetViewControllerKey1(name, args), vCV.ViewControllerKey);

            // Only the mouse controller can come back as null from the base implementation. This
            // is why the convenience overload notes that ViewControllerMouse may stay null.
            vCV.ViewControllerMouse = Choose<IViewControllerMouse>(
                GetViewControllerMouse1(name, args), vCV.ViewControllerMouse);
        }
        #endregion

        #region IViewControllerDefaultQuery_Convenience
        /// <summary>
        /// Convenient version of SetViewControllers1. ViewControllerMouse may be null.
        /// </summary>
        /// <param name="vCV">The visualization to set the view controllers of.</param>
        /// <param name="args">The arguments ("named tuple") for the potential
        /// access of the property.
        /// settings for the invocation.</param>
        /// <param name="names"></param>
        public void SetViewControllers(
            IViewControllerVisualization vCV,
            IFunction<string, object> args /* D */,
            params string[] names)
        {
            // This forwards with the params array as the name, under the same null and replacement
            // rules as SetViewControllers1.
            SetViewControllers1(vCV, names, args);
        }
        #endregion

        #region SimpleInterpreter.ISimpleInterpreterInitializer

        /// <summary>
        /// Register standard instepreter functions and classes.
        /// </summary>
        /// <param name="sI">The SimpleInterpreter instance to register the commands.</param>
        public virtual void RegisterStandardInterpreterCommands(
            SimpleInterpreter sI,
            Functor<string, string> nC /* D */)
        {
            // Command names are passed through nC before registration, so the name visible in
            // scripts is whatever nC makes of the given base name.
            sI.AddInterpreterFunctor(
                nC("ConfigurationManagerGetObject"), // name 
                GetObjectDocumentedCommand());
            sI.AddInterpreterFunctor(
                nC("ConfigurationManagerGetRelated"), // name 
                GetRelatedDocumentedCommand());
        }

        /// <summary>
        /// A typed variant of RegisterStandardInterpreterCommands.
        /// </summary>
        /// <param name="sI">The SimpleInterpreter instance to register the commands.</param>
        public virtual void RegisterTypedStandardInterpreterCommands<T>(
            SimpleInterpreter sI,
            Functor<string, string> nC /* D */)
        {
            // The forest command is bound to one label type T. Registering it for a second T
            // through the same nC gives the same command name again.
            sI.AddInterpreterFunctor(
                nC("ConfigurationManagerGetForest"), // name 
                GetIForestDocumentedCommand<T>(sI));
        }

        /// <summary>
        /// A typed variant of RegisterStandardInterpreterCommands.
        /// </summary>
        /// <param name="sI">The SimpleInterpreter instance to register the commands.</param>
        public virtual void RegisterTypedStandardInterpreterCommands<T, R>(
            SimpleInterpreter sI,
            Functor<string, string> nC /* D */)
        {
            // The property command is bound to one pair of T and R, under the same naming rule as
            // the forest command.
            sI.AddInterpreterFunctor(
                 nC("ConfigurationManagerGetProperty"), // name 
                 GetIPropertyDocumentedCommand<T, R>(sI));
        }
        #endregion

        #region Interpreter Fragments

        /// <summary>
        /// Create a list of strings from a string.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected IEnumerable<string> SplitString(string s)
        {
            // Splitting is on ',' only, with no trimming and no removal of empty entries. For
            // example, "A, B,,C" yields "A", " B", "" and "C", four name parts.
            return s.Split(new char[] { ',' });
        }

        /// <summary>
        /// Get an object as a string object. This method helps
        /// in the GetIProperty methods in specific realizations.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected string GetAsString(object obj)
        {
            // A null object throws here, so an IdName child that interprets to null raises an
            // exception.
            return obj.ToString();
        }

        /// <summary>
        /// Add default arguments.
        /// </summary>
        /// <param name="dC">The DocumentedCommand to add the attributes.</param>
        protected void AddDefaultArguments(DocumentedCommand dC)
        {
            // Names can be given as a comma-separated attribute or as IdName child roles.
            // GetNameFromChild appends the children to the list read from the attribute.
            dC.AddAttribute<IList<string>>(
                "Names", "Sequence of strings separated by ',' specifying "
                + "the hierarchical name", null);
            dC.AddRole<IList<string>>(
                "IdName", "Sequence of strings specifying "
                + "the hierarchical name", null);
        }

        /// <summary>
        /// A typed variant of AddDefaultArguments
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dC">The DocumentedCommand to add the attributes.</param>
        protected void AddDefaultArguments1<T>(DocumentedCommand dC)
        {
            // Constant, TypedFunctor and Functor are the alternative roles for supplying a value
            // of T. Only Functor is checked at run time for returning a T, since it is typed as
            // object.
            dC.AddRole<T>("Constant",
                "Constant value of type " +
                typeof(T).ToString(), null);
            dC.AddRole<Functor<IFunction<string, object>,
                T>>("TypedFunctor",
                "Typed functor to set", null);
            dC.AddRole<Functor<IFunction<string, object>,
                   object>>("Functor",
                "Functor to set (must actually return instance of type " +
                typeof(T)?.ToString() + ")", null);
        }

        /// <summary>
        /// Get list of strings from node attributes.
        /// </summary>
        /// <param name="node">The XmlNode containing the attributes.</param>
        /// <param name="sI">The SimpleInterpreter instance.</param>
        /// <returns></returns>
        protected IList<string> GetNamesFromAttributes(
            XmlNode node, SimpleInterpreter sI)
        {
            List<string> l = new List<string>();
            // A missing Names attribute reads as "", which yields an empty list. This guard keeps
            // Split from turning "" into a single empty name part.
            string s = sI.GetStringAttribute(node, "Names", "");
            if (string.IsNullOrEmpty(s)) return l;
            l.AddRange(SplitString(s));
            return l;
        }

        /// <summary>
        /// Handle 'IdName' child nodes.
        /// </summary>
        /// <param name="node">The child node to handle.</param>
        /// <param name="sI">The SimpleInterpreter instance.</param>
        /// <param name="l">The List of strings to put values from children to.</param>
        protected bool GetNameFromChild(XmlNode node,
            SimpleInterpreter sI, IList<string> l)
        {
            // The return value tells the caller whether the child was consumed as a name part.
            // Children with any other role are left to the caller.
            if (sI.GetRoleAttribute(node) == "IdName")
            {
                // The child is interpreted only after its role is confirmed, and its result is
                // added as one name part after those already in the list.
                l.Add(GetAsString(sI.Interpret(node)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// A Getter.
        /// </summary>
        /// <typeparam name="T">The value type tobe provided.</typeparam>
        /// <param name="sI">The SimpleInterpreter instance.</param>
        /// <param name="node">The XmlNode containing Attributes and 
        /// child elements.</param>
        /// <param name="getter"> The functor returning the requested
        /// value. Typically the getter method of the IGUIConfigurationManager.
        /// </param>
        /// <returns></returns>
        private T GetValue<T>(SimpleInterpreter sI,
            XmlNode node,
            Functor<IEnumerable<string>, IFunction<string, object>, T> getter)
        {
            // The hierarchical name comes only from the Names attribute. IdName children are not
            // accepted here and fall into the error branch below.
            IList<string> l = GetNamesFromAttributes(node, sI);

            ExtendedDictionary<string, object> eD = new ExtendedDictionary<string, object>();
            IFunction<string, object> args = null;

            foreach (XmlNode n in node.ChildNodes)
            {
                // Each child is interpreted before its role is checked. Any side effects of a
                // child with an unexpected role happen before the error is reported.
                object o = sI.Interpret(n);
                if (sI.GetRoleAttribute(n) == "Args")
                {
                    // With several Args children, the last one wins.
                    args = sI.ConvertToIFunction<string, object>(n, o);
                }
                else
                {
                    sI.Steerer.Error("GetValue<T>: Unexpected child role",
                        sI.GetRoleAttribute(n), n);
                }
            }

            // The lookups see args through the dictionary's default function. When no Args child
            // is present, that default is null.
            eD.DefaultFunction = args;

            return getter(l, eD);
        }

        private DocumentedCommand GetGetDocumentedCommand<T>(SimpleInterpreter sI,
            string shortDesc,
            Functor<IEnumerable<string>, IFunction<string, object>, T> getter)
        {
            // GetValue and this command share the same role names, Names and Args. Renaming one
            // side breaks the match with the other.
            DocumentedCommand dC = new DocumentedCommand(shortDesc);
            dC.AddAttribute<string>("Names", "Comma separated list of strings specifying the name", null);

            dC.AddRole<IFunction<string, object>>(
                "Args", "Args provided for calculation of result", null);
            dC.SetReturn<object>("Object associated with Names and Args", null);

            // Every command built here is listed under the "GUIConfiguration" index of the
            // interpreter documentation.
            dC.AddIndex("GUIConfiguration");

            dC.SetFullCommandFunctor((sI1, node) =>
            {
                // The interpreter handed to the functor at run time is used, not the sI given when
                // the command was built.
                return GetValue(sI1, node, getter);
            });

            return dC;
        }

        /// <summary>
        /// GetObject
        /// </summary>
        /// <returns></returns>
        private DocumentedCommand GetObjectDocumentedCommand()
        {
            DocumentedCommand dC = new DocumentedCommand(
                   "Get object from IGUIConfigurationManager for MapName, Names and Args");

            dC.AddArgument<string>("MapName",
                "Name of map to access (default is \"\")", null);
            dC.AddAttribute<string>("Names", "Comma separated list of strings specifying the name", null);

            dC.AddRole<IFunction<string, object>>(
                "Args", "Args provided for calculation of result", null);
            dC.SetReturn<object>("Object associated with Names and Args", null);

            dC.AddIndex("GUIConfiguration");

            dC.SetFullCommandFunctor((sI, node) =>
            {
                // A MapName child processed later overrides the attribute, and among several
                // MapName children the last one wins. An absent attribute means the map named "".
                string mN = sI.GetStringAttribute(node, "MapName", "");
                IList<string> l = GetNamesFromAttributes(node, sI);

                ExtendedDictionary<string, object> eD = new ExtendedDictionary<string, object>();
                IFunction<string, object> args = null;

                // Children are processed in document order, so the final map name and args depend
                // on that order.
                foreach (XmlNode n in node.ChildNodes)
                {
                    object o = sI.Interpret(n);
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "MapName":
                            mN = sI.ConvertToString(o);
                            break;
                        case "Args":
                            args = sI.ConvertToIFunction<string, object>(n, o);
                            break;
                        default:
                            sI.Steerer.Error("GetObject: Unexpected child role",
                                sI.GetRoleAttribute(n), n);
                            break;
                    }
                }

                eD.DefaultFunction = args;

                // The names list holds only the parts from the Names attribute.
                return GetObject1(mN, l, eD);
            });

            return dC;
        }

        /// <summary>
        /// GetRelated
        /// </summary>
        /// <returns></returns>
        private DocumentedCommand GetRelatedDocumentedCommand()
        {
            DocumentedCommand dC = new DocumentedCommand(
                   "Get object from IGUIConfigurationManager for MapName, Names and Args");

            dC.AddArgument<string>("RelationName",
                "Name of relation to access (default is \"\")", null);
            dC.AddAttribute<string>("Names", "Comma separated list of strings specifying the name", null);

            dC.AddRole<IFunction<string, object>>(
                "Args", "Args provided for calculation of result", null);
            dC.SetReturn<object>("Object associated with Names and Args", null);

            dC.AddIndex("GUIConfiguration");

            dC.SetFullCommandFunctor((sI, node) =>
            {
                // As with MapName, a RelationName child overrides the attribute, and the last such
                // child wins. Without either, the relation name is the empty string.
                string relation = sI.GetStringAttribute(node, "RelationName", string.Empty);
                IList<string> l = GetNamesFromAttributes(node, sI);

                ExtendedDictionary<string, object> eD = new ExtendedDictionary<string, object>();
                IFunction<string, object> args = null;

                foreach (XmlNode n in node.ChildNodes)
                {
                    object o = sI.Interpret(n);
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RelationName":
                            relation = sI.ConvertToString(o);
                            break;
                        case "Args":
                            args = sI.ConvertToIFunction<string, object>(n, o);
                            break;
                        default:
                            sI.Steerer.Error("GetRelated: Unexpected child role",
                                sI.GetRoleAttribute(n), n);
                            break;
                    }
                }

                eD.DefaultFunction = args;

                // The relation is looked up with the names read from the Names attribute only.
                return GetRelated1(relation, l, eD);
            });

            return dC;
        }

        /// <summary>
        /// Get document command for list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private DocumentedCommand GetIForestDocumentedCommand<T>(
            SimpleInterpreter sI)
        {
            // GetForest1<T> is passed as a method group, so the command calls the derived class's
            // implementation with the names and argument dictionary built by GetValue.
            return GetGetDocumentedCommand<IForest<T>>(sI,
                   "Get IForest[T] from IGUIConfigurationManager for Names and Args",
                   GetForest1<T>);
        }

        /// <summary>
        /// Get document command for IProperty.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="R"></typeparam>
        /// <returns></returns>
        private DocumentedCommand GetIPropertyDocumentedCommand<T, R>(
            SimpleInterpreter sI)
        {
            // GetProperty1<T, R> is passed in the same way, bound to the T and R the command was
            // registered with.
            return GetGetDocumentedCommand<IProperty<T, R>>(sI,
                   "Get IProperty[T, R] from IGUIConfigurationManager for Names and Args",
                   GetProperty1<T, R>);
        }

        #endregion
    }
}
