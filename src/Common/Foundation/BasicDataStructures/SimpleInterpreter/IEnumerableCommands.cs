/*
 * Registers interpreter commands that test, index, build, filter and sort sequences. Each command
 * is a DocumentedCommand whose full command functor first reads defaults from the node's
 * attributes. It then interprets every child node in document order and dispatches on the child's
 * role attribute, so a child overrides the attribute of the same name and a later child overrides
 * an earlier one. The non-generic AddCommands registers the command that works on the untyped
 * System.Collections.IEnumerable, and AddCommands<T> registers the element-typed commands. Every
 * name passes through the supplied converter before registration, so scripts must call the
 * converted names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
  /// <summary>
  /// commands working on IEnumerables
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class IEnumerableCommands
  {
    /// <summary>
    /// Add commands working on IEnumerables
    /// </summary>
    /// <param name="sI">the SimpleInterpreter to add the commands to</param>
    /// <param name="nameConverterFunctor">the functor that is used to translate the command names</param>
    public static void AddCommands(SimpleInterpreter sI, Functor<string, string> nameConverterFunctor)
    {
      // This command stays outside AddCommands<T> because it only counts elements of an untyped
      // IEnumerable and needs no element type.
      sI.AddInterpreterFunctor(nameConverterFunctor("IEnumerableHasInRangeElements"), GetIEnumerableHasInRangeElements());
    }

    /// <summary>
    /// Add commands working on IEnumerables
    /// </summary>
    /// <param name="sI">the SimpleInterpreter to add the commands to</param>
    /// <param name="nameConverterFunctor">the functor that is used to translate the command names</param>
    /// <typeparam name="T">the generic type of the IEnumerable</typeparam>
    public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> nameConverterFunctor)
    {
      // Each call builds a new DocumentedCommand for this T, so registering several element types
      // needs a converter that yields distinct names per type.
      sI.AddInterpreterFunctor(nameConverterFunctor("List"), GetCreateListDocumentedCommand<T>());
      sI.AddInterpreterFunctor(nameConverterFunctor("CreateDecoratorEnumerable"), GetCreateDecoratorEnumerableDocumentedCommand<T>());
      sI.AddInterpreterFunctor(nameConverterFunctor("CreateEmptyEnumerable"), GetCreateEmptyEnumerableDocumentedCommand<T>());
      sI.AddInterpreterFunctor(nameConverterFunctor("CreateFilterEnumerable"), GetCreateFilterEnumerableDocumentedCommand<T>());
      sI.AddInterpreterFunctor(nameConverterFunctor("CreateSortEnumerableFunctor"), GetCreateSortEnumerableFunctorDocumentedCommand<T>());
      sI.AddInterpreterFunctor(nameConverterFunctor("AccessIndex"), GetGetIndexedElementDocumentedCommand<T>());
    }
    
    /// <summary>
    /// DocumentedCommand for testing if IEnumerable has number of elements within a range
    /// </summary>
    /// <returns>DocumentedCommand returning Functor to compare</returns>
    public static DocumentedCommand GetIEnumerableHasInRangeElements()
    {
      DocumentedCommand command = new DocumentedCommand("Test if IEnumerable has number of elements within a range");
      command.AddRole<System.Collections.IEnumerable>("IEnumerable", "IEnumerable to test the number of elements of");
      command.AddArgument<int>("Min", "Minimum number of elements the IEnumerables should have");
      command.AddArgument<int>("Max", "Maximum number of elements the IEnumerables should have");
      // create command functor
      command.SetFullCommandFunctor(
        (SimpleInterpreter sI, XmlNode node) =>
        {
          System.Collections.IEnumerable enumerable = null;
          // A negative bound, including the -1 default, means that side of the range is unbounded;
          // Min and Max children below are read with ConvertToLong and replace these attribute
          // values.
          long minNumberOfElements = sI.GetLongAttribute(node, "Min", -1);
          long maxNumberOfElements = sI.GetLongAttribute(node, "Max", -1);
          foreach (XmlNode child in node.ChildNodes)
          {
            var o = sI.Interpret(child);
            switch (sI.GetRoleAttribute(child))
            {
              case "IEnumerable":
                // The soft cast turns any non-enumerable result into null, which makes the command
                // return false rather than report an error.
                enumerable = o as System.Collections.IEnumerable;
                break;
              case "Min":
                minNumberOfElements = sI.ConvertToLong(child, o);
                break;
              case "Max":
                maxNumberOfElements = sI.ConvertToLong(child, o);
                break;
              default:
                sI.Steerer.Error("GetIEnumerableHasInRangeElements: Unexpected child role", sI.GetRoleAttribute(child), child);
                break;
            }
          }
          if (enumerable == null)
            return false;
          // With both bounds negative the result is true without enumerating anything; e.g. Min=2
          // and no Max skips this and the next test and calls HasAtLeastCountValues(2).
          if ((minNumberOfElements < 0) && (maxNumberOfElements < 0))
            return true;
          // Only Max given, e.g. Max=5, checks for at most 5 elements.
          if (minNumberOfElements < 0)
            return enumerable.HasAtMostCountValues(maxNumberOfElements);
          if (maxNumberOfElements < 0)
            return enumerable.HasAtLeastCountValues(minNumberOfElements);
          return enumerable.HasInRangeCountValues(minNumberOfElements, maxNumberOfElements);
        }
      );
      return command;
    }
    
    /// <summary>
    /// DocumentedCommand returning element of IEnumerable with specific index
    /// </summary>
    public static DocumentedCommand GetGetIndexedElementDocumentedCommand<T>()
    {
      DocumentedCommand command = new DocumentedCommand("Return element of IEnumerable of specified index");
      command.AddRole<IEnumerable<T>>("IEnumerable", "IEnumerable to get element from");
      command.AddArgument<int>("Index", "Index of element to get (by default 0)");
      command.AddArgument<bool>("SupportDefault", "If true the IEnumerable can have fewer elements than Index");
      command.AddRole<T>("DefaultValue", "Value to return if Index greater than number of elements of IEnumerable");
      command.SetReturn<T>("Element of IEnumerable of index Index");
      command.AddIndex("IEnumerable", "Access", "Index");
      // create command functor
      command.SetFullCommandFunctor(
        (SimpleInterpreter sI, XmlNode node) =>
        {
          IEnumerable<T> enumerable = null;
          // Index defaults to 0, so without an Index attribute or child the first element is
          // requested.
          int index = sI.GetIntAttribute(node, "Index", 0);
          bool supportDefaultValue = sI.GetBoolAttribute(node, "SupportDefault", false);
          T defaultValue = default(T);
          foreach (XmlNode child in node.ChildNodes)
          {
            var o = sI.Interpret(child);
            switch (sI.GetRoleAttribute(child))
            {
              case "IEnumerable":
                enumerable = sI.ConvertToIEnumerable<T>(child, o);
                break;
              case "Index":
                index = sI.ConvertToInt(child, o);
                break;
              // A DefaultValue child switches default support on even when the SupportDefault
              // attribute is false or absent.
              case "DefaultValue":
                supportDefaultValue = true;
                // The direct cast throws if the interpreted value is not a T.
                defaultValue = (T) o;
                break;
              default:
                sI.Steerer.Error("GetGetIndexedElementDocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                break;
            }
          }
          // Without an IEnumerable child the default value is returned, which is default(T) unless
          // a DefaultValue child was given; otherwise SupportDefault picks the AccessIndex
          // overload that receives the default, and the overload without it handles an
          // out-of-range index in its own way.
          return enumerable != null ? supportDefaultValue ? enumerable.AccessIndex(index, defaultValue) : enumerable.AccessIndex(index) : defaultValue;
        }
      );
      return command;
    }

    /// <summary>
    /// gets command to create IList of given type
    /// </summary>
    /// <typeparam name="T">type of created IList</typeparam>
    /// <returns>command to create IList of given type <see cref="DocumentedCommand">DocumentedCommand</see></returns>
    public static DocumentedCommand GetCreateListDocumentedCommand<T>()
    {
      // The type name appears in the help text, e.g. T = int gives "IList<Int32>".
      DocumentedCommand command = new DocumentedCommand("Create an IList<" + typeof(T).Name + "> containing the evaluated children as values");
      command.AddPositionalArgument<T>("Values of the generated IList");
      command.SetReturn<IList<T>>("IList<" + typeof(T).Name + "> consisting of the children of the command");
      command.AddIndex("IList", "Creation");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter sI, XmlNode node)
        {
          IList<T> myIList = new List<T>();
          // Every child becomes an element regardless of its role attribute, in document order,
          // and each interpreted value is cast to T, which throws for a value of another type.
          foreach (XmlNode child in node.ChildNodes)
          {
            T element = (T)sI.Interpret(child);
            myIList.Add(element);
          }
          // A new List is created on each execution, so separate runs of the command never share a
          // list.
          return myIList;
        });
      return command;
    } // GetCreateListDocumentedCommand

    /// <summary>
    /// gets command to create DecoratorEnumerable
    /// </summary>
    /// <typeparam name="T">element type to be used</typeparam>
    /// <returns>command to create DecoratorEnumerable of given type</returns>
    public static DocumentedCommand GetCreateDecoratorEnumerableDocumentedCommand<T>()
    {
      DocumentedCommand command = new DocumentedCommand("Create a decorator IEnumerable");
      command.AddRole<IEnumerable<T>>("Decorated", "IEnumerable decorated by newly created decorator");
      command.AddIndex("IEnumerable", "Creation", "Decorator");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter sI, XmlNode node)
        {
          // If no Decorated child is present, null is passed on to the DecoratorEnumerable
          // constructor.
          IEnumerable<T> decorated = null;
          foreach (XmlNode child in node.ChildNodes)
          {
            object o = sI.Interpret(child);
            if (sI.GetRoleAttribute(child) == "Decorated")
            {
              decorated = sI.ConvertToIEnumerable<T>(child, o);
            }
            else
            {
              // The error is reported but the loop continues, so remaining children are still
              // interpreted.
              sI.Steerer.Error("GetCreateDecoratorEnumerableDocumentedCommand<T>>: Unexpected child role", sI.GetRoleAttribute(child), child);
            }
          }
          return new DecoratorEnumerable<T>(decorated);
        });
      return command;
    } // GetCreateDecoratorEnumerableDocumentedCommand
    
    /// <summary>
    /// gets command to create empty IEnumerable
    /// </summary>
    /// <typeparam name="T">element type of return IEnumerable</typeparam>
    public static DocumentedCommand GetCreateEmptyEnumerableDocumentedCommand<T>()
    {
      DocumentedCommand command = new DocumentedCommand("Create an empty IEnumerable");
      command.AddIndex("IEnumerable", "Creation", "Empty");
      // create command functor
      command.SetFullCommandFunctor(
        delegate(SimpleInterpreter sI, XmlNode node) {
          // interpret and ignore all arguments
          foreach (XmlNode child in node.ChildNodes) {
            // Children are interpreted only for their side effects; their results are discarded
            // and no role is checked or reported.
            System.Object o = sI.Interpret (child);
          }
          // Nothing after the loop depends on the children, so the result is the same whatever
          // arguments were given.
          return EmptyEnumerable<T>.Create();
        });
      return command;
    } // GetCreateEmptyEnumerableDocumentedCommand
    
    /// <summary>
    /// gets command to create FilterEnumerable
    /// </summary>
    /// <typeparam name="T">element type of the IEnumerable</typeparam>
    /// <returns>command to create FilterEnumerable</returns>
    public static DocumentedCommand GetCreateFilterEnumerableDocumentedCommand<T>()
    {
      DocumentedCommand command = new DocumentedCommand("Create an IEnumerable representing a subsequence of another IEnumerable");
      command.AddRole<IEnumerable<T>>("BaseEnumerable", "IEnumerable the created IEnumerable is based on");
      command.AddRole<Functor<T, bool>>("Filter", "Functor used to determine which elements are part of the returned sequence");
      command.SetReturn<IEnumerable<T>>("IEnumerable representing sub-sequence of BaseEnumerable where all elements satisfy Filter");
      command.AddIndex("IEnumerable", "Creation", "Filter", "Where");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter sI, XmlNode node)
        {
          IEnumerable<T> baseEnumerable = null;
          Functor<T, bool> filter = null;
          foreach (XmlNode child in node.ChildNodes)
          {
            System.Object o = sI.Interpret(child);
            switch (sI.GetRoleAttribute(child))
            {
              case "BaseEnumerable":
                // ConvertToIEnumerable is given the child node, so conversion problems can be
                // attributed to that child.
                baseEnumerable = sI.ConvertToIEnumerable<T>(child, o);
                break;
              case "Filter":
                // The filter must convert to a Functor<T, bool>; it decides per element whether
                // that element belongs to the result.
                filter = sI.ConvertToFunctorToBool<T>(child, o);
                break;
              default:
                sI.Steerer.Error("GetCreateFilterEnumerableDocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                break;
            }
          }
          // A missing base sequence or filter yields an empty sequence instead of an error; e.g. a
          // BaseEnumerable child without a Filter child returns nothing.
          if ((baseEnumerable == null) || (filter == null))
          {
            return EmptyEnumerable<T>.Create();
          }
          return new FilterEnumerable<T>(baseEnumerable, filter);
        });
      return command;
    }
    
    /// <summary>
    /// gets command to sort IEnumerable
    /// </summary>
    /// <typeparam name="T">type of IEnumerable to sort</typeparam>
    public static DocumentedCommand GetCreateSortEnumerableFunctorDocumentedCommand<T>()
    {
      DocumentedCommand command = new DocumentedCommand("Create functor that sorts IEnumerable it is applied to");
      command.AddRole<IComparer<T>>("ElementComparer", "IComparer used to compare the elements of the IEnumerable");
      command.AddIndex("IEnumerable", "Sort");
      // create command functor
      command.SetFullCommandFunctor(
        delegate (SimpleInterpreter sI, XmlNode node)
        {
          IComparer<T> comparer = null;
          foreach (XmlNode child in node.ChildNodes)
          {
            object o = sI.Interpret(child);
            if (sI.GetRoleAttribute(child) == "ElementComparer")
            {
              // Children with any other role are interpreted and then ignored silently, unlike the
              // other commands, which report unexpected roles.
              comparer = sI.ConvertToIComparer<T>(node, o);
            }
          }
          if (comparer == null)
          {
            // Without an ElementComparer the default comparer for T is used, so T must then be
            // comparable by Comparer<T>.Default.
            comparer = Comparer<T>.Default;
          }
          // The comparer is fixed once when the command runs; the returned functor reuses it for
          // every sequence it is later applied to.
          return 
            new Functor<IEnumerable<T>, IEnumerable<T>>(
              delegate (IEnumerable<T> eN)
                {
                  // OrderBy is deferred and stable: the sort happens each time the result is
                  // enumerated, and elements that compare equal keep their input order.
                  return 
                    eN.OrderBy(
                      x => x, comparer);
                }
              );
        });
      return command;
    }

  } // IEnumerableCommands
} // torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
