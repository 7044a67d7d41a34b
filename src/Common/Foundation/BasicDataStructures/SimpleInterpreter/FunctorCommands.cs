using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
  /// <summary>
  /// commands working on functors
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class FunctorCommands
  {
    /// <summary>
    /// Add commands working on functors
    /// </summary>
    /// <param name="sI">the SimpleInterpreter to add the commands to</param>
    /// <param name="nC">the functor that is used to translate the command name</param>
    public static void AddCommands(SimpleInterpreter sI, Functor<string, string> nC)
    {
      // Each command name is passed through nC, so scripts use whatever name the translator
      // returns rather than the literal string.
      sI.AddInterpreterFunctor(nC("CreateBoolToBool3Converter"), CreateBoolToBool3ConverterDocumentedCommand());
      sI.AddInterpreterFunctor(nC("GetCompareTypeBasedFunctor"), GetCompareTypeBasedFunctorDocumentedCommand());
      sI.AddInterpreterFunctor(nC("GetCompareAsStringRespectingEmbeddedIntegersFunctor"), GetCompareAsStringRespectingEmbeddedIntegersDocumentedCommand());
    }

    /// <summary>
    /// Add commands working on functors
    /// </summary>
    /// <param name="sI"><see cref="SimpleInterpreter"/> to add the commands to</param>
    /// <param name="nC">functor that is used to translate the command name</param>
    /// <typeparam name="T">type of first element of first argument of created functor</typeparam>
    public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> nC)
    {
      sI.AddInterpreterFunctor(nC("CreateSimpleInitiallyExpandedFunctor"), CreateSimpleInitiallyExpandedFunctorDocumentedCommand<T>());
      // This name also goes through nC, so a translator that renames commands renames this one too.
      sI.AddInterpreterFunctor(nC("CreateCompareBasedOnChildCountAndValueFunctor"), GetCreateCompareBasedOnChildCountAndValueFunctorDocumentedCommand<T>());
    }
    
    /// <summary>
    /// Add commands working on functors
    /// </summary>
    /// <param name="sI">the SimpleInterpreter to add the commands to</param>
    /// <param name="nC">the functor that is used to translate the command name</param>
    /// <typeparam name="T1">type of the first argument of the functors that are applied to</typeparam>
    /// <typeparam name="T2">type of the second argument of the functors that are applied to</typeparam>
    /// <typeparam name="TResult">type of the return type of the functors that are applied to</typeparam>
    public static void AddCommands<T1, T2, TResult>(SimpleInterpreter sI, Functor<string, string> nC)
    {
      sI.AddInterpreterFunctor(nC("CreateSuccessiveApplyFunctor"), SuccessiveApplyFunctorDocumentedCommand<T1, T2, TResult>());
    }

    /// <summary>
    /// create Functor that converts bool into Bool3
    /// </summary>
    public static DocumentedCommand CreateBoolToBool3ConverterDocumentedCommand()
    {
      DocumentedCommand command = new DocumentedCommand("Create Functor that converts bool to Bool3");
      command.AddArgument<bool>("Invert", "Invert the conversion");
      command.SetReturn<Functor<bool, Bool3>>("Functor that converts a bool into a Bool3");
      command.AddIndex("Functor");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter sI, XmlNode node)
        {
          // The Invert attribute sets the starting value; a child with role Invert is read
          // afterwards and overrides it.
          bool invert = sI.GetBoolAttribute (node, "Invert", false);
          foreach (XmlNode child in node.ChildNodes) {
            object o = sI.Interpret(child);
            // Every child is interpreted before its role is checked, so a child with an unexpected
            // role is still evaluated, and its side effects still happen, before the error is
            // reported.
            if (sI.GetRoleAttribute(child) == "Invert") {
              invert = sI.ConvertToBool(o);
            }
            else {
              sI.Steerer.Error("CreateBoolToBool3ConverterDocumentedCommand: Unexpected child role", sI.GetRoleAttribute(child), child);
            }
          }
          // With the default invert false, true maps to Bool3.True and false to Bool3.False; with
          // invert true the mapping is reversed. Neither functor ever yields a third Bool3 value.
          if (!invert) {
            return new Functor<bool, Bool3>(delegate(bool b) { return b ? Bool3.True : Bool3.False; });
          }
          else {
            return new Functor<bool, Bool3>(delegate(bool b) { return b ? Bool3.False : Bool3.True; });
          }
        });
      return command;
    } // CreateBoolToBool3ConverterDocumentedCommand
    
    /// <summary>
    /// DocumentedCommand that returns CompareTypeBased
    /// </summary>
    /// <returns><see cref="DocumentedCommand"/> that returns CompareTypeBased Comparer</returns>
    public static DocumentedCommand GetCompareTypeBasedFunctorDocumentedCommand() {
      DocumentedCommand command = new DocumentedCommand("Returns Functor<Object, Object, int> that compares objects based on their type if they have the same type");
      command.SetReturn<Functor<object, object, int>>("Functor that can be used to compare 2 objects");
      command.AddIndex("Functor", "Compare", "Order");
      // create command functor
      command.SetFullCommandFunctor(delegate(SimpleInterpreter dc, XmlNode node) { return (Functor<object, object, int>) Comparer.CompareTypeBased; } );
      return command;
    } // GetCompareTypeBasedFunctorDocumentedCommand
    
    /// <summary>
    /// DocumentedCommand that returns CompareAsStringRespectingEmbeddedIntegers
    /// </summary>
    /// <returns><see cref="DocumentedCommand"/> that returns CompareAsStringRespectingEmbeddedIntegers Comparer</returns>
    public static DocumentedCommand GetCompareAsStringRespectingEmbeddedIntegersDocumentedCommand() {
      DocumentedCommand command = new DocumentedCommand("Returns Functor<Object, Object, int> that compares objects based on their string representation using mainly lexicographical order but respecting embedded integers");
      command.SetReturn<Functor<object, object, int>>("Functor that can be used to compare 2 objects");
      command.AddIndex("Functor", "Compare", "Order");
      // create command functor
      command.SetFullCommandFunctor(delegate(SimpleInterpreter dc, XmlNode node) { return (Functor<object, object, int>) Comparer.CompareAsStringRespectingEmbeddedIntegers; } );
      return command;
    } // GetCompareAsStringRespectingEmbeddedIntegersDocumentedCommand
    
    /// <summary>
    /// create simple InitiallyExpandedFunctor for tree based on level number
    /// </summary>
    /// <returns>simple InitiallyExpanedFunctor</returns>
    /// <typeparam name="T">type of the objects of the tree</typeparam>
    public static DocumentedCommand CreateSimpleInitiallyExpandedFunctorDocumentedCommand<T>()
    {
      DocumentedCommand command = new DocumentedCommand("Create function that can be used as InitiallyExpandedFunctor");
      command.AddArgument<int>("Depth", "If the int in the first entry of the passed pair is smaller than Depth return true, otherwise false");
      command.SetReturn<Functor<Pair<int, T>, bool>>("Functor working on pair with first argument an int, often used as InitiallyExpandedFunctor");
      command.AddIndex("Functor", "Create", "InitiallyExpanded");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter sI, XmlNode node)
        {
          // The fallback of -101 only signals that Depth is absent; any negative result is later
          // replaced by 1.
          int depth = sI.GetIntAttribute(node, "Depth", -101);
          foreach (XmlNode child in node.ChildNodes) {
            object o = sI.Interpret(child);
            if (sI.GetRoleAttribute(child) == "Depth") {
              depth = sI.ConvertToInt(child, o);
            }
            else {
              sI.Steerer.Error("CreateSimpleInitiallyExpandedFunctorDocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
            }
          }
          // A negative or missing depth becomes 1, so only pairs whose first value is 0 count as
          // initially expanded. A depth of 0 is kept and expands nothing.
          if (depth < 0) {
            depth = 1;
          }
          // depth is captured by the closure. For example, with depth 2 the pairs (0, x) and (1,
          // x) give true and (2, x) gives false.
          return new Functor<Pair<int, T>, bool>(delegate(Pair<int, T> p) { return p.First < depth; });
        });
      return command;
    } // CreateSimpleInitiallyExpandedFunctorDocumentedCommand
    
    /// <summary>
    /// gets command to create a ICompareBasedOnChildCountAndValueFunctor
    /// </summary>
    /// <typeparam name="T">type of tree elements</typeparam>
    /// <returns><see cref="DocumentedCommand"/> returning ICompareBasedOnChildCountAndValueFunctor</returns>
    public static DocumentedCommand GetCreateCompareBasedOnChildCountAndValueFunctorDocumentedCommand<T>()
    {
      DocumentedCommand command = new DocumentedCommand("Create functor to compare elements based on a child count and as tie breaker on an associated value");
      command.AddRole<Functor<T, int>>("ChildCountFunctor", "Functor used to determine the number of children of an element");
      command.AddRole<IForest<T>>("ChildForest", "IForest used to determine the children and then count them for an element");
      command.AddRole<Functor<T, object>>("ValueFunctor", "Functor used to determine the value associated with an element");
      command.AddRole<Functor<object, object, int>>("ValueCompareFunctor", "Functor used to compare the values returned by ValueFunctor");
      command.AddIndex("Comparer", "Children");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter sI, XmlNode node) {
          Functor<T, int> childCountFunctor = null;
          Functor<T, object> valueFunctor = null;
          Functor<object, object, int> valueCompareFunctor = null;
          foreach (XmlNode child in node.ChildNodes) {
            object o = sI.Interpret(child);
            string role = sI.GetRoleAttribute(child);
            // Roles not listed here are ignored silently, not reported. ChildCountFunctor and
            // ChildForest both set childCountFunctor, so whichever comes later among the children
            // wins.
            switch (role) {
            case "ChildCountFunctor":
              childCountFunctor = sI.ConvertToFunctor<T, int>(child, o);
              break;
            case "ChildForest":
              IForest<T> forest = sI.ConvertToIForest<T>(child, o);
              // Children are counted each time the functor is called, so the count follows any
              // later change to the forest.
              childCountFunctor = (T x) => forest.Children(x).Count();
              break;
            case "ValueFunctor":
              valueFunctor = sI.ConvertToFunctor<T, object>(child, o);
              break;
            case "ValueCompareFunctor":
              IComparer<object> valueCompare = sI.ConvertToIComparer<object>(child, o);
              // A null comparer leaves valueCompareFunctor unset, so the default comparer below is
              // used.
              if (valueCompare != null) {
                valueCompareFunctor = valueCompare.Compare;
              }
              break;
            }
          }
          // With no ValueFunctor the element itself becomes the tie-break value.
          if (valueFunctor == null) {
            valueFunctor = x => x;
          }
          if (valueCompareFunctor == null) {
            // The default comparer for object needs values that implement IComparable when they
            // are not null.
            valueCompareFunctor = Comparer<object>.Default.Compare;
          }
          // childCountFunctor can still be null here, because neither child-count role is
          // required.
          return Comparer.GetCompareBasedOnChildCountAndValueFunctor(childCountFunctor, valueFunctor, valueCompareFunctor);
        });
      return command;
    } // GetCreateCompareBasedOnChildCountAndValueFunctorDocumentedCommand

    private static DocumentedCommand SuccessiveApplyFunctorDocumentedCommand<T1, T2, TResult>()
    {
      var dccb = new DocumentedCommandBuilder
      {
        ShortDescription="Functor that successively applies the given functors returning the result of the first successful functor.",
        LongDescription = "Each functor is applied in turn. Should the functor be successful (described by its boolean out parameter) then that functor's result will be returned. Should no functor be successful, the provided default will be returned."
      };

      // AddMultiRole allows any number of Functor children. The factory returns them later, when
      // it is given the context.
      var functionsFactory = dccb.AddMultiRole<FunctorO<bool, T1, T2, TResult>>("Functor", "A functor to apply.");
      var defaultFactory = dccb.AddRole<TResult>("ProvidedDefault", "The default to return should no functor be successful. Defaults to default(TResult).");

      dccb.SetReturn<Functor<T1, T2, TResult>>("Functor successively applies the given functors returning the result of the first successful functor.");
      dccb.AddIndex("Apply", "Combine", "Functor");
      // The factories are called inside the returned functor, so the functor list and the default
      // are resolved each time the functor is applied, not once when the command is built.
      dccb.CommandFunc = context => new Functor<T1, T2, TResult>((t1, t2) =>
        SuccessiveApply(t1, t2, functionsFactory(context), defaultFactory(context, default(TResult)))
      );

      return dccb.Command;
    }

    private static TResult SuccessiveApply<T1, T2, TResult>(T1 t1, T2 t2, IEnumerable<FunctorO<bool, T1, T2, TResult>> functions, TResult @default)
    {
      // Functors are tried in order and the first success wins, so the order of the children sets
      // the priority. With no functors the default is returned.
      foreach (var function in functions)
      {
        bool success;
        // The result of a functor that reports failure is thrown away.
        var result = function(out success, t1, t2);
        if (success)
          return result;
      }
      return @default;
    }
  } // FunctorCommands
} // torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
