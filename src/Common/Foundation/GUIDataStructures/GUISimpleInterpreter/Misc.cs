/*
 * Builds GUI objects for SimpleInterpreter XML commands: property and hierarchy columns, colors,
 * pens, image tags, event functors for view controllers, and properties that pick an IAppearance
 * functor per row. Most commands read their node's attributes first and then interpret each child
 * node, whose role attribute decides which setting the child's value overrides. The
 * DocumentedCommand getters only describe a command and store a functor; parsing happens later,
 * when the interpreter runs that functor for a node. The appearance commands derive a Bool3 state
 * from a bool or Bool3 property child and map it to ok, warning or error functors. They forward
 * that property's Changed events through the private RegisterEventHandler overloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Collections;
using System.Windows.Forms;


using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.GUIDataStructures;
using torneTec.Common.Foundation.GUIDataStructures.Column;
using torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper;
using torneTec.Common.Foundation.GUIDataStructures.Misc;

namespace torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter
{
  /// <summary>
  /// Some commands that could not be put in the other classes.
  /// </summary>
  /// <ingroup grpSimpleInterpreterPl_preGUII>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Misc
	{
    #region Constructors/Destructors

    /// <summary>
    /// Constructor accepting an instance of <see cref="SimpleInterpreter"/> that is used for further interpretations. 
    /// </summary>
    /// <param name="sI">Instance to be used for later interpretations</param>
    public Misc(SimpleInterpreter sI)
    {
      // Kept for the hierarchy column command, whose functor calls this instance rather than the
      // interpreter passed to the functor.
      m_SimpleInterpreter = sI;
    }


    #endregion


    #region Properties

    /// <summary>
    /// Functor that can be used to modify local caption. May be null. 
    /// </summary>
    public Functor<string, XmlNode, string> InterpretPropertyColumnLocalCaptionTranslatorFunctor
    {
      // Both column commands read this when a column is built, so a translator set later affects
      // only columns built afterwards.
      get{ return m_InterpretPropertyColumnLocalCaptionTranslatorFunctor; }
      set{ m_InterpretPropertyColumnLocalCaptionTranslatorFunctor = value; }
    }

    #endregion


    #region Public/Internal methods

    /// <summary>
    /// Try to interpret the current node as <see cref="IColumn{T}"/>.
    /// </summary>
    /// <example>
    /// <code>
    /// <SImpl Command="PropertyColumn" LocalCaption="MyColumn" LocalWidth="120">MyDatas</SImpl>
    /// </code>
    /// leads to a column based on the data found in variable <c>MyDatas</c>. 
    /// </example>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    [SICmdShortDescription("Create PropertyColumn from IProperty")]
    [SICmdArgument("LocalCaption", typeof(string), "Caption for column")]
    [SICmdArgument("LocalWidth", typeof(int), "Width of column")]
    [SICmdArgument("ForceNotEditable", typeof(bool), "Force that column cannot be edited (default false)")]
    [SICmdRole("LocalTransaction", typeof(ITransaction), "Object used for local transactions")]
    [SICmdRole("ExplicitTransaction", typeof(ITransaction), "Object used for explicit transactions")]
    [SICmdRole("Property", null, "IProperty to get a column for")]
    [SICmdReturn(null, "IColumn implemented based on IProperty")]
    [SICmdIndex("TreeView")]
    public object InterpretPropertyColumn<T>(SimpleInterpreter sI, XmlNode node)
    {
      object retVal;
      // Stays null unless some child with an unrecognized role supplies it; the column is then
      // constructed with a null property.
      IProperty<T,object> prop = null;
      string localCaption = sI.GetStringAttribute(node, "LocalCaption", null);
      // -2 marks 'no width given' and is checked again before SetLocalWidth, so an explicit width
      // of -2 never reaches the column.
      int localWidth = sI.GetIntAttribute(node, "LocalWidth", -2);
      bool forceNotEditable = sI.GetBoolAttribute(node, "ForceNotEditable", false);
      ITransaction localTransaction = null;
      ITransaction explicitTransaction = null;

      // children are interpreted after the attributes, so caption and width given as child override the attributes
      foreach(XmlNode child in node.ChildNodes)
      {
        // Every child is interpreted before its role is inspected, so each child's side effects
        // happen even when its value ends up unused.
        object val = sI.Interpret(child);
        switch(sI.GetRoleAttribute(child))
        {
          case "LocalCaption": localCaption = val as string; break;
          // Only a boxed int is accepted; a long, a string or null leaves the width from the
          // attribute or from an earlier child.
          case "LocalWidth": if(val!=null && val.GetType()==typeof(int)) localWidth = (int)val; break;
          // Unboxing cast: a child value that is not a bool throws here, unlike the other roles,
          // which fall back to null.
          case "ForceNotEditable": forceNotEditable = (bool)val; break;
          case "LocalTransaction": localTransaction = val as ITransaction; break;
          case "ExplicitTransaction": explicitTransaction = val as ITransaction; break;
          // Any other role, including no role, counts as the property; with several such children
          // the last one wins, and a value of another type resets it to null.
          default: prop = val as IProperty<T,object>; break;
        }
      }

      PropertyColumn<T> retColumn = new PropertyColumn<T>(prop);

      if(localCaption!=null)
      {
        // The translator gets the caption and the whole command node and its result replaces the
        // caption; it only runs when a caption came from an attribute or a child.
        if(InterpretPropertyColumnLocalCaptionTranslatorFunctor!=null) localCaption = InterpretPropertyColumnLocalCaptionTranslatorFunctor.Invoke(localCaption, node);
        retColumn.SetLocalCaption(localCaption);
      }
      if(localWidth!=-2) retColumn.SetLocalWidth(localWidth);
      // These three are assigned even when nothing was given, so false and null transactions are
      // then written to the column.
      retColumn.ForceNotEditable = forceNotEditable;
      retColumn.LocalTransaction = localTransaction;
      retColumn.ExplicitTransaction = explicitTransaction;
      return retColumn;
    }

    /// <summary>
    /// Get a documented command to interpret a hierarchy property column. 
    /// </summary>
    /// <returns></returns>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    public DocumentedCommand GetHierarchyPropertyColumnDocumentedCommand<T>()
    {
      // The command carries the documentation of its arguments and roles plus a full-command
      // functor; no node is read until the interpreter runs that functor.
      DocumentedCommand docuCmd = new DocumentedCommand("Create a HierarchyPropertyColumn based on an IProperty");
      docuCmd.AddArgument<string>("LocalCaption", "Caption of column overriding caption derived from used IProperty", null);
      docuCmd.AddArgument<int>("LocalWidth", "Width of column overriding width derived from used IProperty", null);
      docuCmd.AddArgument<bool>("ForceNotEditable", "If true the column is not editable independent of the used IProperty", null);
      docuCmd.AddRole<ITransaction>("LocalTransaction", "Transaction to be used when accessing the column", null);
      docuCmd.AddRole<ITransaction>("ExplicitTransaction", "Transaction to be used when accessing the column", null);
      docuCmd.AddRole<IProperty<IEnumerable<T>, object>>("Property", "Property used to really implement the column", null);

      // Same flow as InterpretPropertyColumn, but for a property over sequences of T and a
      // HierarchyPropertyColumn. Attribute reads, child interpretation and role lookups go through
      // m_SimpleInterpreter; the sI argument is not used.
      docuCmd.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node) {
        IProperty<IEnumerable<T>,object> prop = null;
        string localCaption = m_SimpleInterpreter.GetStringAttribute(node, "LocalCaption", null);
        // As in InterpretPropertyColumn, -2 means no width and is filtered out before
        // SetLocalWidth.
        int localWidth = m_SimpleInterpreter.GetIntAttribute(node, "LocalWidth", -2);
        bool forceNotEditable = m_SimpleInterpreter.GetBoolAttribute(node, "ForceNotEditable", false);
        ITransaction localTransaction = null;
        ITransaction explicitTransaction = null;

        foreach(XmlNode child in node.ChildNodes)
        {
          object val = m_SimpleInterpreter.Interpret(child);
          switch(m_SimpleInterpreter.GetRoleAttribute(child))
          {
            case "LocalCaption": localCaption = val as string; break;
            case "LocalWidth": if(val!=null && val.GetType()==typeof(int)) localWidth = (int)val; break;
            case "ForceNotEditable": forceNotEditable = (bool)val; break;
            case "LocalTransaction": localTransaction = val as ITransaction; break;
            case "ExplicitTransaction": explicitTransaction = val as ITransaction; break;
            // Unrecognized or missing roles supply the property; a value that is not an
            // IProperty<IEnumerable<T>, object> makes it null.
            default: prop = val as IProperty<IEnumerable<T>, object>; break;
          }
        }

        HierarchyPropertyColumn<T> retColumn = new HierarchyPropertyColumn<T>(prop);

        if(localCaption!=null)
        {
          // The translator is read when the functor runs, not when this command object is created.
          if(InterpretPropertyColumnLocalCaptionTranslatorFunctor!=null) localCaption = InterpretPropertyColumnLocalCaptionTranslatorFunctor.Invoke(localCaption, node);
          retColumn.SetLocalCaption(localCaption);
        }
        if(localWidth!=-2) retColumn.SetLocalWidth(localWidth);
        retColumn.ForceNotEditable = forceNotEditable;
        retColumn.LocalTransaction = localTransaction;
        retColumn.ExplicitTransaction = explicitTransaction;
        return retColumn;
      }
      );
      return docuCmd;
    }

    /// <summary>
    /// Supports handling
    /// <SImpl Command="ViewControllerEventFunctor"/>
    /// when used with view controllers.
    /// Use it like
    /// <SImpl Command="MethodInvocationEventHandler">ViewControllerEventFunctor></SImpl>
    /// </summary>
    /// <param name="sI"></param>
    /// <param name="node"></param>
    /// <returns></returns>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    [SICmdShortDescription("Create a VoidFunctor<Object, ViewControllerEventArgs>")]
    [SICmdLongDescription("Create a VoidFunctor<Object, ViewControllerEventArgs> f that does the following: "
      + "- Create new scope; "
      + "- Create variable 'sender' and assign first parameter; "
      + "- Create variable 'EventArgs' and assign second parameter; "
      + "- Interpret all the children"
      )]
    [SICmdIndex("Create", "Menu", "Event")]
    public object InterpretViewControllerEventFunctor(SimpleInterpreter sI, XmlNode node)
    {
      // The returned functor interprets the node's children each time it is invoked; sI and node
      // are captured, so the same interpreter instance serves every event.
      return new VoidFunctor<Object, ViewControllerEventArgs>(
        delegate(Object sender, ViewControllerEventArgs eA) {
          try
          {
            // A fresh scope per invocation keeps 'sender', 'EventArgs' and 'Args' of one event
            // from staying visible to the next.
            sI.PushNewScope();
            sI.CreateVariable("sender", sender);
            sI.CreateVariable("EventArgs", eA);
            Control ctrl = sender as Control;
            // 'Args' exists only when the sender is a Control. The appearance property commands
            // below call Args with "this" and cast the result to Control, so they depend on a
            // scope where it is defined.
            if(ctrl!=null) sI.CreateVariable("Args", AdditionalControlData.GetAdditionalDataAsFunction(ctrl));
            // The children's results are discarded; only their side effects count.
            sI.GetInterpretAllChildren(node);
          }
          finally
          {
            // Runs even when a child throws, so the scope pushed above is always removed and the
            // interpreter's scope stack stays balanced.
            sI.PopScope();
          }
        }
      );
    }

    /// <summary>
    /// Interpret a color. 
    /// </summary>
    /// <param name="sI">Instance of <see cref="SimpleInterpreter"/> used</param>
    /// <param name="node">XmlNode to interpret</param>
    /// <returns>Resulting color</returns>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    [SICmdShortDescription("Create a Color instance")]
    [SICmdArgument("ColorName", typeof(string), "Name of color to return")]
    [SICmdArgument("Alpha", typeof(int), "Alpha value of color (0-255)")]
    [SICmdArgument("Red", typeof(int), "Red value")]
    [SICmdArgument("Green", typeof(int), "Green value")]
    [SICmdArgument("Blue", typeof(int), "Blue value")]
    [SICmdRole("BaseColor", typeof(Color), "Base color to apply alpha value to")]
    [SICmdReturn(typeof(Color), "Created color")]
    public object InterpretColor(SimpleInterpreter sI, XmlNode node)
    {
      // Three sources, checked in this order: a ColorName beats everything, then a BaseColor with
      // the alpha applied, then the separate Alpha, Red, Green and Blue values.
      string colorName = sI.GetStringAttribute(node, "ColorName", null);
      bool argbUsed = false;
      Color argb = new Color();
      // With no attributes or children the defaults give FromArgb(255, 0, 0, 0), an opaque black.
      int a = sI.GetIntAttribute(node, "Alpha", 255);
      int r = sI.GetIntAttribute(node, "Red", 0);
      int g = sI.GetIntAttribute(node, "Green", 0);
      int b = sI.GetIntAttribute(node, "Blue", 0);

      foreach(XmlNode child in node.ChildNodes)
      {
        object varValue = sI.Interpret(child);
        switch(sI.GetRoleAttribute(child))
        {
          // A child ColorName overrides the attribute and goes through the interpreter's string
          // conversion.
          case "ColorName": colorName = sI.ConvertToString(varValue); break;
          case "BaseColor":
            // Unboxing cast: a BaseColor child whose value is not a Color throws here.
            argb = (Color)varValue;
            argbUsed = true;
            break;
          case "Alpha": a = sI.ConvertToInt(child, varValue); break;
          case "Red": r = sI.ConvertToInt(child, varValue); break;
          case "Green": g = sI.ConvertToInt(child, varValue); break;
          case "Blue": b = sI.ConvertToInt(child, varValue); break;
          // An unknown role is reported to sI.Steerer with the role and the child; the colors
          // already collected are kept.
          default: sI.Steerer.Error("InterpretColor: Unexpected child role", sI.GetRoleAttribute(child), child);break;
        }
      }
      // Once a name is present, every ARGB input is ignored, Alpha included.
      if(colorName!=null)
      { return Color.FromName(colorName); }
      if(argbUsed)
      { return Color.FromArgb(a, argb);}
      // Color.FromArgb throws ArgumentException when any component lies outside 0 to 255, for
      // example Red 300.
      return Color.FromArgb(a, r, g, b);
    }

		/// <summary>
		/// A documented command for creating a <see cref="System.Drawing.Pen"/>.
		/// </summary>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    public DocumentedCommand GetPenDocumentedCommand()
    {
      // The builder collects the documentation and roles; its Command is returned, and CommandFunc
      // runs for each interpreted Pen node.
      DocumentedCommandBuilder builder = new DocumentedCommandBuilder("Pen");
      builder.ShortDescription = "Creates a new instance of a System.Drawing.Pen given a System.Drawing.Color and width (Int).";
      builder.AddIndex("Creation", "Pen");

			builder.SetReturn<System.Drawing.Pen>("Returns a new Pen instance with the given Color and width.", null);

			// AddRole returns an accessor that, given the run context and a default value, yields
			// the role's value.
			Func<DocumentedCommandBuilderContext, int, int> widthFunc = builder.AddRole<int>("Width", "The pen's intended width.", null);
			Func<DocumentedCommandBuilderContext, Color, Color> colorFunc = builder.AddRole<Color>("Color", "The pen's intended System.Drawing.Color.", null);

			builder.CommandFunc = context =>
      {
        // -1 is the default for a missing Width role; 0 or any other value is passed to the
        // Pen(Color, float) constructor.
        var width = widthFunc(context, -1);
        // With no Color role the pen is black.
        var color = colorFunc(context, Color.Black);

				if (width != -1)
				{
					return new Pen(color, width);
				}
				else
				{
			    // Pen(Color) gives a pen of width 1.
			    return new Pen(color);
				}
			};

			return builder.Command;
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Interpret functor manipulating IAppearance
    /// </summary>
    /// <param name="sI"></param>
    /// <param name="node"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    private VoidFunctor<IAppearance> GetAsIAppearanceFunctor(SimpleInterpreter sI, XmlNode node, object v)
    {
      // An as-cast: a value of any other type becomes null, and the appearance state that uses it
      // then changes nothing.
      return v as VoidFunctor<IAppearance>;
    }

    /// <summary>
    /// Interpret extended function manipulating IAppearance 
    /// </summary>
    /// <param name="sI"></param>
    /// <param name="node"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    private VoidFunctor<IAppearance, T, IColumn<T>, bool> GetAsExtendedIAppearanceFunctor<T>(SimpleInterpreter sI, XmlNode node, object v)
    {
      // Same as above for the four-argument form used with sequences; a mismatching type yields
      // null and leaves that state without a functor.
      return v as VoidFunctor<IAppearance, T, IColumn<T>, bool>;
    }

    /// <summary>
    /// Register event handler of property "prop" at "sP" using IProperty that uses a pair of the specified index and an element to determine a return value
    /// </summary>
    /// <param name="sP"></param>
    /// <param name="prop"></param>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    private void RegisterEventHandler<T,R>(SimpleProperty<Pair<int,T>, VoidFunctor<IAppearance>> sP, IProperty<Pair<int,T>, R> prop)
    {
      // The handler ignores its arguments and raises sP's event with null, so any change in prop
      // marks the whole appearance property as changed.
      VoidFunctor<object, PropertyChangedEventArgs<Pair<int, T>, R>> eH = delegate(object sender, PropertyChangedEventArgs<Pair<int, T>, R> e){
        sP.RaiseEvent(null);
      };
      // Subscription happens only when the wrapper connects. eH is kept in a local so that the
      // unconnect removes the same delegate instance it added. These assignments replace earlier
      // functors, so only the property registered last is forwarded.
      sP.ChangedWrapper.ConnectFunctor = delegate(object a){ prop.Changed += eH;};
      sP.ChangedWrapper.UnConnectFunctor = delegate(object a){ prop.Changed -= eH;};
    }

    /// <summary>
    /// Register event handler of property "prop" at "sP" using IProperty that uses an element to determine a return value
    /// </summary>
    /// <param name="sP"></param>
    /// <param name="prop"></param>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    private void RegisterEventHandler<T, R>(SimpleProperty<Pair<int, T>, VoidFunctor<IAppearance>> sP, IProperty<T, R> prop)
    {
      // Same forwarding for a property keyed by the element alone rather than by an index and
      // element pair.
      VoidFunctor<object, PropertyChangedEventArgs<T, R>> eH = delegate(object sender, PropertyChangedEventArgs<T, R> e){
        sP.RaiseEvent(null);
      };
      // Connect and unconnect again replace any functors set earlier on sP.
      sP.ChangedWrapper.ConnectFunctor = delegate(object a){ prop.Changed += eH;};
      sP.ChangedWrapper.UnConnectFunctor = delegate(object a){ prop.Changed -= eH;};
    }

    /// <summary>
    /// Register event handler of property "prop" at "sP" using IProperty that uses a pair of the specified index and an element to determine a return value
    /// </summary>
    /// <param name="sP"></param>
    /// <param name="prop"></param>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    private void RegisterEventHandler<T, R>(SimpleProperty<IEnumerable<T>, VoidFunctor<IAppearance, T, IColumn<T>, bool>> sP, IProperty<Pair<int, T>, R> prop)
    {
      // Overload for the sequence-keyed appearance property with a property keyed by index and
      // element pairs; every change raises sP's event with null.
      VoidFunctor<object, PropertyChangedEventArgs<Pair<int, T>, R>> eH = delegate(object sender,
        PropertyChangedEventArgs<Pair<int, T>, R> e)
      {
        sP.RaiseEvent(null);
      };
      // Last registration wins here as well, matching the mapToBool3 that the caller keeps.
      sP.ChangedWrapper.ConnectFunctor = delegate(object a) { prop.Changed += eH; };
      sP.ChangedWrapper.UnConnectFunctor = delegate(object a) { prop.Changed -= eH; };
    }

    /// <summary>
    /// Register event handler of property "prop" at "sP" using IProperty that uses an element to determine a return value
    /// </summary>
    /// <param name="sP"></param>
    /// <param name="prop"></param>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    private void RegisterEventHandler<T, R>(SimpleProperty<IEnumerable<T>, VoidFunctor<IAppearance, T, IColumn<T>, bool>> sP, IProperty<T, R> prop)
    {
      // Overload for the sequence-keyed appearance property with an element-keyed property.
      VoidFunctor<object, PropertyChangedEventArgs<T, R>> eH = delegate(object sender, PropertyChangedEventArgs<T, R> e) {
        sP.RaiseEvent(null);
      };
      // Deferred subscribe and unsubscribe through the wrapper, using the one delegate instance
      // eH.
      sP.ChangedWrapper.ConnectFunctor = delegate(object a) { prop.Changed += eH; };
      sP.ChangedWrapper.UnConnectFunctor = delegate(object a) { prop.Changed -= eH; };
    }
    #endregion

    /// <summary>
    /// Get a documented command creating an IProperty that returns a functor manipulating IAppearance in standard way for a TreeView. 
    /// </summary>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    public DocumentedCommand DocumentedCommandGetStandardTreeViewIAppearanceSequenceFunctorProperty<T>()
    {
      // The resulting property grays text in unselected cells: cut items found on the clipboard in
      // the first visible column, and non-editable cells in other columns.
      DocumentedCommand docuCmd = new DocumentedCommand("Create IProperty returning functor manipulating IAppearance in standard way for TreeView");
      docuCmd.AddArgument<Functor<T, object>>("ToOjectFunctor", "Functor that is used to convert element to object to test if it is in the clipboard (attribute value 'Identity' specifies the identity)",null);
      docuCmd.SetReturn<IProperty<IEnumerable<T>, VoidFunctor<IAppearance, T, IColumn<T>, bool>>>("Property that calculates functor manipulating IAppearance", null);
      docuCmd.AddIndex("IAppearance", "IProperty");

      docuCmd.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
      {
        Functor<T, object> toObjectConverter = null;

        // Only the exact attribute value 'Identity' installs the identity converter; any other
        // value leaves it null.
        if(sI.GetStringAttribute(node,"ToOjectFunctor", null)=="Identity")
        {
          toObjectConverter = delegate(T t) {return t;};
        }
        foreach(XmlNode child in node.ChildNodes)
        {
          object fun = sI.Interpret(child);
          // A child with role 'ToObjectFunctor' is handled after the attribute and so overrides
          // it; any other role is reported as an error.
          if(sI.GetRoleAttribute(child)=="ToObjectFunctor")
          {
            toObjectConverter = sI.ConvertToFunctor<T,object>(child, fun);
          }
          else
          {
            sI.Steerer.Error("DocumentedCommandGetStandardTreeViewIAppearanceSequenceFunctorProperty<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
          }
        }
        // The getter ignores the sequence it receives and returns the same behaviour for every
        // input.
        Functor<IEnumerable<T>, VoidFunctor<IAppearance,T,IColumn<T>,bool>> getter = delegate(IEnumerable<T> eN)
        {
          return delegate(IAppearance appearance1, T v1, IColumn<T> col1, bool slcted1) 
          {
            // Selected cells keep their appearance untouched.
            if(!slcted1)
            {
              // i starts at -1, a value that passes neither the == 0 test nor the > 0 test below.
              int i=-1;
              col1.AdditionaInformationTyped<int>("VisibleIndex", ref i);
              // Clipboard graying needs all of: the first visible column, a converter, and Move
              // among the CopyPasteHelper's allowed effects. Copy|Move passes this test; Copy
              // alone does not.
              if(i==0 && toObjectConverter!=null && (int)(CopyPasteHelper.CopyPasteHelper.AllowedEffects & DragDropEffects.Move) == (int)DragDropEffects.Move)
              {
                // Only clipboard data that is an IReadSet<object> is checked; anything else skips
                // the test.
                IReadSet<object> readSet = GUIInterfaces.CopyPaste.GetDataFromClipboard() as IReadSet<object>;
                if(readSet!=null)
                {
                  object obj = toObjectConverter(v1);
                  if(readSet.IsIn(obj))
                  {
                    appearance1.ForeColor = Color.Gray;
                  }
                }
              }
              // Non-editable cells are grayed only in columns after the first visible one.
              if(!col1.IsEditable(v1) && i>0)
              {
                appearance1.ForeColor = Color.Gray;
              }
            }
          };
        };
        SimpleProperty<IEnumerable<T>, VoidFunctor<IAppearance,T,IColumn<T>,bool>> retProp = new SimpleProperty<IEnumerable<T>, VoidFunctor<IAppearance,T,IColumn<T>,bool>>();
        // The property only computes values through this getter; it registers no change events.
        retProp.SetGetterFunction(getter);

        return retProp;
      }
      );
      return docuCmd;
    }

    /// <summary>
    /// Get a documented IProperty function. 
    /// </summary>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    public DocumentedCommand DocumentedCommandGetIAppearanceSequenceFunctorProperty<T>()
    {
      DocumentedCommand docuCmd = new DocumentedCommand("Create IProperty returning functor manipulating IAppearance");
      docuCmd.AddRole<VoidFunctor<IAppearance>>("OkAppearanceFunctor", "Functor applied when state is Ok and not selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("OkAppearanceFunctorSelected", "Functor applied when state is Ok and selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("WarningAppearanceFunctor", "Functor applied when state is Warning and not selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("WarningAppearanceFunctorSelected", "Functor applied when state is Warning and selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("ErrorAppearanceFunctor", "Functor applied when state is Error and not selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("ErrorAppearanceFunctorSelected", "Functor applied when state is Error and selected", null);

      docuCmd.AddRole<IProperty<T, bool>>("BoolProperty", "IProperty calculating if a value is OK or has a problem", "IProperty used to calculate the appearance functor to be used. If the node representing this role has attribute 'IsWarningProperty' set to true (default is false), true represents OK state and false represents Warning state." +
       "Otherwise true represents OK state and false reprsents Error state.");
      docuCmd.AddRole<IProperty<Pair<int, T>, bool>>("ExtendedBoolProperty", "IProperty calculating if a value is OK or has a problem", "IProperty used to calculate the appearance functor to be used. If the node representing this role has attribute 'IsWarningProperty' set to true (default is false), true represents OK state and false represents Warning state." +
        "Otherwise true represents OK state and false reprsents Error state.");
      docuCmd.AddRole<IProperty<T, Bool3>>("Bool3Property", "IProperty calculating if a value is OK or has a problem");
      docuCmd.AddRole<IProperty<Pair<int, T>, Bool3>>("ExtendedBool3Property", "IProperty calculating if a value is OK or has a problem");
      docuCmd.SetReturn<IProperty<IEnumerable<T>, VoidFunctor<IAppearance, T, IColumn<T>, bool>>>("Property that calculates functor manipulating IAppearance", null);
      docuCmd.AddIndex("IAppearance", "IProperty");

      docuCmd.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
      {
        // Defaults: ok states change nothing, warning paints a yellow background, error paints a
        // red background, and a selected error uses red text. Selected warnings change nothing.
        VoidFunctor<IAppearance, T, IColumn<T>, bool> okAppearanceFunctor = null;
        VoidFunctor<IAppearance, T, IColumn<T>, bool> okAppearanceFunctorSlcted = null;
        VoidFunctor<IAppearance, T, IColumn<T>, bool> warningAppearanceFunctor = delegate(IAppearance appearance, T v, IColumn<T> col, bool slcted) {appearance.BackColor = Color.Yellow;};
        VoidFunctor<IAppearance, T, IColumn<T>, bool> warningAppearanceFunctorSlcted = null;
        VoidFunctor<IAppearance, T, IColumn<T>, bool> errorAppearanceFunctor = delegate(IAppearance appearance, T v, IColumn<T> col, bool slcted) {appearance.BackColor = Color.Red;};
        VoidFunctor<IAppearance, T, IColumn<T>, bool> errorAppearanceFunctorSlcted = delegate(IAppearance appearance, T v, IColumn<T> col, bool slcted) {appearance.ForeColor = Color.Red;};
        // Needs a variable 'Args' in the current scope, callable with "this" and returning a
        // Control. Without it the as-cast gives null and Apply throws; a non-Control result makes
        // the cast throw.
        Control ctrl = (Control)(sI.CurrentScope.Contents("Args") as IFunction<string, object>).Apply("this");

        // Until a property child replaces it, every sequence maps to True, which selects the ok
        // functors.
        Functor<IEnumerable<T>, Bool3> mapToBool3 = delegate(IEnumerable<T> a) {return Bool3.True;};
        // The anonymous methods capture the variables themselves, so functors and mapToBool3
        // assigned in the loop below are still seen by this getter.
        Functor<IEnumerable<T>, VoidFunctor<IAppearance,T,IColumn<T>,bool>> getter = 
          delegate(IEnumerable<T> p) {
            // The state is computed once per sequence when the getter runs, before the returned
            // functor is applied to any cell.
            Bool3 state = mapToBool3(p);
            return delegate(IAppearance apperance1, T v1,IColumn<T> col1, bool slcted1) 
            {
              VoidFunctor<IAppearance, T, IColumn<T>, bool> appear = null;
              if(slcted1)
              {
                // Mapping: True gives ok, Unknown gives warning, and anything else gives error;
                // the slcted1 flag picks the selected set.
                if(state.IsTrue) appear = okAppearanceFunctorSlcted;
                else if(state.IsUnknown) appear = warningAppearanceFunctorSlcted;
                else appear = errorAppearanceFunctorSlcted;
              }
              else
              {
                if(state.IsTrue) appear = okAppearanceFunctor;
                else if(state.IsUnknown) appear = warningAppearanceFunctor;
                else appear = errorAppearanceFunctor;
              }
              // A null functor, either a default or the result of a failed cast, leaves the
              // appearance unchanged.
              if(appear!=null) appear(apperance1, v1, col1, slcted1);
            };
          };
        // Created before the loop so that RegisterEventHandler can wire property changes to it.
        SimpleProperty<IEnumerable<T>, VoidFunctor<IAppearance,T,IColumn<T>,bool>> retProp = new SimpleProperty<IEnumerable<T>, VoidFunctor<IAppearance,T,IColumn<T>,bool>>();
        foreach(XmlNode child in node.ChildNodes)
        {
          // Each child is interpreted first; its role then decides which functor or state mapping
          // it replaces.
          object fun = sI.Interpret(child);
          string roleAttr = sI.GetRoleAttribute(child);


          switch(roleAttr)
          {
            case "OkAppearanceFunctor":
              okAppearanceFunctor = GetAsExtendedIAppearanceFunctor<T>(sI, child, fun);
              break;
            case "OkAppearanceFunctorSelected":
              okAppearanceFunctorSlcted = GetAsExtendedIAppearanceFunctor<T>(sI, child, fun);
              break;
            case "WarningAppearanceFunctor":
              warningAppearanceFunctor = GetAsExtendedIAppearanceFunctor<T>(sI, child, fun);
              break;
            case "WarningAppearanceFunctorSelected":
              warningAppearanceFunctorSlcted = GetAsExtendedIAppearanceFunctor<T>(sI, child, fun);
              break;
            case "ErrorAppearanceFunctor":
              errorAppearanceFunctor = GetAsExtendedIAppearanceFunctor<T>(sI, child, fun);
              break;
            case "ErrorAppearanceFunctorSelected":
              errorAppearanceFunctorSlcted = GetAsExtendedIAppearanceFunctor<T>(sI, child, fun);
              break;
            case "BoolProperty":
              IProperty<T,bool> prop = sI.ConvertToIProperty<T, bool>(child, fun);
              // A value that does not convert skips both the mapping and the event registration.
              if(prop==null) continue;
              {
                IFunction<T, bool> getterFunc = prop.GetterFunction;
                if(sI.GetBoolAttribute(child, "IsWarningProperty", false))
                {
                  // Only the first element of the sequence is checked. With IsWarningProperty,
                  // false maps to Unknown, so an unselected failing element gets the yellow
                  // warning background.
                  mapToBool3 = delegate(IEnumerable<T> p) { return getterFunc.Apply(p.AccessIndex(0)) ? Bool3.True : Bool3.Unknown; };
                }
                else
                {
                  // Without IsWarningProperty, the bool is wrapped straight into a Bool3.
                  mapToBool3 = delegate(IEnumerable<T> p) { return new Bool3(getterFunc.Apply(p.AccessIndex(0)));};
                }
              }
              // Changes of this property now raise retProp's event; a later property child
              // replaces both this mapping and this registration.
              RegisterEventHandler(retProp, prop);
              break;
            case "ExtendedBoolProperty":
              IProperty<Pair<int, T>, bool> extProp = sI.ConvertToIProperty<Pair<int, T>, bool>(child, fun);
              if(extProp==null) continue;
              {
                IFunction<Pair<int, T>, bool> getterFunc = extProp.GetterFunction;
                if(sI.GetBoolAttribute(child, "IsWarningProperty", false))
                {
                  mapToBool3 = delegate(IEnumerable<T> p)
                  {
                    // The extended property receives a pair of CompareEnumerables.Count1 of the
                    // sequence and its first element.
                    return getterFunc.Apply(FTuple.Get<int,T>((int)CompareEnumerables.Count1<T>(p),p.AccessIndex(0)))
                      ? Bool3.True : Bool3.Unknown;
                  };
                }
                else
                {
                  // Same pair as above, with the bool wrapped into a Bool3 directly.
                  mapToBool3 = delegate(IEnumerable<T> p) { return new Bool3(getterFunc.Apply(FTuple.Get<int, T>((int)CompareEnumerables.Count1<T>(p), p.AccessIndex(0))));};
                }
              }
              RegisterEventHandler(retProp, extProp);
              break;
            case "Bool3Property":
              IProperty<T,Bool3> prop3 = sI.ConvertToIProperty<T, Bool3>(child, fun);
              if(prop3==null) continue;
              {
                IFunction<T, Bool3> getterFunc = prop3.GetterFunction;
                  // A Bool3 property supplies the state itself, for the first element only.
                  mapToBool3 = delegate(IEnumerable<T> p) {return getterFunc.Apply(p.AccessIndex(0));};
              }
              RegisterEventHandler(retProp, prop3);
              break;
            case "ExtendedBool3Property":
              IProperty<Pair<int,T>,Bool3> xProp3 = sI.ConvertToIProperty<Pair<int, T>, Bool3>(child, fun);
              if(xProp3==null) continue;
              {
                IFunction<Pair<int, T>, Bool3> getterFunc = xProp3.GetterFunction;
                // Extended Bool3 form: the pair of Count1 and the first element goes to the
                // property, and its Bool3 is used unchanged.
                mapToBool3 = delegate(IEnumerable<T> p) {return getterFunc.Apply(FTuple.Get<int,T>((int)CompareEnumerables.Count1<T>(p),p.AccessIndex(0)));};
              }
              RegisterEventHandler(retProp, xProp3);
              break;
            // Unknown roles are reported to the Steerer; the loop goes on with the next child.
            default: sI.Steerer.Error("DocumentedCommandGetIAppearanceSequenceFunctorProperty<T>: Unexpected child role", sI.GetRoleAttribute(child), child);break;
          }
        }
        if(getter==null) return null;
        // The getter is installed after all children have been processed.
        retProp.SetGetterFunction(getter);

        return retProp;
      }
      );
      return docuCmd;
    }

    /// <summary>
    /// Get a function that may be used to add complex color depending appearance to a grid node.
    /// </summary>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    public DocumentedCommand DocumentedCommandGetIAppearanceLevelledFunctorProperty<T>()
    {
      // Row-level variant: the property maps index and element pairs to a plain IAppearance
      // functor and decides selection by itself.
      DocumentedCommand docuCmd = new DocumentedCommand("Create IProperty returning functor manipulating IAppearance");
      docuCmd.AddRole<VoidFunctor<IAppearance>>("OkAppearanceFunctor", "Functor applied when state is Ok and not selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("OkAppearanceFunctorSelected", "Functor applied when state is Ok and selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("WarningAppearanceFunctor", "Functor applied when state is Warning and not selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("WarningAppearanceFunctorSelected", "Functor applied when state is Warning and selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("ErrorAppearanceFunctor", "Functor applied when state is Error and not selected", null);
      docuCmd.AddRole<VoidFunctor<IAppearance>>("ErrorAppearanceFunctorSelected", "Functor applied when state is Error and selected", null);

      docuCmd.AddRole<IProperty<T, bool>>("BoolProperty", "IProperty calculating if a value is OK or has a problem", "IProperty used to calculate the appearance functor to be used. If the node representing this role has attribute 'IsWarningProperty' set to true (default is false), true represents OK state and false represents Warning state." +
       "Otherwise true represents OK state and false reprsents Error state.");
      docuCmd.AddRole<IProperty<Pair<int, T>, bool>>("ExtendedBoolProperty", "IProperty calculating if a value is OK or has a problem", "IProperty used to calculate the appearance functor to be used. If the node representing this role has attribute 'IsWarningProperty' set to true (default is false), true represents OK state and false represents Warning state." +
        "Otherwise true represents OK state and false reprsents Error state.");
      docuCmd.AddRole<IProperty<T, Bool3>>("Bool3Property", "IProperty calculating if a value is OK or has a problem");
      docuCmd.AddRole<IProperty<Pair<int, T>, Bool3>>("ExtendedBool3Property", "IProperty calculating if a value is OK or has a problem");
      docuCmd.SetReturn<IProperty<Pair<int, T>, VoidFunctor<IAppearance>>>("Property that calculates functor manipulating IAppearance", null);
      docuCmd.AddIndex("IAppearance", "IProperty");

      docuCmd.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
      {
        VoidFunctor<IAppearance> okAppearanceFunctor = null;
        VoidFunctor<IAppearance> okAppearanceFunctorSlcted = null;
        // Same defaults as the sequence command: yellow or red background for warning or error,
        // and red text for a selected error.
        VoidFunctor<IAppearance> warningAppearanceFunctor = delegate(IAppearance appearance) {appearance.BackColor = Color.Yellow;};
        VoidFunctor<IAppearance> warningAppearanceFunctorSlcted = null;
        VoidFunctor<IAppearance> errorAppearanceFunctor = delegate(IAppearance appearance) {appearance.BackColor = Color.Red;};
        VoidFunctor<IAppearance> errorAppearanceFunctorSlcted = delegate(IAppearance appearance) {appearance.ForeColor = Color.Red;};
        // Same precondition as above: 'Args' must exist in the current scope and map "this" to a
        // Control.
        Control ctrl = (Control)(sI.CurrentScope.Contents("Args") as IFunction<string, object>).Apply("this");

        // indicate which rows are selected
        ISelectionProvider<T> selProv = ctrl as ISelectionProvider<T>;
        // Selection is known only when the control implements ISelectionProvider<T>; otherwise
        // every row uses the unselected functors.
        IReadSet<T> selection = null;
        if(selProv!=null) selection = selProv.SelectionReadSet;

        // Defaults to True, so rows use the ok functors until a property child is given.
        Functor<Pair<int, T>, Bool3> mapToBool3 = delegate(Pair<int, T> a) { return Bool3.True; };
        Functor<Pair<int, T>, VoidFunctor<IAppearance>> getter =
          delegate(Pair<int ,T> p)
          {
            // Evaluated on every getter call, so the current selection and property values are
            // used each time.
            Bool3 state = mapToBool3(p);
            VoidFunctor<IAppearance> appear = null;
            // check for selection of element directly, as normally if element is selected also ForeColor and similar is changed (but not automatically handled for VoidFunctors)
            if(selection!=null && selection.IsIn(p.Second))
            {
              if(state.IsTrue) appear = okAppearanceFunctorSlcted;
              else if(state.IsUnknown) appear = warningAppearanceFunctorSlcted;
              else appear = errorAppearanceFunctorSlcted;
            }
            else
            {
              if(state.IsTrue) appear = okAppearanceFunctor;
              else if(state.IsUnknown) appear = warningAppearanceFunctor;
              else appear = errorAppearanceFunctor;
            }
            // Returns the chosen functor, possibly null, for the caller to apply, instead of
            // applying it here.
            return appear;
          };
        SimpleProperty<Pair<int, T>, VoidFunctor<IAppearance>> retProp = new SimpleProperty<Pair<int,T>, VoidFunctor<IAppearance>>();
        foreach(XmlNode child in node.ChildNodes)
        {
          // Interpreted before the role switch, so even children with unknown roles run.
          object fun = sI.Interpret(child);
          string roleAttr = sI.GetRoleAttribute(child);


          switch(roleAttr)
          {
            case "OkAppearanceFunctor":
              okAppearanceFunctor = GetAsIAppearanceFunctor(sI, child, fun);
              break;
            case "OkAppearanceFunctorSelected":
              okAppearanceFunctorSlcted = GetAsIAppearanceFunctor(sI, child, fun);
              break;
            case "WarningAppearanceFunctor":
              warningAppearanceFunctor = GetAsIAppearanceFunctor(sI, child, fun);
              break;
            case "WarningAppearanceFunctorSelected":
              warningAppearanceFunctorSlcted = GetAsIAppearanceFunctor(sI, child, fun);
              break;
            case "ErrorAppearanceFunctor":
              errorAppearanceFunctor = GetAsIAppearanceFunctor(sI, child, fun);
              break;
            case "ErrorAppearanceFunctorSelected":
              errorAppearanceFunctorSlcted = GetAsIAppearanceFunctor(sI, child, fun);
              break;
            case "BoolProperty":
              IProperty<T,bool> prop = sI.ConvertToIProperty<T, bool>(child, fun);
              if(prop==null) continue;
              {
                IFunction<T, bool> getterFunc = prop.GetterFunction;
                if(sI.GetBoolAttribute(child, "IsWarningProperty", false))
                {
                  // Element-keyed properties see only p.Second; the int half of the pair is
                  // ignored.
                  mapToBool3 = delegate(Pair<int, T> p) { return getterFunc.Apply(p.Second) ? Bool3.True : Bool3.Unknown; };
                }
                else
                {
                  mapToBool3 = delegate(Pair<int, T> p) { return new Bool3(getterFunc.Apply(p.Second));};
                }
              }
              // Forwards this property's Changed events to retProp; a later property child
              // replaces this registration.
              RegisterEventHandler(retProp, prop);
              break;
            case "ExtendedBoolProperty":
              IProperty<Pair<int, T>, bool> extProp = sI.ConvertToIProperty<Pair<int, T>, bool>(child, fun);
              if(extProp==null) continue;
              {
                IFunction<Pair<int, T>, bool> getterFunc = extProp.GetterFunction;
                if(sI.GetBoolAttribute(child, "IsWarningProperty", false))
                {
                  // Extended properties get the whole pair as it arrives, unlike the sequence
                  // command, which builds the pair itself.
                  mapToBool3 = delegate(Pair<int, T> p) { return getterFunc.Apply(p) ? Bool3.True : Bool3.Unknown; };
                }
                else
                {
                  mapToBool3 = delegate(Pair<int,T> p) { return new Bool3(getterFunc.Apply(p));};
                }
              }
              RegisterEventHandler(retProp, extProp);
              break;
            case "Bool3Property":
              IProperty<T,Bool3> prop3 = sI.ConvertToIProperty<T, Bool3>(child, fun);
              if(prop3==null) continue;
              {
                IFunction<T, Bool3> getterFunc = prop3.GetterFunction;
                  // The Bool3 of the element is used directly as the state.
                  mapToBool3 = delegate(Pair<int, T> p) {return getterFunc.Apply(p.Second);};
              }
              RegisterEventHandler(retProp, prop3);
              break;
            case "ExtendedBool3Property":
              IProperty<Pair<int,T>,Bool3> xProp3 = sI.ConvertToIProperty<Pair<int, T>, Bool3>(child, fun);
              if(xProp3==null) continue;
              {
                IFunction<Pair<int, T>, Bool3> getterFunc = xProp3.GetterFunction;
                // The whole pair goes to the property and its Bool3 is used unchanged.
                mapToBool3 = delegate(Pair<int, T> p) {return getterFunc.Apply(p);};
              }
              RegisterEventHandler(retProp, xProp3);
              break;

            // Reported through the Steerer with the role and child; the remaining children are
            // still processed.
            default: sI.Steerer.Error("DocumentedCommandGetIAppearanceLevelledFunctorProperty<T>: Unexpected child role", sI.GetRoleAttribute(child), child);break;
          }
        }
        if(getter==null) return null;
        // Set after the loop; the getter still reads the captured variables when it is called
        // later.
        retProp.SetGetterFunction(getter);

        return retProp;
      }
      );
      return docuCmd;
    }

    /// <summary>
    /// Gets a <see cref="DocumentedCommand"/> to add an arbitrary <see cref="Image.Tag"/> to a given <see cref="Image"/>.
    /// </summary>
    /// <returns><see cref="DocumentedCommand"/>.</returns>
    /// <ingroup grpSimpleInterpreterCE_preGUII>
    public DocumentedCommand GetSetImageTagDocumentedCommand()
    {
      // No name is given to the builder here, unlike the Pen command.
      DocumentedCommandBuilder builder = new DocumentedCommandBuilder();

      builder.ShortDescription = "Sets the Tag property of a given Image instance before returning it.";
      builder.LongDescription = "Given an Image instance this command will set the Tag property (Image.Tag) and then return the instance.";

      // Accessor for the 'Value' role; it returns the given default when the role is absent.
      var imageFactory = builder.AddRole<Image>("Value", "The Image instance whose Tag property is to be set and then returned.", null);
      var tagValue = builder.AddAttribute<string>("Tag", "Used to Set the value of the property Image.Tag of the returned Image instance.", null);

      builder.AddIndex("Image", "Tag");

      builder.CommandFunc = (context) =>
      {
        // A missing Value role yields null, and the command then returns null without setting any
        // tag.
        var imageToUpdate = imageFactory(context, null);

        if (imageToUpdate == null)
        {
          return null;
        }

        // A missing Tag attribute sets the tag to null, replacing any tag the image had.
        imageToUpdate.Tag = tagValue(context, null);

        return imageToUpdate;
      };

      return builder.Command;
    }

    #region Private fields

    /// <summary>
    /// Instance of <see cref="SimpleInterpreter"/> used. 
    /// </summary>
    SimpleInterpreter m_SimpleInterpreter;

    /// <summary>
    /// Functor that can be used to modify local caption. May be null. 
    /// </summary>
    Functor<string, XmlNode, string> m_InterpretPropertyColumnLocalCaptionTranslatorFunctor;

    #endregion
  }
}
