using System.Collections.Generic;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
  /// <summary>
  /// Commands working on dictionary}
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class IFunctionCommands<T, R> : SimpleInterpreterCommandBase
  {
    #region Fields

    /// <summary>
    /// These helpers are built for the argument type T and the value type R of the dictionary.
    /// </summary>
    private SimpleInterpreterGenericCommandBase<T> m_ArgumentType;
    private SimpleInterpreterGenericCommandBase<R> m_ValueType;

    #endregion

    #region Methods
    
    #region Manage commands of SimpleInterpreter

    /// <summary>
    /// Add commands for IFunction of given types working an specified data structures to given interpreter
    /// </summary>
    /// <param name="dynEnv">dynamic envirionment to get additional information required by some commands</param>
    /// <param name="sI">SimpleInterpreter to add commands to</param>
    /// <param name="nameTranslatorFunctor">functor used to translate the command name</param>
    public static void AddCommands(string dynEnv, SimpleInterpreter sI, Functor<string, string> nameTranslatorFunctor)
    {
      // The instance exists only to register the commands; the translator is set before
      // AddCommands is called.
      new IFunctionCommands<T, R>(dynEnv, sI) { NameTranslator = nameTranslatorFunctor }.AddCommands(sI);
    }
    
    /// <summary>
    /// creates instance of IFunctionCommands
    /// </summary>
    /// <param name="dynEnv">dynamic envirionment to get additional information required by some commands</param>
    /// <param name="sI">SimpleInterpreter commands are added to</param>
    public IFunctionCommands(string dynEnv, SimpleInterpreter sI) : base(dynEnv, sI)
    {
      m_ArgumentType = new SimpleInterpreterGenericCommandBase<T>(dynEnv, sI);
      m_ValueType = new SimpleInterpreterGenericCommandBase<R>(dynEnv, sI);
    } // IFunctionCommands(string, SimpleInterpreter)

    /// <summary>
    /// add IFunction commands to SimpleInterpreter  sI
    /// </summary>
    /// <param name="sI">SimpleInterpreter the commands are added to</param>
    public void AddCommands(SimpleInterpreter sI)
    {
      // AddCommand on the base class is used, presumably so that NameTranslator is applied.
      AddCommand(sI, "CreateExtendedDictionary", GetCreateExtendedDictionaryDocumentedCommand());
    } // AddCommands

    #endregion
    
    /// <summary>
    /// gets DocumentedCommand to create ExtendedDictionary
    /// </summary>
    /// <returns>DocumentedCommand creating ExtendedDictionary</returns>
    public static DocumentedCommand GetCreateExtendedDictionaryDocumentedCommand() {
      DocumentedCommand command = new DocumentedCommand("Create ExtendedDictionary instance");
      command.AddRole<IEqualityComparer<T>>("EqualityComparer", "IEqualityComparer used to compare keys");
      command.AddMultiRole<T>("Key", "Key for the next specified value");
      command.AddMultiRole<T>("ArgName", "Synonym for 'Key'");
      command.AddMultiRole<R>("Value", "Value associated with the previously specified keys (specified after the last previous Value argument");
      command.AddMultiRole<R>("ArgValue", "Synonym for 'Value'");
      command.AddRole<IFunction<T, R>>("DefaultFunction", "IFunction used to calculate value if key is not contained in ExtendedDictionary");
      command.AddRole<IFunction<T, R>>("Args", "Synonym for DefaultFunction");
      command.AddArgument<bool>("CacheCalculatedValue", "If true (default is false) cache the results of the DefaultFunction");
      command.AddIndex("Dictionary", "ExtendedDictionary", "IFunction");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter dc, XmlNode node) {
          IEqualityComparer<T> comparer = null;
          IFunction<T, R> functor = null;
          // The attribute sets the starting value; a CacheCalculatedValue child read later
          // overrides it.
          bool cacheCaculatedValue = dc.GetBoolAttribute(node, "CacheCalculatedValue", false);
          List<T> keys = new List<T>();
          List<Pair<IEnumerable<T>, R>> ls = new List<Pair<IEnumerable<T>, R>>();
          foreach (XmlNode child in node.ChildNodes) {
            object o = dc.Interpret(child);
            string role = dc.GetRoleAttribute(child);
            switch (role) {
            case "EqualityComparer":
              comparer = dc.ConvertToIEqualityComparer<T>(child, o);
              break;
            case "Key":
            case "ArgName":
              // Keys pile up until the next Value child. Keys that come after the last Value are
              // dropped.
              keys.Add((T) o);
              break;
            case "Value":
            case "ArgValue":
              R value = (R) o;
              // Every key collected since the previous Value maps to this value. For example, Key
              // a, Key b, Value 1, Key c, Value 2 gives a→1, b→1, c→2.
              ls.Add(new Pair<IEnumerable<T>, R>(keys, value));
              // A fresh list starts here rather than calling Clear, because the pair just added
              // still holds a reference to the old list.
              keys = new List<T>();
              break;
            case "DefaultFunction":
            case "Args":
              functor = dc.ConvertToIFunction<T, R>(child, o);
              break;
            case "CacheCalculatedValue":
              cacheCaculatedValue = dc.ConvertToBool(o);
              break;
            default:
              dc.Steerer.Error("GetCreateExtendedDictionaryDocumentedCommand: Unexpected child role", dc.GetRoleAttribute(child), child);
              break;
            }
          }
          // The null functor and the false flags are replaced straight after, because
          // DefaultFunction and caching are set through properties.
          ExtendedDictionary<T, R> myDictionaryF = new ExtendedDictionary<T, R>(comparer, (Functor<T, R>) null, false, false);
          myDictionaryF.DefaultFunction = functor;
          myDictionaryF.CacheCaculatedValue = cacheCaculatedValue;
          // Entries are written in document order, so for a key that appears more than once the
          // later value replaces the earlier one.
          foreach (Pair<IEnumerable<T>, R> lEntry in ls) {
            foreach (T key in lEntry.First) {
              myDictionaryF[key] = lEntry.Second;
            } // foreach
          } // foreach
          return myDictionaryF;
        });
      return command;
    } // GetCreateExtendedDictionaryDocumentedCommand
    #endregion
  } // IFunctionCommands
} // namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
