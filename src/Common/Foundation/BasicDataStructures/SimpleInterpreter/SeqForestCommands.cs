using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Interfaces = torneTec.Common.Foundation.BasicDataStructureInterfaces;
using FundamentalTypes = torneTec.Common.Foundation.FundamentalTypes;
using SeqForest = torneTec.Common.Foundation.BasicDataStructures.SeqForest;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Static class providing command creation methods to be used with <see cref="SimpleInterpreter"/> with generic instance of <see cref="SeqForest.SeqForestCreator"/>
    /// </summary>
    [ComVisible(false)]
    public static class SeqForestCommands
    {
        #region public method adding commands to interpreter
        /// <summary>
        /// Static method to add "host" commands of <see cref="SeqForest.SeqForestCreator"/> with the provided generic type as command functors
        /// </summary>
        /// <typeparam name="T">The generic type parameter of <see cref="SeqForest.SeqForestCreator"/> and element type of <see cref="Interfaces.ISeqForest{T}"/> to be created via this command</typeparam>
        /// <param name="sI">Instance of <see cref="SimpleInterpreter"/> the command should be added to</param>
        public static void AddCommands<T>( SimpleInterpreter sI, Interfaces.Functor<string, string> nameConverterFunctor)
        {
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateSeqForestForForest"), GetCreateForIForestCommand<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateSeqForestForForestSequence"), GetCreateForIForestSequenceCommand<T>());
        }
        #endregion
        #region public methods
        #region method to create command instances
        #region DocumentedCommand for CreateForIForest
        /// <summary>
        /// Method to create a <see cref="DocumentedCommand"/> instance allowing for creation of <see cref="Interfaces.IForest{T}"/> instances
        /// </summary>
        /// <typeparam name="T">The generic type parameter of <see cref="SeqForest.SeqForestCreator"/> and element type of <see cref="Interfaces.ISeqForest{T}"/> to be created via this command</typeparam>
        /// <returns><see cref="DocumentedCommand"/> instance allowing for creation of <see cref="Interfaces.IForest{T}"/> instances</returns>
        public static DocumentedCommand GetCreateForIForestCommand<T>()
        {
            DocumentedCommand rV = new DocumentedCommand($"Creates ISeqForest that behave exactly like provided IForest");
            rV.AddRole<Interfaces.IForest<T>>("Forest", $"Forest to create an ISeqForest for");
            rV.AddArgument<bool>("NoRepititions", $"If true repititions are suppressed in the hierarchy avoiding infinite recursion");
            rV.AddRole<System.Collections.Generic.IEqualityComparer<T>>("EqualityComparer", $"IEqualityComparer used to compare elements to avoid repititions");
            rV.AddRole<Interfaces.IProperty<T, FundamentalTypes.Bool3>>("Filter", $"Filter used to determine the elements that should really be part of the returned ISeqForest");
            rV.AddIndex("ISeqForest", "Creation");
            rV.SetFullCommandFunctor(
                (SimpleInterpreter sI, System.Xml.XmlNode node) =>
                {
                    Interfaces.IForest<T> forest = null;
                    // The attribute gives the default, true when absent; a child with role
                    // "NoRepititions" read later in the loop overrides it.
                    bool noRepitions = sI.GetBoolAttribute(node, "NoRepititions", true);
                    System.Collections.Generic.IEqualityComparer<T> equalityComparer = null;
                    Interfaces.IProperty<T, FundamentalTypes.Bool3> filter = null;
                    // Children are handled in document order, so when a role appears more than
                    // once the last child wins.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Every child is interpreted before its role is checked, so children with
                        // unknown or missing roles are still evaluated for their side effects.
                        object o = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "Forest":
                                forest = sI.ConvertToIForest<T>(child, o);
                                break;
                            case "NoRepititions":
                                noRepitions = sI.ConvertToBool(o);
                                break;
                            case "EqualityComparer":
                                equalityComparer = sI.ConvertToIEqualityComparer<T>(child, o);
                                break;
                            case "Filter":
                                filter = sI.ConvertToIPropertyToBool3<T>(child, o);
                                break;
                        }
                    }
                    // Roles that never appear stay null and are passed on as null; how that is
                    // handled is left to CreateForIForest.
                    return SeqForest.SeqForestCreator.CreateForIForest(forest, noRepitions, equalityComparer, filter);
                });
            return rV;
        }

        /// <summary>
        /// Method to create a <see cref="DocumentedCommand"/> instance allowing for creation of <see cref="Interfaces.ISeqForest{T}"/> instances based on sequencs of <see cref="Interfaces.IForest{T}"/>
        /// </summary>
        /// <typeparam name="T">The generic type parameter of <see cref="SeqForest.SeqForestCreator"/> and element type of <see cref="Interfaces.ISeqForest{T}"/> to be created via this command</typeparam>
        /// <returns><see cref="DocumentedCommand"/> instance allowing for creation of <see cref="Interfaces.ISeqForest{T}"/> instances based on sequencs of <see cref="Interfaces.IForest{T}"/></returns>
        public static DocumentedCommand GetCreateForIForestSequenceCommand<T>()
        {
            DocumentedCommand rV = new DocumentedCommand($"Creates ISeqForest that is defined by an IForest for each of its levels");
            rV.AddMultiRole<Interfaces.IForest<T>>("Forest", $"Forest to create an ISeqForest for");
            rV.AddIndex("ISeqForest", "Creation");
            rV.SetFullCommandFunctor(
                (SimpleInterpreter sI, System.Xml.XmlNode node) =>
                {
                    List<Interfaces.IForest<T>> forests = new List<Interfaces.IForest<T>>();
                    // Only children with role "Forest" are collected, in document order, so the
                    // first such child defines the top level of the sequence.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Each child is interpreted even when its role is not "Forest", so its
                        // side effects still happen.
                        object o = sI.Interpret(child);
                        if (sI.GetRoleAttribute(child) == "Forest")
                        {
                            forests.Add(sI.ConvertToIForest<T>(child, o));
                        }
                    }
                    return SeqForest.SeqForestCreator.CreateForIForestSequence(forests);
                });
            return rV;
        }
        #endregion
        #endregion
        #endregion
    }
}
