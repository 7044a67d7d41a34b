/*
 * Adds two XML-driven set commands to a SimpleInterpreter: one builds a new Set<T>, the other
 * changes an existing IChangeSet<T>. Each command is a DocumentedCommand whose declared roles
 * describe the expected child nodes. Its full command functor walks the node's children, switches
 * on each child's role and converts the child with helpers from
 * SimpleInterpreterGenericCommandBase<T>. All children are collected first, and the set is built
 * or changed only after the loop. So the fixed order of operations in the code, not the order of
 * child nodes in the XML, decides the result. Children whose role matches no case are ignored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Interfaces = torneTec.Common.Foundation.BasicDataStructureInterfaces;
using Collections = torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Provides <see cref="SimpleInterpreter"/> commands for creating and manipulating sets
    /// <para>
    /// <list type="bullet">
    /// <item>
    /// <term>Dependencies</term>
    /// <description>none</description>
    /// </item>
    /// <item>
    /// <term>Thread safety</term>
    /// <description>refer to instance methods</description>
    /// </item>
    /// <item>
    /// <term>Exception safety</term>
    /// <description>refer to instance methods</description>
    /// </item>
    /// </list>
    /// </para>
    /// </summary>
    /// <typeparam name="T">Element type of the sets</typeparam>
    [ComVisible(false)]
    public class SetCommands<T> : SimpleInterpreterGenericCommandBase<T>
    {
        #region public methods
        /// <summary>
        /// Static method, which adds the commands of this class to the provided <see cref="SimpleInterpreter"/>
        /// <para>
        /// <list type="bullet">
        /// <item>
        /// <term>In</term>
        /// <description><paramref name="sI"/> must not be <c>null</c>.</description>
        /// </item>
        /// </list>
        /// </para>
        /// </summary>
        /// <param name="sI">The <see cref="SimpleInterpreter"/> instance, to which the commands should be added</param>
        public static void AddCommands( string dynEnv,
                                                                                           SimpleInterpreter sI,
                                                                                           Interfaces.Functor<string, string> nameTranslatorFunctor)
        {
            (new SetCommands<T>(dynEnv, sI) { NameTranslator = nameTranslatorFunctor }).AddCommands(sI);
        }
        #endregion

        #region constructors
        /// <summary>
        /// Constructor 
        /// <para>
        /// <list type="bullet">
        /// <item>
        /// <term>In</term>
        /// <description><paramref name="sI"/> must not be <c>null</c>.</description>
        /// </item>
        /// </list>
        /// </para>
        /// </summary>
        /// <param name="sI">The <see cref="SimpleInterpreter"/> instance, to which the commands should be added</param>
        public SetCommands( string dynEnv, SimpleInterpreter sI)
            :base(dynEnv, sI)
        {
        }
        #endregion

        #region public instance methods
        /// <summary>
        /// Adds the commands to <paramref name="sI"/>
        /// </summary>
        /// <param name="sI">The <see cref="SimpleInterpreter"/> instance, to which the commands should be added</param>
        public void AddCommands(SimpleInterpreter sI)
        {
            // Both commands are registered through the inherited AddCommand, under the base names
            // "CreateSet" and "ManipulateSet".
            AddCommand(sI, "CreateSet", GetCreateSetDocumentedCommand());
            AddCommand(sI, "ManipulateSet", GetManipulateSetDocumentedCommand());
        }

        /// <summary>
        /// Returns the documented command for creating an instance of a <see cref="Collections.Set{T}"/>
        /// </summary>
        public DocumentedCommand GetCreateSetDocumentedCommand()
        {
            DocumentedCommand rV = new DocumentedCommand($"Create Set instance");
            // The role names declared here only document the command. They must stay identical to
            // the case labels in the functor below, because that switch is what actually reads the
            // children.
            rV.AddRole<System.Collections.Generic.IEqualityComparer<T>>("EqualityComparer", $"IEqualityComparer to use for set instance (if not specified default instance is used)");
            rV.AddMultiRole<System.Collections.Generic.IEnumerable<T>>("Elements", $"Sequence of elements to add to initial set instance");
            rV.AddMultiRole<T>("Element", $"Element to add to initial set instance");
            rV.SetReturn<Collections.Set<T>>("New set instance containing specified elements");
            rV.AddIndex("Set", "Creation");
            rV.SetFullCommandFunctor(
                (SimpleInterpreter sI, System.Xml.XmlNode node) =>
                {
                    // This stays null unless an EqualityComparer child is present. If several are
                    // given, the last one wins, since each assignment overwrites the one before.
                    System.Collections.Generic.IEqualityComparer<T> equalityComparer = null;
                    List<T> elements = new List<T>();
                    List<IEnumerable<T>> iEnumerables = new List<IEnumerable<T>>();
                    string role;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // GetRole is the inherited helper. The manipulate command below calls
                        // sI.GetRoleAttribute directly instead.
                        role = GetRole(sI, child);
                        switch(role)
                        {
                            case "EqualityComparer":
                                equalityComparer = GetIEqualityComparer(sI, child);
                                break;
                            case "Elements":
                                // A child that yields no sequence is dropped here. The continue
                                // moves on to the next child node rather than adding a null entry
                                // to iEnumerables.
                                var iEnumerable = GetIEnumerable(sI, child);
                                if (iEnumerable == null)
                                    continue;
                                iEnumerables.Add(iEnumerable);
                                break;
                            case "Element":
                                // Single elements are collected without a null check, unlike the
                                // Elements sequences above.
                                elements.Add(GetTypedValue(sI, child));
                                break;
                        }
                    }
                    // Single Element values are added before any Elements sequence, whatever their
                    // order in the XML. For children Elements [1,2] followed by Element 3, the set
                    // first receives 3 and then 1 and 2.
                    var set = new Collections.Set<T>(equalityComparer);
                    set.Add(elements);
                    foreach (var s in iEnumerables)
                        set.Add(s);
                    return set;
                });
            return rV;
        }

        /// <summary>
        /// Applies f to each sequence in eN in list order, skipping null entries. The manipulate
        /// command relies on this skip, because it stores the results of GetIEnumerable without
        /// checking them for null.
        /// </summary>
        private void Manipulate(Interfaces.VoidFunctor<IEnumerable<T>> f, IEnumerable<IEnumerable<T>> eN)
        {
            foreach (var e in eN)
            {
                if (e != null)
                    f(e);
            }
        }

        /// <summary>
        /// Returns the documented command for manipulating an instance of an <see cref="Interfaces.IChangeSet{T}"/>
        /// </summary>
        public DocumentedCommand GetManipulateSetDocumentedCommand()
        {
            // Unlike creation, this command does not build a set. It edits the instance passed in
            // the Set role and returns that same instance.
            DocumentedCommand rV = new DocumentedCommand($"Manipulate a set instance");
            rV.AddRole<Interfaces.IChangeSet<T>>("Set", $"Set instance to manipulate");
            rV.AddArgument<bool>("Clear", $"Clear the set before applying any other operations (default is false)");
            rV.AddMultiRole<System.Collections.Generic.IEnumerable<T>>("Add", $"Sequence of elements to add");
            rV.AddMultiRole<System.Collections.Generic.IEnumerable<T>>("Remove", $"Sequence of elements to remove");
            rV.AddMultiRole<System.Collections.Generic.IEnumerable<T>>("Toggle", $"Sequence of elements to toggle");
            rV.AddMultiRole<T>("AddElement", $"Element to add");
            rV.AddMultiRole<T>("RemoveElement", $"Element to remove");
            rV.AddMultiRole<T>("ToggleElement", $"Element to toggle");
            rV.SetReturn<Interfaces.IChangeSet<T>>("Manipulated IChangeSet instance");
            rV.AddIndex("Set", "IChangeSet", "Manipulate");
            rV.SetFullCommandFunctor(
                (SimpleInterpreter sI, System.Xml.XmlNode node) =>
                {
                    // The Clear attribute gives the starting value, false by default. A child with
                    // role Clear overrides it, and a later such child overrides an earlier one.
                    bool clear = sI.GetBoolAttribute(node, "Clear", false);
                    Interfaces.IChangeSet<T> iSet = null;
                    List<IEnumerable<T>> iEnumerables_Add = new List<IEnumerable<T>>();
                    List<T> elements_Add = new List<T>();
                    List<IEnumerable<T>> iEnumerables_Remove = new List<IEnumerable<T>>();
                    List<T> elements_Remove = new List<T>();
                    List<IEnumerable<T>> iEnumerables_Toggle = new List<IEnumerable<T>>();
                    List<T> elements_Toggle = new List<T>();
                    // Every Set, Add, Remove and Toggle child is only recorded in this loop. No
                    // change reaches the set until the loop has finished.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        switch(sI.GetRoleAttribute(child))
                        {
                            case "Set":
                                iSet = GetIChangeSet(sI, child);
                                break;
                            case "Clear":
                                clear = GetBool(sI, child);
                                break;
                            case "Add":
                                iEnumerables_Add.Add(GetIEnumerable(sI, child));
                                break;
                            case "Remove":
                                iEnumerables_Remove.Add(GetIEnumerable(sI, child));
                                break;
                            case "Toggle":
                                iEnumerables_Toggle.Add(GetIEnumerable(sI, child));
                                break;
                            case "AddElement":
                                elements_Add.Add(GetTypedValue(sI, child));
                                break;
                            case "RemoveElement":
                                elements_Remove.Add(GetTypedValue(sI, child));
                                break;
                            case "ToggleElement":
                                elements_Toggle.Add(GetTypedValue(sI, child));
                                break;
                            default:
                                break;
                        }
                    }
                    // All changes run inside one transaction on the set. The matching
                    // EndTransaction is in the finally block, so the transaction is closed even if
                    // one of the operations throws.
                    iSet.BeginTransaction(false);
                    try
                    {
                        // Clear runs first, so clearing never discards elements added by the same
                        // command.
                        if (clear)
                            iSet.Clear();
                        // Operations run in a fixed order: add, then remove, then toggle. Within
                        // each operation, sequences are applied before single elements. For
                        // example, Add [1] combined with RemoveElement 1 leaves 1 absent, even if
                        // the RemoveElement child comes first in the XML.
                        Manipulate(iSet.Add, iEnumerables_Add);
                        // Single elements go in as one list per operation, after all sequences for
                        // that operation.
                        iSet.Add(elements_Add);
                        Manipulate(iSet.Remove, iEnumerables_Remove);
                        iSet.Remove(elements_Remove);
                        // Toggling comes last, so it sees the set after all adds and removes.
                        Manipulate(iSet.Toggle, iEnumerables_Toggle);
                        iSet.Toggle(elements_Toggle);
                    }
                    finally
                    {
                        // This closes the transaction opened above on every path, whether or not
                        // an operation throws.
                        iSet.EndTransaction();
                    }
                    // The result is the same instance passed in, so a caller can feed it into
                    // further commands.
                    return iSet;
                });
            return rV;
        }
        #endregion
    }
}
