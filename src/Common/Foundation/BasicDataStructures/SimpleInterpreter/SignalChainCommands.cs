using System.Collections.Generic;
using System.Runtime.InteropServices;
using Interfaces = torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Xml;
using Collections = torneTec.Common.Foundation.BasicDataStructures.Containers;
using SignalChain = torneTec.Common.Foundation.BasicDataStructures.SignalChain;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Static class providing command creation methods to be used with <see cref="SimpleInterpreter"/> with generic instance of <see cref="SignalChain.ForestBasedSignalChain{T}"/>
    /// </summary>
    [ComVisible(false)]
    public static class SignalChainCommands
    {
        #region public method to get objects as forests
        /// <summary>
        /// <para>
        /// Synopsis: Returns <paramref name="v"/> as <see cref="Interfaces.IForest{T}"/> reference
        /// </para>
        /// <para>
        /// <list type="bullet">
        /// <item>
        /// <term>In</term>
        /// <description>Parameter <paramref name="v"/> should be of type <see cref="Interfaces.IForest{T}"/>, if not null is returned.</description>
        /// </item>
        /// </list>
        /// </para>
        /// </summary>
        /// <param name="sI">This parameter is ignored</param>
        /// <param name="node">This parameter is ignored</param>
        /// <param name="v">The object (about which we don't know, whether it implements <see cref="Interfaces.IForest{T}"/>) to get as <see cref="Interfaces.IForest{T}"/> instance</param>
        /// <returns><see cref="Interfaces.IForest{T}"/> instance or <c>null</c> if the cast failed</returns>
        public static Interfaces.IForest<T> GetAsForest<T>(SimpleInterpreter sI, System.Xml.XmlNode node, object v)
        {
            // A failed cast returns null and raises nothing, so a mistyped child acts as though
            // the role were absent.
            return v as Interfaces.IForest<T>;
        }

        #endregion
        #region public method adding commands to interpreter
        /// <summary>
        /// Static method to add "host" commands of <see cref="SignalChain.ForestBasedSignalChain{T}"/> with the provided generic type as command functors
        /// </summary>
        /// <param name="sI">Instance of <see cref="SimpleInterpreter"/> the command should be added to</param>
        public static void AddCommands<T>(SimpleInterpreter sI, Interfaces.Functor<string, string> nameConverterFunctor)
        {
            sI.AddFullInterpreterFunctor(nameConverterFunctor("CreateForestBasedSignalChain"), CreateForestBasedSignalChainInterpreterFunction<T>());
        }
        #endregion
        #region public methods creating interpreter functions

        /// <summary>
        /// Method to instantiate an <see cref="Interfaces.Functor{SimpleInterpreter, XmlNode, object}"/> instance that creates an instance of type <see cref="SignalChain.ForestBasedSignalChain{T}"/>
        /// <para>
        /// Synopsis: Creates a signal chain based on parameters provided e.g. as child nodes of the interpreted node
        /// </para>
        /// <para>
        /// <list type="bullet">
        /// <item>
        /// <term>In</term>
        /// <description>none</description>
        /// </item>
        /// <item>
        /// <term>Out</term>
        /// <description>none</description>
        /// </item>
        /// </list>
        /// </para>
        /// </summary>
        public static Interfaces.Functor<SimpleInterpreter, System.Xml.XmlNode, object> CreateForestBasedSignalChainInterpreterFunction<T>()
        {
            return new Interfaces.Functor<SimpleInterpreter, System.Xml.XmlNode, object>(
                (SimpleInterpreter sI, System.Xml.XmlNode node) =>
                {
                    List<Interfaces.IForest<T>> columns = new List<Interfaces.IForest<T>>();
                    Interfaces.IForest<T> leftPinForest = null, rightPinForest = null, connectionsOfPinForest = null, pinsOfConnectionForest = null;
                    Interfaces.IProperty<T, Interfaces.IPinDirection> pinDirectionProperty = null;
                    // Attribute default is false; a child with role "RefCount" later in the loop
                    // overrides it.
                    bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object o = sI.Interpret(child);
                        var role = sI.GetRoleAttribute(child);
                        switch (role)
                        {
                            case "RefCount":
                                refCount = sI.ConvertToBool(o);
                                break;
                            case "LeftPinForest":
                                leftPinForest = GetAsForest<T>(sI, child, o);
                                break;
                            case "RightPinForest":
                                rightPinForest = GetAsForest<T>(sI, child, o);
                                break;
                            case "ConnectionsOfPinForest":
                                connectionsOfPinForest = GetAsForest<T>(sI, child, o);
                                break;
                            case "PinsOfConnectionForest":
                                pinsOfConnectionForest = GetAsForest<T>(sI, child, o);
                                break;
                            case "PinDirectionProperty":
                            // Both role names are accepted for the same value; if both appear, the
                            // later child wins.
                            case "PinDirectionFunction":
                                pinDirectionProperty = sI.ConvertToIProperty<T, Interfaces.IPinDirection>(child, o);
                                break;
                            // Any child with an unknown role, or with no role, that yields a
                            // forest becomes a column, in document order; children that yield
                            // something else are dropped without notice.
                            default:
                                {
                                    var column = GetAsForest<T>(sI, child, o);
                                    if (column != null)
                                        columns.Add(column);
                                }
                                break;
                        }
                    }
                    SignalChain.ForestBasedSignalChain<T> rV = new SignalChain.ForestBasedSignalChain<T>();
                    // With RefCount set, the chain's reference counter is lowered once right after
                    // construction, without freeing the chain, before it is returned.
                    if (refCount)
                        rV.DecrementRefCounterNoFree();
                    foreach (var column in columns)
                        rV.AddColumn(column);
                    rV.LeftPinForest = leftPinForest;
                    rV.RightPinForest = rightPinForest;
                    rV.ConnectionsOfPinForest = connectionsOfPinForest;
                    // If no pins-of-connection forest is given, the connections-of-pin forest is
                    // used for both directions. Example: if only ConnectionsOfPinForest = F is
                    // given, both properties are set to F.
                    if (pinsOfConnectionForest == null)
                        pinsOfConnectionForest = connectionsOfPinForest;
                    rV.PinsOfConnectionForest = pinsOfConnectionForest;
                    rV.PinDirectionProperty = pinDirectionProperty;
                    return rV;
                });
        }
        #endregion
    }
}
