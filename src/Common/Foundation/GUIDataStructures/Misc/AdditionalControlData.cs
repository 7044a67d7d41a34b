/*
 * Attaches a per-control store of named values to Windows Forms controls by keeping a ControlData
 * object in Control.Tag, created lazily and dropped when the control is disposed. Reads look at
 * the control's own values, then its inherit functions, then optionally its parents. Writes,
 * types, modifiers, event handlers and named methods can be redirected to another control, usually
 * the parent, through a forwarding functor. Each real value change runs the registered data
 * modifiers in ascending order so they can adjust dependent values, then raises one Changed event
 * carrying old and current values. XmlCommands exposes the main operations as SimpleInterpreter
 * commands, and the function and property views wrap the store for generic consumers.
 */
namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using System.Xml;

  using torneTec.Common.Foundation.BasicDataStructures;
  using torneTec.Common.Foundation.BasicDataStructures.Containers;
  using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
  using torneTec.Common.Foundation.BasicDataStructures.Function;
  using torneTec.Common.Foundation.BasicDataStructures.Misc;
  using torneTec.Common.Foundation.BasicDataStructures.Property;
  using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
  using torneTec.Common.Foundation.BasicDataStructureInterfaces;
  using torneTec.Common.Foundation.FundamentalTypes;
  using torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter;

  /// <summary>
  /// Most public methods lock on the Control instance itself. Recursion through forwarding or
  /// parent lookup takes the target control's lock while still holding the first one, so locks are
  /// acquired from a control towards its forward target or parent.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible (false)]
  public static class AdditionalControlData
  {
    /// <summary>
    /// Holds everything stored for one control: values, their declared types, sorted modifiers,
    /// inherit functions, named method lists, the forwarding functor and the change event wrapper.
    /// An instance lives in Control.Tag from Init until the control's Disposed event, when Dispose
    /// drops the collections.
    /// </summary>
    private class ControlData : IDisposable
    {
      /// <summary>
      /// These static members are shared by every instance and touched only under lockObject. They
      /// count the instances created and still alive, and keep one description per live instance.
      /// </summary>
      private static readonly object lockObject = new object();
      public static int s_NumberOfExistingControlDataInstances = 0;
      public static int s_NumberOfCreatedControlDataInstances = 0;
      public static ExtendedDictionary<int, string> s_IDToText = new ExtendedDictionary<int, string>();
      /// <summary>
      /// Sequence number taken from the created-instances counter at construction. It keys this
      /// instance's entry in s_IDToText, which the finalizer removes.
      /// </summary>
      public int m_ID;

      /// <summary>
      /// Maps the owning control to the control that should serve its requests. GetForwardTo treats
      /// a null functor, or a result equal to the control itself, as no forwarding.
      /// </summary>
      public Functor<Control, Control> forwardToFunctor;

      /// <summary>
      /// Only passes handlers through to ChangedWrapper.Event. Raising happens through
      /// ChangedWrapper.RaiseEvent in Clear, FinalizeChange and RemoveAdditionalData.
      /// </summary>
      public event VoidFunctor<object, EventArgs> Changed
      {
        add
        {
          ChangedWrapper.Event += value;
        }
        remove
        {
          ChangedWrapper.Event -= value;
        }
      }

      /// <summary>
      /// A key that is present with a null value still counts as found in HasAdditionalData.
      /// </summary>
      public ExtendedDictionary<string, object> data;
      /// <summary>
      /// A null entry means no declared type, and GetAdditionalDataType reads it as not set.
      /// </summary>
      public ExtendedDictionary<string, IType> typeData;
      /// <summary>
      /// Each entry is an (order, modifier, applicability) triple, kept sorted by order. Third is
      /// typed as object and is used only when it is a Functor of old and current values returning
      /// bool.
      /// </summary>
      public List<Triple<Single, VoidFunctor<VoidFunctor<String, Object>, IFunction<String, Object>, IProperty<String, Object>>, Object>> dataModifiers;
      /// <summary>
      /// Consulted in list order after data; the first non-null result wins.
      /// </summary>
      public List<IFunction<String, Object>> inheritFunctions;
      /// <summary>
      /// Each name maps to the list of methods that CallMethod runs in the order they were added.
      /// </summary>
      public ExtendedDictionary<string,
                    IList<Functor<Control, IFunction<String, Object>, Object>>> methods;
      public EventWrapper<object, AdditionalControlData.EventArgs> ChangedWrapper;

      /// <summary>
      /// Example: with SetForwardToParent, a control inside a panel gets the panel. A top-level
      /// control has a null Parent, so the functor returns the control itself and this method
      /// returns null, leaving the control on its own data.
      /// </summary>
      public Control GetForwardTo (Control ctrl)
      {
        Functor<Control, Control> tmp = forwardToFunctor;
        if (tmp != null)
        {
          Control ret = tmp (ctrl);
          if (object.ReferenceEquals(ret,ctrl))
            return null;
          else
            return ret;
        }
        return null;
      }

      /// <summary>
      /// The ID and description are recorded under the shared lock, so concurrent constructions get
      /// distinct IDs. Clear then builds the empty collections and raises Changed for ctrl.
      /// </summary>
      public ControlData (Control ctrl)
      {
        lock (lockObject)
        {
          m_ID = s_NumberOfCreatedControlDataInstances++;
          ++s_NumberOfExistingControlDataInstances;
          s_IDToText[m_ID] = ctrl.Name + "/" +  ctrl.Text + "/" + ctrl.GetType().ToString();
        }
        Clear(ctrl);
      }

      /// <summary>
      /// Runs when the instance is garbage-collected, not when the control is disposed. It removes
      /// the description and decrements the live count under the same lock.
      /// </summary>
      ~ControlData ()
      {
        lock (lockObject)
        {
          s_IDToText.Remove(m_ID);
          --s_NumberOfExistingControlDataInstances;
        }
      }

      /// <summary>
      /// Resets every collection and removes forwarding, so afterwards the control serves its own
      /// requests again. Registered Changed handlers stay, since ChangedWrapper itself is not
      /// replaced. They receive an EventArgs whose OldValues and CurrentValues are both null.
      /// </summary>
      public void Clear (Control ctrl)
      {
        forwardToFunctor = null;
        data = new ExtendedDictionary<string,Object>();
        typeData = new ExtendedDictionary<string,IType>();
        dataModifiers = new List<Triple<float,VoidFunctor<VoidFunctor<string,Object>,IFunction<string,Object>,IProperty<string,Object>>,Object>>();
        inheritFunctions = new List<IFunction<string,Object>>();
        methods = new ExtendedDictionary<string,IList<Functor<Control,IFunction<string,Object>,Object>>>();
        // Indexing methods with an unknown name yields a new empty list from this default
        // function, and caching is switched on for such computed values. AddMethod adds into the
        // list the indexer returns, and CallMethod iterates it, so an unknown name simply runs
        // nothing.
        methods.SetDefaultFunction((name) => new List<Functor<Control,IFunction<string,Object>,Object>>());
        methods.CacheCaculatedValue = true;
        EventArgs eA = new EventArgs ();
        ChangedWrapper.RaiseEvent (ctrl, eA);
      }

      /// <summary>
      /// Collections become null here. Init's Disposed handler clears Control.Tag right after
      /// calling this, so a later GetData on the control builds a fresh instance instead of
      /// reaching this one.
      /// </summary>
      public void Dispose ()
      {
        data = null;
        typeData = null;
        dataModifiers = null;
        inheritFunctions = null;
        methods = null;
        ChangedWrapper.Dispose ();
      }
    }

    /// <summary>
    /// Orders modifier triples by their float order alone, ascending, so lower orders run first in
    /// FinalizeChange. Equal orders compare as 0, and List.Sort is not stable, so modifiers sharing
    /// an order may run in either sequence.
    /// </summary>
    class CompareModifiers : IComparer<Triple<Single, VoidFunctor<VoidFunctor<String, Object>, IFunction<String, Object>, IProperty<String, Object>>, Object>>
    {
      public int Compare (Triple<float, VoidFunctor<VoidFunctor<string, object>, IFunction<string, object>, IProperty<string, object>>, object> x, Triple<float, VoidFunctor<VoidFunctor<string, object>, IFunction<string, object>, IProperty<string, object>>, object> y)
      {
        if (x.First < y.First)
          return -1;
        if (x.First > y.First)
          return 1;
        return 0;
      }
    }

    /// <summary>
    /// Creates the store on first use via Init. Monitor locks are re-entrant, so Init's own lock on
    /// ctrl nests without blocking. If Tag already holds an object of another type, the cast throws
    /// InvalidCastException.
    /// </summary>
    static private ControlData GetData (Control ctrl)
    {
      lock (ctrl)
      {
        if (ctrl.Tag == null)
          Init (ctrl);
        return (ControlData) ctrl.Tag;
      }
    }

    /// <summary>
    /// Unlike GetData, this never creates a store, so removal, name listing and type lookup leave
    /// controls without data untouched. A Tag of another type also yields false.
    /// </summary>
    static private bool HasData (Control ctrl, out ControlData cD)
    {
      lock (ctrl)
      {
        cD = ctrl.Tag as ControlData;
        return cD != null;
      }
    }

    /// <summary>
    /// Runs inside the caller's lock on ctrl, after the new value has been stored. oldVals starts
    /// with the changed name and its previous value, and each name a modifier writes is added to
    /// it. curVals is a live view over ctrl, so each modifier sees the results of earlier ones.
    /// Example: setting A from 1 to 2 starts with oldVals {A:1}. A modifier that recomputes B from
    /// A stores B and records its prior value, giving {A:1, B:old B}, and later modifiers see B as
    /// changed too.
    /// </summary>
    private static void FinalizeChange (Control ctrl, ControlData cD, string name, Object oldData)
    {
      IProperty<String, Object> curVals = GetAdditionalDataAsProperty (ctrl, null);
      ExtendedDictionary<string,object> oldVals = new ExtendedDictionary<string,object>();
      oldVals[name] = oldData;

      foreach (Triple<Single, VoidFunctor<VoidFunctor<String, Object>, IFunction<String, Object>, IProperty<String, Object>>, Object> m in cD.dataModifiers)
      {
        // A null or non-functor Third makes the modifier apply to every change. Otherwise the
        // modifier is skipped when the functor returns false.
        Functor<IFunction<String, Object>, IProperty<String, Object>, bool> app = m.Third as Functor<IFunction<String, Object>, IProperty<String, Object>, bool>;
        if (app != null && ! app (oldVals, curVals))
          continue;
        // Modifiers write through this setter, which records the value held just before the write
        // in oldVals and stores directly into cD.data. It neither reruns modifiers nor raises an
        // event; the single event below reports all writes.
        VoidFunctor<String,Object> sVal = (na, v) =>
          {
            oldVals[na] = cD.data[na];
            cD.data[na] = v;
          };
        m.Second (sVal, oldVals, curVals);
      }

      // Handlers run while the lock on ctrl is still held. OldValues covers every name changed by
      // the set or by a modifier.
      AdditionalControlData.EventArgs eA = new AdditionalControlData.EventArgs ();
      eA.CurrentValues = curVals;
      eA.OldValues = oldVals;
      cD.ChangedWrapper.RaiseEvent (ctrl, eA);
    }

    /// <summary>
    /// nC turns each base command name into the registered name. The XmlCommands constructor
    /// performs the registration, so the created object is not kept.
    /// </summary>
    static public void AddXmlCommands (SimpleInterpreter sI, Functor<string, string> nC)
    {
      new XmlCommands ("Foundation.GUIDataStructures.AdditionalControlData", sI, nC);
    }

    /// <summary>
    /// Each command reads defaults from attributes of its node, then interprets every child and
    /// lets the child's role override them. A missing or non-Control control falls back to the
    /// interpreter's sender. Every child is interpreted before its role is checked, so children
    /// with unexpected roles are still evaluated.
    /// </summary>
    private class XmlCommands : SimpleInterpreterGUICommandsBase<Control>
    {
      public XmlCommands (string dynEnv, SimpleInterpreter sI, Functor<string, string> nC)
        : base (dynEnv, sI)
      {
        sI.AddFullInterpreterFunctor (nC("GetAdditionalControlData"), InterpretGetAdditionalData);
        sI.AddFullInterpreterFunctor (nC("GetAdditionalControlDataType"), InterpretGetAdditionalDataType);
        sI.AddFullInterpreterFunctor (nC("GetAdditionalControlDataNames"), InterpretGetAdditionalDataNames);
        sI.AddFullInterpreterFunctor (nC("SetAdditionalControlData"), InterpretSetAdditionalData);
        sI.AddFullInterpreterFunctor (nC("SetAdditionalControlDataType"), InterpretSetAdditionalDataType);
        sI.AddFullInterpreterFunctor (nC("SetAdditionalControlDataForwardToParent"), InterpretSetForwardToParent);
        sI.AddFullInterpreterFunctor (nC("RegisterAdditionalControlDataEventHandler"), InterpretRegisterEventHandler);
      }
      /// <summary>
      /// Returns null for anything that is not a Control, which the commands treat as not given and
      /// replace with the sender.
      /// </summary>
      Control ConvertToControl (XmlNode node, Object obj)
      {
        return obj as Control;
      }

      /// <summary>
      /// Example: a node with Name="Color" and no Control child looks up Color on the sender,
      /// climbing parents unless CheckParents is false. A name found nowhere yields null.
      /// </summary>
      [SICmdShortDescription ("Get the additional data associated with a Control instance")]
      [SICmdLongDescription ("Get the additional data associated with a Control instance under Name. Possibly check the parents for additional value.")]
      [SICmdRole("Control", typeof(Control), "Control to get additional data for (if not specified sender is used)")]
      [SICmdArgument ("Name", typeof (String), "Name of additional data to get")]
      [SICmdArgument ("CheckParents", typeof (bool), "If true and no data of given name is associated with control check parents for data (default true)")]
      [SICmdReturn (typeof(Object), "Return additional data associated with Control under Name")]
      [SICmdIndex ("Control", "AdditionalControlData")]
      Object InterpretGetAdditionalData (SimpleInterpreter sI, XmlNode node)
      {
        Control ctrl = null;
        String name = sI.GetStringAttribute (node, "Name", null);
        bool cP = sI.GetBoolAttribute (node, "CheckParents", true);
        foreach (XmlNode cN in node.ChildNodes)
        {
          Object o = sI.Interpret (cN);
          switch (sI.GetRoleAttribute (cN))
          {
            case "Control":
              ctrl = ConvertToControl (cN, o);
              break;
            case "Name":
              name = sI.ConvertToString (o);
              break;
            case "CheckParents":
              cP = sI.ConvertToBool (o);
              break;
            default:
              // Unknown roles are reported but do not stop the command.
              sI.Steerer.Error ("InterpretGetAdditionalData: Unexpected child role", sI.GetRoleAttribute (cN), cN);
              break;
          }
        }
        if (ctrl == null)
          ctrl = GetSender (sI, node);
        return AdditionalControlData.GetAdditionalData (ctrl, name, cP);
      }

      /// <summary>
      /// Reads only a Control role and reports any other child as unexpected. The result is the
      /// lazy sequence from GetAdditionalDataNames, so the control's lock is taken only when the
      /// caller starts enumerating.
      /// </summary>
      [SICmdShortDescription ("Get the additional data associated with a Control instance")]
      [SICmdLongDescription ("Get the additional data associated with a Control instance under Name. Possibly check the parents for additional value.")]
      [SICmdRole("Control", typeof(Control), "Control to get additional data for (if not specified sender is used)")]
      [SICmdArgument ("Name", typeof (String), "Name of additional data to get")]
      [SICmdArgument ("CheckParents", typeof (bool), "If true and no data of given name is associated with control check parents for data (default true)")]
      [SICmdReturn (typeof(Object), "Return additional data associated with Control under Name")]
      [SICmdIndex ("Control", "AdditionalControlData")]
      Object InterpretGetAdditionalDataNames (SimpleInterpreter sI, XmlNode node)
      {
        Control ctrl = null;
        foreach (XmlNode cN in node.ChildNodes)
        {
          Object o = sI.Interpret (cN);
          switch (sI.GetRoleAttribute (cN))
          {
            case "Control":
              ctrl = ConvertToControl (cN, o);
              break;
            default:
              sI.Steerer.Error ("InterpretGetAdditionalDataNames: Unexpected child role", sI.GetRoleAttribute (cN), cN);
              break;
          }
        }
        if (ctrl == null)
          ctrl = GetSender (sI, node);
        return AdditionalControlData.GetAdditionalDataNames (ctrl);
      }

      /// <summary>
      /// Calls the two-argument GetAdditionalDataType, so only the control itself, or its forward
      /// target, is searched for a declared type.
      /// </summary>
      [SICmdShortDescription ("Get the type of the additional data associated with a Control instance")]
      [SICmdLongDescription ("Get the type of the additional data associated with a Control instance under Name.")]
      [SICmdRole("Control", typeof(Control), "Control to get additional data type of (if not specified sender is used)")]
      [SICmdArgument ("Name", typeof (String), "Name of additional data to get type of")]
      [SICmdReturn (typeof(IType), "IType of the data associated with Control under Name")]
      [SICmdIndex ("Control", "AdditionalControlData")]
      Object InterpretGetAdditionalDataType (SimpleInterpreter sI, XmlNode node)
      {
        Control ctrl = null;
        String name = sI.GetStringAttribute (node, "Name", null);
        bool cP = sI.GetBoolAttribute (node, "CheckParents", true);
        foreach (XmlNode cN in node.ChildNodes)
        {
          Object o = sI.Interpret (cN);
          switch (sI.GetRoleAttribute (cN))
          {
            case "Control":
              ctrl = ConvertToControl (cN, o);
              break;
            case "Name":
              name = sI.ConvertToString (o);
              break;
            default:
              sI.Steerer.Error ("InterpretGetAdditionalDataType: Unexpected child role", sI.GetRoleAttribute (cN), cN);
              break;
          }
        }
        if (ctrl == null)
          ctrl = GetSender (sI, node);
        return AdditionalControlData.GetAdditionalDataType (ctrl, name);
      }

      /// <summary>
      /// A Value from the attribute is always a string; a Value child supplies any interpreted
      /// object instead. With Remove true the name is removed, and the unused value is still
      /// returned.
      /// </summary>
      [SICmdShortDescription ("Set the additional data associated with a Control instance")]
      [SICmdLongDescription ("Set the additional data associated with a Control instance under Name to Value")]
      [SICmdRole("Control", typeof(Control), "Control to set additional data on (if not specified sender is used)")]
      [SICmdArgument ("Name", typeof (String), "Name of additional data to set")]
      [SICmdArgument ("Value", typeof(Object), "Value to set")]
      [SICmdArgument ("Remove", typeof (bool), "If true additional data of <Name> is removed")]
      [SICmdReturn (typeof(Object), "Value set as additional data to Control under Name")]
      [SICmdIndex ("Control", "AdditionalControlData")]
      Object InterpretSetAdditionalData (SimpleInterpreter sI, XmlNode node)
      {
        Control ctrl = null;
        String name = sI.GetStringAttribute (node, "Name", null);
        Object value = sI.GetStringAttribute (node, "Value", null);
        bool rm = sI.GetBoolAttribute (node, "Remove", false);
        foreach (XmlNode cN in node.ChildNodes)
        {
          Object o = sI.Interpret (cN);
          switch (sI.GetRoleAttribute (cN))
          {
            case "Control":
              ctrl = ConvertToControl (cN, o);
              break;
            case "Name":
              name = sI.ConvertToString (o);
              break;
            case "Value":
              value = o;
              break;
            case "Remove":
              rm = sI.ConvertToBool (o);
              break;
            default:
              sI.Steerer.Error ("InterpretSetAdditionalData: Unexpected child role", sI.GetRoleAttribute (cN), cN);
              break;
          }
        }
        if (ctrl == null)
          ctrl = GetSender (sI, node);
        if (rm)
          AdditionalControlData.RemoveAdditionalData (ctrl, name);
        else
          AdditionalControlData.SetAdditionalData (ctrl, name, value);
        return value;
      }

      /// <summary>
      /// Type may come from the Type attribute or from a Type child converted with ConvertToIType.
      /// A null type is stored as is and reads back as no type.
      /// </summary>
      [SICmdShortDescription ("Set the type of the additional data associated with a Control instance")]
      [SICmdLongDescription ("Set the type of the additional data associated with a Control instance under Name to Type")]
      [SICmdRole("Control", typeof(Control), "Control to set additional data on (if not specified sender is used)")]
      [SICmdArgument ("Name", typeof (String), "Name of additional data to set")]
      [SICmdArgument ("Type", typeof (IType), "Type to set")]
      [SICmdReturn (typeof(IType), "IType set for additional data to Control under Name")]
      [SICmdIndex ("Control", "AdditionalControlData")]
      Object InterpretSetAdditionalDataType (SimpleInterpreter sI, XmlNode node)
      {
        Control ctrl = null;
        String name = sI.GetStringAttribute (node, "Name", null);
        IType type = sI.GetITypeAttribute (node, "Type", null);
        foreach (XmlNode cN in node.ChildNodes)
        {
          Object o = sI.Interpret (cN);
          switch (sI.GetRoleAttribute (cN))
          {
            case "Control":
              ctrl = ConvertToControl (cN, o);
              break;
            case "Name":
              name = sI.ConvertToString (o);
              break;
            case "Type":
              type = sI.ConvertToIType (cN, o);
              break;
            default:
              sI.Steerer.Error("InterpretSetAdditionalDataType: Unexpected child role", sI.GetRoleAttribute (cN), cN);
              break;
          }
        }
        if (ctrl == null)
          ctrl = GetSender (sI, node);
        // This stores the IType as the type of Name through SetAdditionalDataType.
        AdditionalControlData.SetAdditionalDataType (ctrl, name, type);
        return type;
      }

      /// <summary>
      /// Forward defaults to true, so the bare command turns forwarding to the parent on. Unknown
      /// child roles are ignored here rather than reported.
      /// </summary>
      [SICmdShortDescription ("Set if control instance forwards to parent to calculate additional data")]
      [SICmdLongDescription ("Set if control instance forwards to parent to calculate additional data")]
      [SICmdRole("Control", typeof(Control), "Control to set forwarding for")]
      [SICmdArgument ("Forward", typeof (bool), "If true Control instance forwards requests for additional data to parent")]
      [SICmdReturn (typeof(bool), "True if control forwards")]
      [SICmdIndex ("Control", "AdditionalControlData", "Forward")]
      Object InterpretSetForwardToParent (SimpleInterpreter sI, XmlNode node)
      {
        Control ctrl = null;
        bool forward = sI.GetBoolAttribute (node, "Forward", true);
        foreach (XmlNode cN in node.ChildNodes)
        {
          Object o = sI.Interpret (cN);
          switch (sI.GetRoleAttribute (cN))
          {
            case "Control":
              ctrl = ConvertToControl (cN, o);
              break;
            case "Forward":
              forward = sI.ConvertToBool (o);
              break;
          }
        }
        if (ctrl == null)
          ctrl = GetSender (sI, node);

        AdditionalControlData.SetForwardToParent (ctrl, forward);
        return forward;
      }

      /// <summary>
      /// A child that is not a VoidFunctor of object and EventArgs leaves func null, and that null
      /// is what gets registered or unregistered and returned. Register defaults to true.
      /// </summary>
      [SICmdShortDescription ("Un-/Register event handler")]
      [SICmdLongDescription ("Un-/Register event handler with additional control data")]
      [SICmdRole("Control", typeof(Control), "Control to set forwarding for")]
      [SICmdRole("EventHandler", typeof(VoidFunctor<object, AdditionalControlData.EventArgs>), "Event handler to un-/register")]
      [SICmdArgument ("Register", typeof (bool), "If true register specified event handler, otherwise unregister")]
      [SICmdReturn (typeof(VoidFunctor<object, AdditionalControlData.EventArgs>), "Functor that was un-/registered")]
      [SICmdIndex ("Control", "AdditionalControlData", "Event")]
      Object InterpretRegisterEventHandler (SimpleInterpreter sI, XmlNode node)
      {
        Control ctrl = null;
        VoidFunctor<object, AdditionalControlData.EventArgs> func = null;
        bool register = sI.GetBoolAttribute (node, "Register", true);
        foreach (XmlNode cN in node.ChildNodes)
        {
          Object o = sI.Interpret (cN);
          switch (sI.GetRoleAttribute (cN))
          {
            case "Control":
              ctrl = ConvertToControl (cN, o);
              break;
            case "EventHandler":
              func = o as VoidFunctor<object, AdditionalControlData.EventArgs>;
              break;
            case "Register":
              register = sI.ConvertToBool (o);
              break;
          }
        }
        if (ctrl == null)
          ctrl = GetSender (sI, node);

        if (register)
          AdditionalControlData.RegisterEventHandler (ctrl, func);
        else
          AdditionalControlData.UnRegisterEventHandler (ctrl, func);
        return func;
      }
    }

    /// <summary>
    /// Sent with Changed. After a set, OldValues maps every changed name to its previous value and
    /// CurrentValues is a live view of the control. Clear sends both as null, and
    /// RemoveAdditionalData sends no EventArgs at all, so handlers must accept nulls.
    /// </summary>
    public class EventArgs
    {
      private IFunction<string,Object> oldValues;

      public IFunction<string,Object> OldValues
      {
        get { return oldValues; }
        internal set { oldValues = value; }
      }

      private IProperty<string,Object> currentValues;

      public IProperty<string,Object> CurrentValues
      {
        get { return currentValues; }
        internal set { currentValues = value; }
      }
    }

    /// <summary>
    /// Does nothing when Tag is already set, whether by this class or any other code. The Disposed
    /// handler disposes the store, clears Tag and unsubscribes itself. del is declared before it is
    /// assigned so the lambda can refer to itself when removing.
    /// </summary>
    static public void Init (Control ctrl)
    {
      lock (ctrl)
      {
        if (ctrl.Tag == null)
        {
          ctrl.Tag = new ControlData (ctrl);
          EventHandler del = null;
          del = (a, b) =>
            {
              lock (ctrl)
              {
                ControlData cD = (ControlData) ctrl.Tag;
                if (cD != null)
                {
                  cD.Dispose ();
                  ctrl.Tag = null;
                  ctrl.Disposed -= del;
                }
              }
            };
          ctrl.Disposed += del;
        }
      }
    }

    /// <summary>
    /// Unlike most operations, this neither follows forwarding nor creates a store; it only resets
    /// the store already on ctrl. It throws if Tag holds a different type.
    /// </summary>
    static public void Clear (Control ctrl)
    {
      lock (ctrl)
      {
        ControlData cD = (ControlData) ctrl.Tag;
        if (cD != null)
          cD.Clear (ctrl);
      }
    }

    /// <summary>
    /// The function reads inheritControl's values at lookup time, without its parents, so later
    /// changes there show through. It also answers "this" with inheritControl.
    /// </summary>
    static public void AddInheritControl (Control ctrl, Control inheritControl)
    {
      IFunction<string, object> fun = GetAdditionalDataAsFunction (inheritControl, null);
      AddInheritFunction (ctrl, fun);
    }

    /// <summary>
    /// Does not follow forwarding. The function goes to the end of ctrl's list, so functions added
    /// earlier take precedence.
    /// </summary>
    static public void AddInheritFunction (Control ctrl, IFunction<string, Object> iF)
    {
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        cD.inheritFunctions.Add (iF);
      }
    }

    /// <summary>
    /// A null functor is ignored; otherwise it is wrapped in a SimpleFunction and added like any
    /// other.
    /// </summary>
    static public void AddInheritFunction (Control ctrl, Functor<string, Object> iF)
    {
      if (iF == null)
        return;
      SimpleFunction<string, Object> sF = new SimpleFunction<string, Object> (iF);
      AddInheritFunction (ctrl, sF);
    }

    /// <summary>
    /// The parent is looked up at each request, so moving the control to another parent redirects
    /// it. A control without a parent maps to itself, which means no forwarding.
    /// </summary>
    static public void SetForwardToParent (Control ctrl, bool forward)
    {
      if (forward)
        SetForwardToFunctor (ctrl, (c) =>
        {
          return c.Parent ?? c;
        });
      else
        SetForwardToFunctor (ctrl, null);
    }

    /// <summary>
    /// Takes no lock and replaces any earlier functor on ctrl itself, without following an existing
    /// forward. Passing null turns forwarding off.
    /// </summary>
    static public void SetForwardToFunctor (Control ctrl, Functor<Control, Control> fTF)
    {
      ControlData cD = GetData (ctrl);
      cD.forwardToFunctor = fTF;
    }

    /// <summary>
    /// Forwarding is followed first, so a forwarding child writes into its target, and the target's
    /// modifiers and handlers run. Equal values by object.Equals do nothing: setting a boxed 5 over
    /// a stored 5 stores nothing, runs no modifiers and raises no event.
    /// </summary>
    static public void SetAdditionalData (Control ctrl, string name, Object data)
    {
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          SetAdditionalData (fwd, name, data);
          return;
        }
        Object od = cD.data[name];
        if (object.Equals (od, data))
          return;
        cD.data[name] = data;
        FinalizeChange (ctrl, cD, name, od);
      }
    }

    /// <summary>
    /// Does nothing on a control without a store. Modifiers are not run, and Changed is raised with
    /// null EventArgs even when the name was not present.
    /// </summary>
    static public void RemoveAdditionalData (Control ctrl, string name)
    {
      lock (ctrl)
      {
        ControlData cD;
        if (! HasData (ctrl, out cD))
          return;

        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          RemoveAdditionalData (fwd, name);
          return;
        }

        cD.data.Remove (name);
        cD.ChangedWrapper.RaiseEvent (ctrl, null);
      }
    }

    /// <summary>
    /// Searches own values first, then inherit functions, then parents when checkParents is true; a
    /// forwarding control hands the whole search to its target. A stored null counts as found,
    /// while an inherit function returning null does not. value is written only when true is
    /// returned. The parent walk ends at a null control, which is what Parent gives for a control
    /// with no parent.
    /// </summary>
    static public bool HasAdditionalData (Control ctrl, string name, bool checkParents, ref Object value)
    {
      if (ctrl == null)
        return false;
      lock (ctrl)
      {
        ControlData cD;
        if (! HasData (ctrl, out cD))
        {
          if (checkParents)
            return HasAdditionalData (ctrl.Parent, name, checkParents, ref value); 
          else
            return false;
        }

        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
          return HasAdditionalData (fwd, name, checkParents, ref value);

        if (cD.data.ContainsKey (name))
        {
          value = cD.data[name];
          return true;
        }

        foreach (var inheri in cD.inheritFunctions)
        {
          object o = inheri.Apply (name);
          if (o != null)
          {
            value = o;
            return true;
          }
        }

        if (checkParents)
          return HasAdditionalData (ctrl.Parent, name, checkParents, ref value); 
        else
          return false;
      }
    }

    /// <summary>
    /// Null comes back both when nothing is found and when null is stored.
    /// </summary>
    static public object GetAdditionalData (Control ctrl, string name, bool checkParents)
    {
      object o = null;
      HasAdditionalData (ctrl, name, checkParents, ref o);
      return o;
    }

    static public object GetAdditionalData (Control ctrl, string name)
    {
      return GetAdditionalData (ctrl, name, false);
    }

    /// <summary>
    /// A stored null fails the type test and gives false even though the name exists. Boxed values
    /// need the exact type, so a stored int is not found when asking for long.
    /// </summary>
    static public bool HasAdditionalData<TResult> (Control ctrl, string name, bool checkParents, ref TResult value)
    {
      object o = null;
      if (HasAdditionalData (ctrl, name, checkParents, ref o)
          && o is TResult)
      {
        value = (TResult) o;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns defaultValue when the name is missing, holds another type, or fails predicate.
    /// predicate is always called on a found value, so it must not be null. Example: with predicate
    /// x =&gt; x &gt; 0 and default 1, a stored 0 returns 1.
    /// </summary>
    static public TResult GetAdditionalData<TResult> (Control ctrl, string name, bool checkParents, Predicate<TResult> predicate, TResult defaultValue)
    {
      TResult ret = defaultValue;
      if (! AdditionalControlData.HasAdditionalData<TResult> (ctrl, name, checkParents, ref ret))
        return defaultValue;
      if (! predicate(ret))
        return defaultValue;
      return ret;
    }

    /// <summary>
    /// Accepts any found value of the right type; otherwise returns default(TResult).
    /// </summary>
    static public TResult GetAdditionalData<TResult> (Control ctrl, string name, bool checkParents)
    {
      return GetAdditionalData<TResult> (ctrl, name, checkParents, (obj) => true, default(TResult));
    }

    /// <summary>
    /// This is an iterator: nothing, not even the lock, happens until enumeration starts, and the
    /// lock on ctrl is then held across yields until enumeration ends. Names come from the forward
    /// target, or else from own keys followed by each inherit function's PreSet. A name may
    /// therefore appear more than once, and parents are not included.
    /// </summary>
    static public IEnumerable<string> GetAdditionalDataNames (Control ctrl)
    {
      lock (ctrl)
      {
        ControlData cD;
        if (! HasData (ctrl, out cD))
          yield break;

        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          foreach (string name in GetAdditionalDataNames (fwd))
            yield return name;
          yield break;
        }

        foreach (var name in cD.data.Keys)
          yield return name;

        foreach (var inheri in cD.inheritFunctions)
        {
          if (inheri.PreSet == null)
            continue;

          foreach (string name in inheri.PreSet)
            yield return name;
        }
      }
    }

    /// <summary>
    /// Creates the store if needed and follows forwarding. The type is only recorded, not checked
    /// against the current value; modifiers read it through ValueTypeFunction.
    /// </summary>
    static public void SetAdditionalDataType (Control ctrl, string name, IType type)
    {
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          SetAdditionalDataType (fwd, name, type);
          return;
        }

        cD.typeData[name] = type;
      }
    }

    static public IType GetAdditionalDataType (Control ctrl, string name)
    {
      return GetAdditionalDataType (ctrl, name, false);
    }

    /// <summary>
    /// Takes no lock. A control without a store, or without a type for name, still passes the
    /// search to its parent when checkParents is true. A forwarding control hands it to its target
    /// instead.
    /// </summary>
    static public IType GetAdditionalDataType (Control ctrl, string name, bool checkParents)
    {
      ControlData cD;
      if (HasData (ctrl, out cD))
      {
        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
          return GetAdditionalDataType (fwd, name, checkParents);

        IType ret = cD.typeData[name];
        if (ret != null)
          return ret;
      }

      Control parent = ctrl.Parent;
      if (checkParents && parent != null)
        return GetAdditionalDataType (parent, name, true);

      return null;
    }

    // Add a modifier to the first parameter of a value change functor (modifies the value to set)
    static public void AddDataModifier (Control ctrl, float order, VoidFunctor<VoidFunctor<string, Object>, IFunction<string, Object>, IProperty<string, Object>> modifier, Functor<IFunction<String, Object>, IProperty<String, Object>, bool> applicable)
    {
      // Takes no lock. Forwarding is followed, so the modifier lands on the control whose values
      // it will see. The list is re-sorted after each addition to keep FinalizeChange's ascending
      // order.
      ControlData cD = GetData (ctrl);
      Control fwd = cD.GetForwardTo (ctrl);
      if (fwd != null)
      {
        AddDataModifier (fwd, order, modifier, applicable);
        return;
      }

      cD.dataModifiers.Add (new Triple<float, VoidFunctor<VoidFunctor<String, Object>, IFunction<String, Object>, IProperty<String, Object>>, Object> (order, modifier, applicable));
      cD.dataModifiers.Sort (new CompareModifiers ());
    }

/// This method allows dependend data to be updated whenever a ADC data is updated.
    static public void AddDataModifierSimple1 (Control ctrl, float order, string name, Functor<IType, Object, Object, Object> modifier, string changedName)
    {
      // modifier gets the declared type of name, the current value of name and the current value
      // of changedName. The result is written only when it differs by object.Equals, so an
      // unchanged name is not recorded in oldValues.
      VoidFunctor<VoidFunctor<string, Object>, IFunction<string, Object>, IProperty<string,object>> mod =
        (setter, oldValues, currentValues) =>
        {
          IFunction<String, Object> narF = currentValues.GetterFunction;
          object oO = narF.Apply(name);
          Object nO = modifier(currentValues.ValueTypeFunction.Apply(name), oO, narF.Apply(changedName));
          if (! object.Equals(nO, oO))
          setter(name, nO);
        };
      // Applies only when changedName is among the names changed so far in this update. Example:
      // with name Total and changedName Count, setting Count from 3 to 4 runs the modifier with
      // Total's current value and 4. A change to any other name skips it.
      Functor<IFunction<String, Object>, IProperty<String, Object>, bool> app
        = (oldValues, currentValues) =>
        {
          return oldValues.PreSet.IsIn (changedName);
        };
      AddDataModifier (ctrl, order, mod, app);
    }

    /// This method sets the data to the first allowed value if it is not within the allowed values
    static public void AddDataModifierSimple1 (Control ctrl, float order, string name)
    {
      // Applies to every change. When name has a declared type and IsValue rejects its value, the
      // value becomes the first of the type's Values, or null when Values is null. Example: a type
      // whose values are "a" and "b" turns a stored "c" into "a".
      VoidFunctor<VoidFunctor<string, Object>, IFunction<string, Object>, IProperty<string,object>> mod = (setter, oldValues, curVals) =>
        {
          IType t = curVals.ValueTypeFunction.Apply (name);
          if (t != null)
          {
            Object v = curVals.GetterFunction.Apply (name);
            if (! t.IsValue (v))
            {
              IEnumerable<object> vals = t.Values;
              if (vals == null)
              {
                setter (name, null);
              }
              else
                setter (name, vals.AccessIndex (0));
            }
          }
        };
      AddDataModifier (ctrl, order, mod, null);
    }

    /// <summary>
    /// Follows forwarding, so the handler is attached to the target's store. UnRegisterEventHandler
    /// removes it only if forwarding still leads to the same control.
    /// </summary>
    static public void RegisterEventHandler (Control ctrl, VoidFunctor<Object, EventArgs> f)
    {
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          RegisterEventHandler (fwd, f);
          return;
        }

        cD.Changed += f;
      }
    }

    static public void UnRegisterEventHandler (Control ctrl, VoidFunctor<Object, EventArgs> f)
    {
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          UnRegisterEventHandler (fwd, f);
          return;
        }

        cD.Changed -= f;
      }
    }

    static public IFunction<string, Object> GetAdditionalDataAsFunction (Control ctrl)
    {
      return GetAdditionalDataAsFunction (ctrl, null);
    }

    static public IFunction<string, Object> GetAdditionalDataAsFunction (Control ctrl, IReadSet<string> preSet)
    {
      return GetAdditionalDataAsFunction (ctrl, preSet, false);
    }

    /// <summary>
    /// The returned function reads the store at each Apply, so it reflects later changes, and it
    /// answers "this" with ctrl before any stored value. Without preSet, its PreSet lists current
    /// names lazily through GetAdditionalDataNames; with one, PreSet is that set.
    /// </summary>
    static public IFunction<string, Object> GetAdditionalDataAsFunction (Control ctrl, IReadSet<string> preSet, bool checkParents)
    {
      SimpleFunction<String, Object> ret = new SimpleFunction<string, object> ((name) =>
          {
            if (name == "this")
              return ctrl;
            // With a preSet, names outside it are not read.
            if (preSet != null && ! preSet.IsIn (name))
              return null;
            return GetAdditionalData (ctrl, name, checkParents);
          });
      if (preSet == null)
        ret.PreSetFunctor = () =>
          {
            return GetAdditionalDataNames (ctrl);
          };
      else
        ret.PreSetFunctor = () =>
          {
            return preSet;
          };
      return ret;
    }

    static public IProperty<String, Object> GetAdditionalDataAsProperty (Control ctrl)
    {
      return GetAdditionalDataAsProperty (ctrl, null);
    }

    static public IProperty<String, Object> GetAdditionalDataAsProperty (Control ctrl, IReadSet<String> preSet)
    {
      return GetAdditionalDataAsProperty (ctrl, preSet, false);
    }

    /// <summary>
    /// Each call builds a new, independent property. Types come from GetAdditionalDataType without
    /// parents, even when checkParents is true. Writes to names outside preSet return false; others
    /// go through SetAdditionalData, with its forwarding, modifiers and event.
    /// </summary>
    static public IProperty<String, Object> GetAdditionalDataAsProperty (Control ctrl, IReadSet<String> preSet, bool checkParents)
    {
      SimpleProperty<string, object> sP = new SimpleProperty<string, object> ();
      sP.GetterFunction = GetAdditionalDataAsFunction (ctrl, preSet, checkParents);
      sP.SetValueTypeFunction ((name) =>
          {
            if (preSet != null && ! preSet.IsIn (name))
              return null;
            return GetAdditionalDataType (ctrl, name);
          });
      sP.SetSetterFunction ((p) =>
          {
            if (preSet != null && ! preSet.IsIn (p.First))
              return false;
            SetAdditionalData (ctrl, p.First, p.Second);
            return true;
          });
      sP.SetSettableFunction ((name) =>
          {
            if (preSet == null)
            return Bool3.True;
          return new Bool3 (preSet.IsIn (name));
        });
      // Translates Changed into the property's own event. With a preSet, an update whose changed
      // names all lie outside it is dropped. Updates without OldValues, from Clear or removal,
      // always pass and are raised with no changed names.
      VoidFunctor<object, AdditionalControlData.EventArgs> raiseFunctor = (sender, eA) =>
      {
        if (preSet != null && eA != null && eA.OldValues != null)
        {
          IEnumerable<string> oPs = eA.OldValues.PreSet;
          if (oPs != null
              && ! oPs.Filter ((name) => preSet.IsIn (name)).HasAtLeastCountValues (1))
            return;
        }
        SimplePropertyChangedEventArgs<string, object> sPCEA = new SimplePropertyChangedEventArgs<string, object> ();
        if (eA != null && eA.OldValues != null)
        {
          Set<string> oPs = new Set<string> ();
          oPs.Add (eA.OldValues.PreSet);
          sPCEA.SetChanged (oPs);
        }

        Set<string> add = new Set<string>();
        sPCEA.SetAdditionalInformationChanged (add);
        sP.RaiseEvent (sPCEA);
      };
      // The control is subscribed through the wrapper's connect hook and dropped through its
      // unconnect hook, so raiseFunctor is registered with the control only when the wrapper calls
      // them.
      sP.ChangedWrapper.ConnectFunctor = (a) =>
      {
        RegisterEventHandler (ctrl, raiseFunctor);
      };
      sP.ChangedWrapper.UnConnectFunctor = (a) =>
      {
        UnRegisterEventHandler (ctrl, raiseFunctor);
      };
      return sP;
    }

    /// <summary>
    /// Follows forwarding. Several methods may share a name, and all are kept in the order added.
    /// </summary>
    static public void AddMethod (Control ctrl, string name, Functor<Control, IFunction<string, Object>, Object> m)
    {
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);

        if (fwd != null)
        {
          AddMethod (fwd, name, m);
          return;
        }

        cD.methods[name].Add (m);
      }
    }

    /// <summary>
    /// Removes every method registered under name on the store reached through forwarding.
    /// </summary>
    static public void ClearMethod (Control ctrl, string name)
    {
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);

        if (fwd != null)
        {
          ClearMethod (fwd, name);
          return;
        }

        cD.methods.Remove (name);
      }
    }

    /// <summary>
    /// The list is fetched under the lock, but the methods run after the lock is released, so a
    /// method can call back into this class. They receive the control owning the list, which is the
    /// forward target when forwarding applies. Return values are ignored.
    /// </summary>
    static public void CallMethod (Control ctrl, string name, IFunction<string, Object> args)
    {
      IEnumerable<Functor<Control, IFunction<string, Object>, Object>> ms = null;
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          CallMethod (fwd, name, args);
          return;
        }

        ms = cD.methods[name];
      }

      foreach (var m in ms)
        m (ctrl, args);
    }

    /// <summary>
    /// results sees each return value in turn, and the first false stops the remaining methods and
    /// returns false. Example: with three methods where results rejects the second one's value, the
    /// third never runs. No methods, or all values accepted, gives true.
    /// </summary>
    static public bool CallMethod (Control ctrl, string name, IFunction<string, Object> args, Functor<object, bool> results)
    {
      IEnumerable<Functor<Control, IFunction<string, Object>, Object>> ms = null;
      lock (ctrl)
      {
        ControlData cD = GetData (ctrl);
        Control fwd = cD.GetForwardTo (ctrl);
        if (fwd != null)
        {
          return CallMethod (fwd, name, args, results);
        }

        ms = cD.methods[name];
      }

      foreach (var m in ms)
      {
        if (! results (m (ctrl, args)))
          return false;
      }

      return true;
    }
  }
}
