/*
 * Registers XML interpreter commands that build WinForms context menus. The commands create or
 * fill menus, create GeneralMenuItem entries, return factory functors that build a
 * ContextMenuStrip each time they are called, add copy, paste and AdditionalControlData items, and
 * show or hide groups of entries. Two kinds of state are shared. The interpreter's scope stack is
 * pushed before children are interpreted and popped in finally blocks; the factories define
 * variables such as "ContextMenu", "sender", "EventArgs", "Args" and "EnabledMenuGroups" there for
 * nested commands. MenuHelper keeps an adjuster stack that is pushed and popped around the
 * interpretation of children. ContextMenuGroup reads "EnabledMenuGroups", so it only takes effect
 * when it runs inside a GroupedContextMenuStripFunctor call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter
{
  /// <summary>
  /// Holds the adjuster getters and registers "PushMenuItemAdjuster" explicitly in the constructor.
  /// Most other commands are exposed through SICmd attributes or DocumentedCommand factory methods
  /// on the base class SimpleInterpreterGUICommandsBase.
  /// </summary>
  [ComVisible(false)]
  public sealed class Menus : SimpleInterpreterGUICommandsBase<object> {
    /// <summary>
    /// Process-wide fallback getter shared by all Menus instances. It is used only when an instance
    /// has no MenuItemAdjusterGetter of its own.
    /// </summary>
    private static Functor<object, ViewControllerEventArgs, Functor<ToolStripItem, bool>> staticMenuItemAdjusterGetter;
    /// <summary>
    /// Per-instance getter. When set, it takes precedence over the static one in
    /// GetMenuItemAdjuster.
    /// </summary>
    private Functor<object, ViewControllerEventArgs, Functor<ToolStripItem, bool>> menuItemAdjusterGetter;

    public static Functor<object, ViewControllerEventArgs, Functor<ToolStripItem, bool>> StaticMenuItemAdjusterGetter {
      get { return staticMenuItemAdjusterGetter; }
      set { staticMenuItemAdjusterGetter = value; }
    }

    public Functor<object, ViewControllerEventArgs, Functor<ToolStripItem, bool>> MenuItemAdjusterGetter {
      get { return menuItemAdjusterGetter; }
      set { menuItemAdjusterGetter = value; }
    }

    /// <summary>
    /// Picks the instance getter first and the static one second, then asks it for an adjuster for
    /// this sender and these event args. Returns null when neither getter is set; the getter itself
    /// may also return null. Both context-menu factories call this once per menu opening, before
    /// any scope is pushed.
    /// </summary>
    public Functor<ToolStripItem, bool> GetMenuItemAdjuster(object sender, ViewControllerEventArgs eA) {
      Functor<object, ViewControllerEventArgs, Functor<ToolStripItem, bool>> aG = MenuItemAdjusterGetter ?? StaticMenuItemAdjusterGetter;

      return aG == null ? null : aG(sender, eA);
    }

    /// <summary>
    /// The base class receives the group name "Menus". The extra registration makes
    /// PushMenuItemAdjuster callable by that name from scripts.
    /// </summary>
    public Menus(SimpleInterpreter sI) : base("Menus", sI) {
      sI.AddInterpreterFunctor("PushMenuItemAdjuster", GetPushMenuItemAdjusterDocumentedCommand());
    }

    /// <summary>
    /// Turns an interpreted value into an adjuster. A Functor&lt;ToolStripItem, bool&gt; is
    /// returned unchanged. The string "None" gives an adjuster that leaves the item alone and
    /// returns false. "Gray" gives one that disables the item and returns true. Any other string,
    /// and any non-string value, gives null.
    /// </summary>
    private Functor<ToolStripItem, bool> ConvertAdjuster(XmlNode node, object obj) {
      var b = obj as Functor<ToolStripItem, bool>;

      if (b != null) {
        return b;
      }

      var s = obj as string;

      if (s == null) {
        return null;
      }

      switch (s) {
        case "None":
          b = x => false;
          break;

        case "Gray":
          b = tSI => {
              tSI.Enabled = false;

              return true;
            };
          break;
      }

      return b;
    }

    /// <summary>
    /// Builds the PushMenuItemAdjuster command. It first resolves the adjuster from the attribute
    /// and "Adjuster" children, then runs the deferred body children with that adjuster on
    /// MenuHelper's stack.
    /// </summary>
    public DocumentedCommand GetPushMenuItemAdjusterDocumentedCommand() {
      var result = new DocumentedCommand("Push adjuster on top of MenuItemAdjuster stack, execute commands with no role and pop the MenuItemAdjuster stack again");

      result.AddArgument<Functor<ToolStripItem, bool>>("Adjuster", "Adjuster to be pushed onto MenuItemAdjuster stack before executing commands with no role");
      result.AddMultiRole<object>("Item", "Items to be evaluated while adjuster has been pushed onto menuItemAdjuster stack");

      result.SetFullCommandFunctor((sI, node) => {
          // The attribute is only a starting value; an "Adjuster" role child replaces it.
          Functor<ToolStripItem, bool> aT = ConvertAdjuster(node, sI.GetStringAttribute(node, "Adjuster"));
          var bodyItems = new List<XmlNode>();

          foreach (XmlNode child in node.ChildNodes) {
            string role = sI.GetRoleAttribute(child);
            object item = null;

            // "Item" and no-role children are not interpreted here, so they run later while the
            // adjuster is active. Every other role is evaluated immediately, in document order.
            if (role != "Item" && role != null) {
              item = sI.Interpret(child);
            }

            switch (role) {
              case "Item":
              case null:
                bodyItems.Add(child);
                break;

              // If there are several "Adjuster" children, the last one wins. A value that
              // ConvertAdjuster cannot map leaves aT as null.
              case "Adjuster":
                aT = ConvertAdjuster(child, item);
                break;

              default:
                // Reports the error through the steerer. The child was already interpreted above.
                sI.Steerer.Error("GetPushMenuItemAdjusterDocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                break;
            }
          }

          // Push and pop bracket the body. The finally block pops even when a body item throws, so
          // commands interpreted later do not inherit this adjuster.
          MenuHelper.PushMenuItemAdjuster(aT);

          try {
            foreach (XmlNode bodyItem in bodyItems) {
              sI.Interpret(bodyItem);
            }
          }
          finally {
            MenuHelper.PopMenuItemAdjuster();
          }

          // The results of the body items are discarded, and the command itself yields null.
          return null;
        });

      return result;
    }

    /// <summary>
    /// Children are interpreted in document order, and the target menu can change midway. Example:
    /// with children [item A, Menu=M2, list(B, "x", C)], A goes into the menu chosen by Create, B
    /// and C go into M2, and "x" is skipped. The value of a Menu child is never added as an item
    /// itself.
    /// </summary>
    [SICmdShortDescription("Add menu items to menu")]
    [SICmdLongDescription("Determine the menu to add menu items to using attribute 'Create'. Iterate through all children. If a role 'Menu' is encountered switch the menu to add entries to. Any child with no role is added to the currently active menu if it is a ToolStripItem. If it is an IEnumerable iterate through all the elements and add them to the menu if they are ToolStripItems.")]
    [SICmdAttribute("Create", typeof(string), "Specify menu to add items to", "'ContextMenu': Create new instance of ContextMenu; 'ContextMenuStrip': Create new instance of ContextMenuStrip; 'List': Create a List<Object>; None: Get menu from variable 'ContextMenu', if null create List<Object>")]
    [SICmdAttribute("RemovePendingSeparator", typeof(bool), "If true remove separators from end of menu (default true)")]
    [SICmdRole("Menu", typeof(object), "Override menu determined from 'Create' attribute", "Explicitly specify the menu entries should be added to. Note that this only affects the menu entries after this.")]
    [SICmdIndex("Menu")]
    public object InterpretAddToMenu(SimpleInterpreter sI, XmlNode node) {
      object result = null;
      string create = sI.GetStringAttribute(node, "Create");

      // A missing or unrecognised Create value falls through to GetMenu.
      switch (create) {
        case "ContextMenu":
          result = MenuHelper.CreateContextMenuPlain();
          break;

        case "ContextMenuStrip":
          result = MenuHelper.CreateContextMenuStrip();
          break;

        case "List":
          result = new List<object>();
          break;

        default:
          result = GetMenu(sI, node);
          break;
      }

      foreach (XmlNode child in node.ChildNodes) {
        object o = sI.Interpret(child);

        // The role is checked after interpreting, so a "Menu" child's command runs even though its
        // value only retargets later children.
        if (sI.GetRoleAttribute(child) == "Menu") {
          result = o;

          continue;
        }

        // Normalises the value to an array. A single ToolStripItem gives one entry; an enumerable
        // gives only those elements that are ToolStripItems.
        object[] menuItems;
        var menuItem = o as ToolStripItem;

        if (menuItem != null) {
          menuItems = new object[1];
          menuItems[0] = o;
        }
        else {
          var en = o as IEnumerable;
          var l = new List<ToolStripItem>();

          if (en == null) {
            // Null results and other non-enumerable values are skipped silently. A string is
            // enumerable, but its characters are not ToolStripItems, so it adds nothing.
            continue;
          }

          foreach (var tmp in en) {
            var item = tmp as ToolStripItem;

            if (item != null) {
              l.Add(item);
            }
          }

          menuItems = l.ToArray();
        }

        foreach (var mI in menuItems) {
          // The cast cannot fail, because both branches above admit only ToolStripItems.
          MenuHelper.AddMenuItem(result, (ToolStripItem) mI);
        }
      }

      // Defaults to true. The cleanup runs once, after all children, on whatever menu was current
      // at the end.
      if (sI.GetBoolAttribute(node, "RemovePendingSeparator", true)) {
        MenuHelper.RemovePendingSeparatorItem(result);
      }

      return result;
    }

    /// <summary>
    /// Converts an interpreted value to an EventHandler. An EventHandler is returned as is. A
    /// VoidFunctor is wrapped so that sender and args are ignored. Any other delegate is rebound to
    /// its target and method, which succeeds only if the method's signature fits EventHandler. A
    /// null value, a non-delegate, or a rebinding that throws gives null.
    /// </summary>
    public static EventHandler GetAsEventHandler(object obj) {
      if (obj is EventHandler) {
        return obj as EventHandler;
      }

      if (obj is VoidFunctor) {
        var vF = obj as VoidFunctor;

        return (sender, e) => { vF(); };
      }

      var d = obj as Delegate;

      if (d != null) {
        try {
          var result = Delegate.CreateDelegate(typeof(EventHandler), d.Target, d.Method) as EventHandler;

          if (result != null) {
            return result;
          }
        }
        catch (Exception e) {
          // The exception is handed to DebugHelper and not propagated. The caller just sees null
          // and attaches no click handler.
          DebugHelper.Use(e);

          return null;
        }
      }

      return null;
    }

    /// <summary>
    /// Accepts a VoidFunctor&lt;GeneralMenuItem&gt; directly or adapts a plain VoidFunctor by
    /// ignoring the item argument. Anything else gives null.
    /// </summary>
    public static VoidFunctor<GeneralMenuItem> GetAsGeneralMenuItemFunctor(object obj) {
      if (obj is VoidFunctor<GeneralMenuItem>) {
        return obj as VoidFunctor<GeneralMenuItem>;
      }

      if (obj is VoidFunctor) {
        var vF = obj as VoidFunctor;

        return x => { vF(); };
      }

      return null;
    }

    /// <summary>
    /// Only an exact Functor&lt;bool&gt; is accepted. Other values give null, and the item then
    /// keeps its static Enabled value.
    /// </summary>
    public static Functor<bool> GetAsBoolFunctor(object obj) {
      return obj as Functor<bool>;
    }

    /// <summary>
    /// An absent attribute yields the default, which the callers pass as null. A present attribute
    /// always goes through Color.FromName, so even an unrecognised name yields a Color rather than
    /// the default.
    /// </summary>
    public static Color? GetColorAttribute(XmlNode node, string name, Color? defaultValue) {
      XmlNode xN = node.Attributes[name];

      if (xN == null) {
        return defaultValue;
      }

      return Color.FromName(xN.InnerText);
    }

    /// <summary>
    /// Builds a command that returns a VoidFunctor&lt;object&gt; for filling a menu passed in
    /// later. Non-Body children run once, at command time, with their results discarded. Body
    /// children are stored and run on every call of the returned functor.
    /// </summary>
    public DocumentedCommand GetAddMenuItemsFunctorDocumentedCommand() {
      var result = new DocumentedCommand("Create a VoidFunctor<Object>");
      result.AddRole<object>("Body", "XmlNode that is executed during execution of returned function");

      result.SetFullCommandFunctor((sI, node) => {
          // The scope is captured now, so later calls build their scope from this definition-time
          // scope, not from whatever scope is current when the functor is invoked.
          Scope cur = sI.CurrentScope;
          var childItems = new List<XmlNode>();

          foreach (XmlNode child in node.ChildNodes) {
            if (sI.GetRoleAttribute(child) != "Body") {
              sI.Interpret(child);
            }
            else {
              childItems.Add(child);
            }
          }

          // Each call gets a fresh scope in which "ContextMenu" is the menu argument, so nested
          // commands add to that menu. A trailing separator is removed after the Body children
          // run, and the finally block pops the scope even on exceptions.
          return new VoidFunctor<object>(delegate(object menu) {
              var s = new Scope(cur);

              sI.PushNewScope(s);

              try {
                sI.CurrentScope.Create("ContextMenu", menu);

                foreach (XmlNode childItem in childItems) {
                  sI.Interpret(childItem);
                }

                MenuHelper.RemovePendingSeparatorItem(menu);
              }
              finally {
                sI.PopScope();
              }
            });
        });

      return result;
    }

    /// <summary>
    /// Role children override attributes of the same name; among duplicates, the last child wins.
    /// Returns the created item, or a separator when Separator is true. Returns null, and adds
    /// nothing, when text, staticEnv or dynEnv ends up null.
    /// </summary>
    [SICmdShortDescription("Create a GeneralMenuItem and optionally add it to menu")]
    [SICmdAttribute("Separator", typeof(bool), "Create a separator menu item (do not add to any menu) (default false)")]
    [SICmdAttribute("DefaultMenu", typeof(bool), "Add menu item to menu determined from variable 'ContextMenu'")]
    [SICmdArgument("text", typeof(string), "Text of menu item (before localization)")]
    [SICmdArgument("staticEnv", typeof(string), "Static environment (for localization)")]
    [SICmdArgument("dynEnv", typeof(string), "Dynamic environment (for localization)")]
    [SICmdArgument("enabled", typeof(bool), "Menu item is enabled (default true)")]
    [SICmdArgument("foreColor", typeof(Color), "Color of text")]
    [SICmdArgument("backColor", typeof(Color), "Color of background")]
    [SICmdRole("Menu", typeof(object), "Menu to add item to")]
    [SICmdRole("clickFunctor", typeof(EventHandler), "Functor to call when item is clicked")]
    [SICmdMultiRole("subMenuCommand", typeof(object), "Command executed when the menu is clicked to determine the sub menu")]
    [SICmdRole("enabledFunctor", typeof(Functor<bool>), "Functor to determine if item should be enabled")]
    [SICmdRole("dropDownItemsFunctor", typeof(VoidFunctor<GeneralMenuItem>), "Functor called to determine sub menu for menu item")]
    [SICmdArgument("showIfHasChildren", typeof(bool), "Only show menu item if dropDownItemsFunctor returns children")]
    [SICmdIndex("Menu")]
    public object InterpretCreateMenuItem(SimpleInterpreter sI, XmlNode node) {
      object menu = null;

      // DefaultMenu defaults to true here. A "Menu" role child can still replace or supply the
      // target.
      if (sI.GetBoolAttribute(node, "DefaultMenu", true)) {
        menu = GetMenu(sI, node);
      }

      // Returns early. Other attributes are ignored, and no child is interpreted. The separator is
      // added when a menu is known.
      if (sI.GetBoolAttribute(node, "Separator", false)) {
        var toolStripSeparator = new ToolStripSeparator();

        if (menu != null) {
          MenuHelper.AddMenuItem(menu, toolStripSeparator);
        }

        return toolStripSeparator;
      }

      string text = sI.GetStringAttribute(node, "text");
      // staticEnv falls back to this command's name, so it is only null if a "staticEnv" child
      // converts to null. dynEnv falls back to GetDynEnv.
      string staticEnv = sI.GetStringAttribute(node, "staticEnv", "InterpretCreateMenuItem");
      string dynEnv = sI.GetStringAttribute(node, "dynEnv", GetDynEnv(sI, node));
      var subMenuCommands = new List<XmlNode>();
      bool enabled = sI.GetBoolAttribute(node, "enabled", true);
      Functor<bool> enabledFunctor = null;
      VoidFunctor<GeneralMenuItem> dropDownItemsFunctor = null;
      bool showIfHasChildren = sI.GetBoolAttribute(node, "showIfHasChildren", false);
      EventHandler clickHandler = null;
      // Colours are stored as object so that role children can replace them. A replacement value
      // must be a Color, because the unboxing casts below throw otherwise.
      object currentForeColor = GetColorAttribute(node, "foreColor", null);
      object currentBackColor = GetColorAttribute(node, "backColor", null);

      foreach (XmlNode child in node.ChildNodes) {
        string role = sI.GetRoleAttribute(child);

        // subMenuCommand children are not interpreted now. They are kept and run each time the
        // drop-down is built.
        if (role == "subMenuCommand") {
          subMenuCommands.Add(child);

          continue;
        }

        // Every other child is interpreted exactly once, before its role is examined.
        object item = sI.Interpret(child);

        switch (role) {
          case "Menu":
            menu = item;
            continue;

          case "dynEnv":
            dynEnv = sI.ConvertToString(item);
            continue;

          case "staticEnv":
            staticEnv = sI.ConvertToString(item);
            continue;

          case "text":
            text = sI.ConvertToString(item);
            continue;

          case "clickFunctor":
            clickHandler = GetAsEventHandler(item);
            continue;

          case "enabled":
            enabled = sI.ConvertToBool(item);
            continue;

          case "enabledFunctor":
            enabledFunctor = GetAsBoolFunctor(item);
            continue;

          case "dropDownItemsFunctor":
            dropDownItemsFunctor = GetAsGeneralMenuItemFunctor(item);
            continue;

          case "showIfHasChildren":
            showIfHasChildren = sI.ConvertToBool(item);
            continue;

          case "foreColor":
            currentForeColor = item;
            continue;

          case "backColor":
            currentBackColor = item;
            continue;

          default:
            // Reports the error and continues; the child's value has already been computed and is
            // dropped.
            sI.Steerer.Error("InterpretCreateMenuItem: Unexpected child role", sI.GetRoleAttribute(child), child);
            break;
        }
      }

      // A missing "text" attribute with no "text" child ends here with null, and nothing is added
      // to the menu.
      if (text == null || staticEnv == null || dynEnv == null) {
        return null;
      }

      // An explicit dropDownItemsFunctor takes precedence; the stored subMenuCommand children are
      // used only when none was given.
      if (dropDownItemsFunctor == null && subMenuCommands.Count > 0) {
        Scope curScope = sI.CurrentScope;

        // On each call, pushes a scope built from the scope captured above and binds "ContextMenu"
        // to the item m being filled. Nested commands then add entries to this item's drop-down.
        // The scope is popped in finally.
        dropDownItemsFunctor = m => {
            try {
              var s = new Scope(curScope);

              sI.PushNewScope(s);
              sI.CreateVariable("ContextMenu", m);

              foreach (XmlNode cmd in subMenuCommands) {
                sI.Interpret(cmd);
              }
            }
            finally {
              sI.PopScope();
            }
          };
      }

      var result = new GeneralMenuItem(text, staticEnv, dynEnv);
      // Enabled is always set. EnabledFunctor, the click handler, the drop-down functor and the
      // colours are applied only when present.
      result.Enabled = enabled;

      if (enabledFunctor != null) {
        result.EnabledFunctor = enabledFunctor;
      }

      if (clickHandler != null) {
        result.Click += clickHandler;
      }

      if (dropDownItemsFunctor != null) {
        result.DropDownItemsFunctor = dropDownItemsFunctor;
      }

      if (currentForeColor != null) {
        result.ForeColor = (Color) currentForeColor;
      }

      if (currentBackColor != null) {
        result.BackColor = (Color) currentBackColor;
      }

      // Fills the drop-down once, now, by calling the functor with the item itself. Example: if
      // the subMenuCommands add nothing, the count is 0, menu becomes null, and the item is
      // returned but not attached.
      if (showIfHasChildren) {
        result.DropDownItems.Clear();

        if (dropDownItemsFunctor != null) {
          dropDownItemsFunctor(result);
        }

        if (result.DropDown.Items.Count == 0) {
          menu = null;
        }
      }

      // The item is attached only when a target menu exists and the showIfHasChildren check did
      // not clear it.
      if (menu != null) {
        MenuHelper.AddMenuItem(menu, result);
      }

      return result;
    }

    /// <summary>
    /// Nothing is built at command time except reading DefineSenderArgs. All children are
    /// interpreted again on every call of the returned functor, in a scope that holds "sender",
    /// "EventArgs", "ContextMenu" and, optionally, "Args".
    /// </summary>
    [SICmdShortDescription("Return functor for creation of ContextMenuStrip")]
    [SICmdLongDescription("Return a Functor<Object, ViewControllerEventArgs, ContextMenuStrip> f that first create a new scope, then creates variables 'sender' and 'EventArgs' and assigns the passed values. The f creates a ContextMenuStrip cMS and assigns cMS to variable 'ContextMenu'. The f interprets all the children. Finally it returns cMS.")]
    [SICmdAttribute("DefineSenderArgs", typeof(bool), "Automatically create variable 'Args' based on control 'sender' (default false)")]
    [SICmdIndex("Create", "Menu", "Event")]
    public object InterpretContextMenuStripFunctor(SimpleInterpreter sI, XmlNode node) {
      bool defineSenderArgs = sI.GetBoolAttribute(node, "DefineSenderArgs", false);

      return (Functor<object, ViewControllerEventArgs, ContextMenuStrip>) delegate(object sender, ViewControllerEventArgs eA) {
                                                                             // The adjuster is resolved per call from the current
                                                                             // sender and args, before the scope exists.
                                                                             Functor<ToolStripItem, bool> f = GetMenuItemAdjuster(sender, eA);

                                                                             try {
                                                                               sI.PushNewScope();
                                                                               sI.CreateVariable("sender", sender);
                                                                               sI.CreateVariable("EventArgs", eA);

                                                                               ContextMenuStrip cMS = MenuHelper.CreateContextMenuStrip();

                                                                               sI.CreateVariable("ContextMenu", cMS);

                                                                               // "Args" is defined only when DefineSenderArgs is
                                                                               // true and the sender is a Control. Otherwise
                                                                               // children see no such variable in this scope.
                                                                               if (defineSenderArgs) {
                                                                                 var ctrl = sender as Control;

                                                                                 if (ctrl != null) {
                                                                                   IFunction<string, object> argFunction =
                                                                                     AdditionalControlData.GetAdditionalDataAsFunction(ctrl, null);

                                                                                   sI.CreateVariable("Args", argFunction);
                                                                                 }
                                                                               }

                                                                               if (f != null) {
                                                                                 MenuHelper.PushMenuItemAdjuster(f);
                                                                               }

                                                                               // The children's results are ignored. They are
                                                                               // expected to add their entries through the
                                                                               // "ContextMenu" variable.
                                                                               sI.GetInterpretAllChildren(node);

                                                                               // Trailing separators are stripped only after all
                                                                               // children have run, so the finished strip does not
                                                                               // end in a separator.
                                                                               MenuHelper.RemovePendingSeparatorItem(cMS);

                                                                               return cMS;
                                                                             }
                                                                             finally {
                                                                               if (f != null) {
                                                                                 MenuHelper.PopMenuItemAdjuster();
                                                                               }

                                                                               sI.PopScope();
                                                                             }
                                                                           };
    }

    /// <summary>
    /// Declares the command's arguments and roles through the builder; each Add call returns an
    /// accessor that is evaluated against a context. The command returns a functor that, on each
    /// call, works out the active menu groups from category functors. It stores them as
    /// "EnabledMenuGroups" and interprets the no-role children.
    /// </summary>
    public DocumentedCommand InterpretGroupedContextMenuStripFunctor() {
      var builder = new DocumentedCommandBuilder("GroupedContextMenuStripFunctor") { ShortDescription = "Creates a Functor for the creation of a ContextMenuStrip" };

      var defineSenderArgsFunc = builder.AddArgument<bool>("DefineSenderArgs", "Automatically create variable 'Args' based on control 'sender' (default false)", null);
      var identificatorOfSenderFunc = builder.AddRole<Functor<Control, NTuple<string>>>("IdentificatorOfSenderFunctor", "Functor that returns an identificator NTuple for the sender view", null);
      var getEnabledCategoriesFunctorsFunc = builder.AddMultiRole<Functor<IEnumerable<NTuple<string>>>>("EnabledCategoriesFunctor", "Functor to determine activated categories", null);
      var getEnabledSenderCategoriesFunctorsFunc = builder.AddMultiRole<Functor<NTuple<string>, IEnumerable<NTuple<string>>>>("EnabledSenderCategoriesFunctor", "Functor to determine activated categories based on the sender identification NTuple", null);
      var getDisabledCategoriesFunctorsFunc = builder.AddMultiRole<Functor<IEnumerable<NTuple<string>>>>("DisabledCategoriesFunctor", "Functor to determine deactivated categories", null);
      var getDisabledSenderCategoriesFunctorsFunc = builder.AddMultiRole<Functor<NTuple<string>, IEnumerable<NTuple<string>>>>("DisabledSenderCategoriesFunctor", "Functor to determine deactivated categories based on the sender identification NTuple", null);
      var getMenuGroupsOfCategoryFunctorFunc = builder.AddRole<Functor<NTuple<string>, IEnumerable<NTuple<string>>>>("MenuGroupsOfCategoryFunctor", "Functor that calculates the MenuGroups contained in a category. This Functor is required.", null);
      var getNoRoleFunc = builder.GetChildNodesWithoutRole("Child nodes without role are interpreted ignoring the interpretation result. Commands without role attribute are expected to add menu entries to the context menu.", null);

      builder.CommandFunc = (context) =>
        {
          bool defineSenderArgs = defineSenderArgsFunc(context, false);
          // Without an IdentificatorOfSenderFunctor, every control is identified by the
          // one-element tuple holding an empty string.
          Functor<Control, NTuple<string>> senderIdentificationFunctor = identificatorOfSenderFunc(context, (Control dummy) => NTuple<string>.Create(string.Empty));
          // The functor lists are read once, at command time. The functors themselves are called
          // again at every menu opening, so their results can change between openings.
          IEnumerable<Functor<IEnumerable<NTuple<string>>>> enabledCategoriesFunctors = getEnabledCategoriesFunctorsFunc(context);
          IEnumerable<Functor<NTuple<string>, IEnumerable<NTuple<string>>>> enabledSenderCategoriesFunctors = getEnabledSenderCategoriesFunctorsFunc(context);
          IEnumerable<Functor<IEnumerable<NTuple<string>>>> disabledCategoriesFunctors = getDisabledCategoriesFunctorsFunc(context);
          IEnumerable<Functor<NTuple<string>, IEnumerable<NTuple<string>>>> disabledSenderCategoriesFunctors = getDisabledSenderCategoriesFunctorsFunc(context);
          Functor<NTuple<string>, IEnumerable<NTuple<string>>> menuGroupsOfCategoryFunctor = getMenuGroupsOfCategoryFunctorFunc(context, null);

          // MenuGroupsOfCategoryFunctor is mandatory. Its absence fails while the command is
          // interpreted, not when a menu opens.
          if (menuGroupsOfCategoryFunctor == null) {
            throw new ArgumentException("MenuGroupsOfCategoryFunctor is not set");
          }

          // Calls each functor in order and adds every category it returns to the collection,
          // skipping null results. The collections are HashSets, so duplicates collapse according
          // to NTuple's equality.
          var addToCategoriesFunctor = new VoidFunctor<IEnumerable<Functor<IEnumerable<NTuple<string>>>>, ICollection<NTuple<string>>>((functors, collection) =>
            {
              foreach (Functor<IEnumerable<NTuple<string>>> functor in functors) {
                IEnumerable<NTuple<string>> enabledCategories = functor();

                if (enabledCategories != null) {
                  foreach (NTuple<string> enabledCategory in enabledCategories) {
                    collection.Add(enabledCategory);
                  }
                }
              }
            });

          return new Functor<object, ViewControllerEventArgs, ContextMenuStrip>((sender, eA) =>
            {
              // Fresh sets per call keep one opening's categories from leaking into the next.
              ICollection<NTuple<string>> activatedCategories = new HashSet<NTuple<string>>();
              ICollection<NTuple<string>> deactivatedCategories = new HashSet<NTuple<string>>();

              addToCategoriesFunctor(enabledCategoriesFunctors, activatedCategories);
              addToCategoriesFunctor(disabledCategoriesFunctors, deactivatedCategories);

              // The adjuster is fetched before the scope is pushed; its pop in finally runs only
              // when it was actually pushed, so the stack stays balanced.
              Functor<ToolStripItem, bool> f = GetMenuItemAdjuster(sender, eA);
              // Set only after a successful push; the finally block relies on it.
              bool adjusterPushed = false;

              try {
                context.SimpleInterpreter.PushNewScope();
                context.SimpleInterpreter.CreateVariable("sender", sender);
                context.SimpleInterpreter.CreateVariable("EventArgs", eA);

                ContextMenuStrip cMS = MenuHelper.CreateContextMenuStrip();

                context.SimpleInterpreter.CreateVariable("ContextMenu", cMS);

                var ctrl = sender as Control;

                if (ctrl != null) {
                  NTuple<string> senderIdentification = senderIdentificationFunctor(ctrl);
                  // Wraps each sender-based functor as a parameterless one bound to this sender's
                  // identification. The deferred LINQ query is enumerated right away by
                  // addToCategoriesFunctor.
                  IEnumerable<Functor<IEnumerable<NTuple<string>>>> senderCategoriesFunctors = from p in enabledSenderCategoriesFunctors
                                                                                               select new Functor<IEnumerable<NTuple<string>>>(() => p(senderIdentification));
                  addToCategoriesFunctor(senderCategoriesFunctors, activatedCategories);

                  IEnumerable<Functor<IEnumerable<NTuple<string>>>> senderDisabledFunctors = from p in disabledSenderCategoriesFunctors
                                                                                             select new Functor<IEnumerable<NTuple<string>>>(() => p(senderIdentification));

                  addToCategoriesFunctor(senderDisabledFunctors, deactivatedCategories);

                  // The argument function is fetched for every Control sender, but it is bound to
                  // "Args" only when DefineSenderArgs is true.
                  IFunction<string, object> argFunction = AdditionalControlData.GetAdditionalDataAsFunction(ctrl, null);

                  if (defineSenderArgs) {
                    context.SimpleInterpreter.CreateVariable("Args", argFunction);
                  }
                }

                // A disabled category always wins over an enabled one. Example: enabled {A, B} and
                // disabled {B} leave {A}.
                foreach (NTuple<string> disabled in deactivatedCategories) {
                  activatedCategories.Remove(disabled);
                }

                ICollection<NTuple<string>> activeMenuGroups = new HashSet<NTuple<string>>();

                // Collects the groups of every remaining category. Null group lists are skipped,
                // and duplicate groups collapse.
                foreach (NTuple<string> iter in activatedCategories) {
                  IEnumerable<NTuple<string>> groups = menuGroupsOfCategoryFunctor(iter);

                  if (groups != null) {
                    foreach (NTuple<string> group in groups) {
                      activeMenuGroups.Add(group);
                    }
                  }
                }

                // Groups of every disabled category are removed, even when an active category also
                // contains them. Example: A → {g1, g2} and disabled B → {g2} give {g1}. The
                // functor is called for disabled categories that were never enabled as well.
                foreach (NTuple<string> disabled in deactivatedCategories) {
                  IEnumerable<NTuple<string>> groups = menuGroupsOfCategoryFunctor(disabled);

                  if (groups != null) {
                    foreach (NTuple<string> group in groups) {
                      activeMenuGroups.Remove(group);
                    }
                  }
                }

                // Stored in the per-call scope, where nested ContextMenuGroup commands look it up.
                context.SimpleInterpreter.CreateVariable("EnabledMenuGroups", activeMenuGroups);

                if (f != null) {
                  MenuHelper.PushMenuItemAdjuster(f);
                  adjusterPushed = true;
                }

                // The no-role children are interpreted again on each call, after the groups are
                // known, so ContextMenuGroup children can gate their entries.
                foreach (XmlNode noRole in getNoRoleFunc(context)) {
                  context.SimpleInterpreter.Interpret(noRole);
                }
                
                MenuHelper.RemovePendingSeparatorItem(cMS);

                return cMS;
              }
              finally {
                if (adjusterPushed) {
                  MenuHelper.PopMenuItemAdjuster();
                }

                context.SimpleInterpreter.PopScope();
              }
            });
        };

      builder.SetReturn<Functor<object, ViewControllerEventArgs, ContextMenuStrip>>("Functor creating a context menu strip dependent of the sender and the event args.");

      return builder.Command;
    }

    /// <summary>
    /// Shows a block of entries only when its group tuple is in "EnabledMenuGroups". It always
    /// returns null; its children are expected to add entries to the current menu themselves.
    /// </summary>
    public DocumentedCommand InterpretContextMenuGroup() {
      var builder = new DocumentedCommandBuilder("ContextMenuGroup") { ShortDescription = "Defines a group of context menu entries.",
                                                                       LongDescription = "When this command is used in combination with GroupedContextMenuStripFunctor, it is used to control the group visibility as " +
                                                                                         "GroupedContextMenuStripFunctor calculates, which groups are supposed to be visible. If a group is not visible, the children of " +
                                                                                         "this command are not interpreted." };

      // Turns the Names attribute into a tuple. A null or empty value gives a one-element tuple
      // with an empty string. Otherwise the value is split on commas and each part is trimmed, so
      // "Edit, Copy" becomes ("Edit", "Copy"). Empty parts such as in "a,,b" are kept as empty
      // strings.
      Func<string, NTuple<string>> converter = (string value) =>
                                                 {
                                                   if (string.IsNullOrEmpty(value)) {
                                                     return NTuple<string>.Create(string.Empty);
                                                   }
                                                   else {
                                                     return NTuple<string>.Create((from part in value.Split(',') select part.Trim()).ToArray());
                                                   }
                                                 };

      var getNamesAttributeFunc = builder.AddActionAttribute("Names", "Names", converter, "The group ID NTuple. Use comma separated strings to define the NTuple as an attribute.", null);
      var getNoRoleFunc = builder.GetChildNodesWithoutRole("Child nodes without role are interpreted ignoring the interpretation result. Commands without role attribute are expected to add menu entries to the context menu.", null);

      builder.CommandFunc = (context) =>
                            {
                              NTuple<string> names = getNamesAttributeFunc(context, null);

                              // When no tuple is obtained, no child is interpreted.
                              if (names == null) {
                                return null;
                              }

                              // Outside a GroupedContextMenuStripFunctor call, this lookup
                              // normally finds no collection, and the group's children are then
                              // skipped entirely.
                              ICollection<NTuple<string>> activeMenuGroups = context.SimpleInterpreter.CurrentScope.Contents("EnabledMenuGroups") as ICollection<NTuple<string>>;

                              if (activeMenuGroups == null) {
                                return null;
                              }

                              // Membership uses the collection's NTuple equality, so the tuple
                              // must match a group exactly, element by element.
                              if (activeMenuGroups.Contains(names)) {
                                foreach (XmlNode noRole in getNoRoleFunc(context)) {
                                  context.SimpleInterpreter.Interpret(noRole);
                                }
                              }

                              return null;
                            };

      builder.SetReturn<object>("Always returns null.");

      return builder.Command;
    }

    /// <summary>
    /// Builds a command that adds a copy item to the menu from GetMenu. Children with the roles
    /// Elements, DragDropEffects and Callback override the defaults; other roles are interpreted
    /// and silently ignored. Returns the menu, whether or not an item was added.
    /// </summary>
    public DocumentedCommand GetAddCopyMenuItemDocumentedCommand() {
      var result = new DocumentedCommand("Add menu item allowing to copy selected elements");
      result.AddArgument<string>("Text", "Text of menu item (can still be localized), default is 'Copy'");
      result.AddArgument<bool>("Enabled", "If false, the menu item will be displayed deactivated. True by default.");
      result.AddRole<object>("Elements", "Elements to be copied");
      result.AddRole<VoidFunctor<IOperationResult>>("Callback", "Functor called when ??");
      result.AddArgument<DragDropEffects>("DragDropEffects", "Allowed DragDropEffects (default is Copy)");
      result.AddIndex("Copy", "Cut", "Menu");

      result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) => {
        string text = sI.GetStringAttribute(node, "Text", "Copy");
        bool enabled = sI.GetBoolAttribute(node, "Enabled", true);
        string dynEnv = GetDynEnv(sI, node);
        object o = GetMenu(sI, node);
        object elements = null;
        // Defaults to Copy. A "DragDropEffects" role child replaces it, and its value must unbox
        // to DragDropEffects or the cast throws.
        DragDropEffects dde = sI.GetEnumAttribute<DragDropEffects>(node, "DragDropEffects", DragDropEffects.Copy);
        string callbackString = sI.GetStringAttribute(node, "Callback");
        VoidFunctor<IOperationResult> cback = null;

        // The attribute value "StandardCut" installs a callback that passes null to
        // CopyPaste.SetDataObjectToClipboard. A "Callback" role child replaces it; a value of
        // another type turns it into null.
        if (callbackString == "StandardCut") {
          cback = delegate(IOperationResult oR) {
            CopyPaste.SetDataObjectToClipboard(null);
          };
        }

        foreach (XmlNode child in node.ChildNodes) {
          object o1 = sI.Interpret(child);

          switch (sI.GetRoleAttribute(child)) {
            case "Elements":
              elements = o1;
              break;
            case "DragDropEffects":
              dde = (DragDropEffects)o1;
              break;
            case "Callback":
              cback = o1 as VoidFunctor<IOperationResult>;
              break;
          }
        }

        // Without a menu or elements, nothing is added. The possibly null menu is returned.
        if (o == null || elements == null) {
          return o;
        }

        var item = new GeneralMenuItem(text, "GetAddCopyMenuItemDocumentedCommand", dynEnv);
        var en = elements as IEnumerable;

        // The item is enabled only if Enabled is true and the elements are either not enumerable
        // or contain at least one value. Example: an empty list gives a disabled item.
        item.Enabled = enabled && (en == null || CompareEnumerables.HasAtLeastCountValues(en, 1));
        // Each click builds a new data object from the elements captured now. Later clicks
        // therefore copy the same elements object, not a re-evaluated one.
        item.Click += delegate(object sender, EventArgs e) {
          IDataObject dO = CopyPaste.GetNewDataObject();

          CopyPaste.AddDataToDataObject(dO, elements);
          CopyPaste.CopyData(dO, dde, cback);
        };

        MenuHelper.AddMenuItem(o, item);

        return o;
      });

      return result;
    }

    /// <summary>
    /// Unlike the menu-item variant, this copies immediately, while the command is interpreted.
    /// Unknown roles are reported through the steerer, and elements is passed on even when no
    /// "Elements" child set it.
    /// </summary>
    public DocumentedCommand GetCopyDocumentedCommand() {
      var result = new DocumentedCommand("Get command which can be used to copy elements");
      result.AddRole<object>("Elements", "Elements to be copied");
      result.AddRole<VoidFunctor<IOperationResult>>("Callback", "Functor called when ??");
      result.AddArgument<DragDropEffects>("DragDropEffects", "Allowed DragDropEffects (default is Copy)");
      result.SetReturn<object>("Always returns null");
      result.AddIndex("Copy", "Cut");

      result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) => {
        object elements = null;
        DragDropEffects dde = sI.GetEnumAttribute<DragDropEffects>(node, "DragDropEffects", DragDropEffects.Copy);
        string callbackString = sI.GetStringAttribute(node, "Callback");
        VoidFunctor<IOperationResult> cback = null;

        if (callbackString == "StandardCut") {
          cback = delegate(IOperationResult oR) {
            CopyPaste.SetDataObjectToClipboard(null);
          };
        }

        foreach (XmlNode child in node.ChildNodes) {
          object o = sI.Interpret(child);

          switch (sI.GetRoleAttribute(child)) {
            case "Elements":
              elements = o;
              break;
            case "DragDropEffects":
              dde = (DragDropEffects)o;
              break;
            case "Callback":
              cback = o as VoidFunctor<IOperationResult>;
              break;
            default:
              sI.Steerer.Error("GetCopyDocumentedCommand: Unexpected child role", sI.GetRoleAttribute(child), child);
              break;
          }
        }

        IDataObject dO = CopyPaste.GetNewDataObject();        

        CopyPaste.AddDataToDataObject(dO, elements);
        CopyPaste.CopyData(dO, dde, cback);

        return null;
      });

      return result;
    }

    /// <summary>
    /// Builds a command that adds a paste item. The "CanDo" role is accepted but not declared in
    /// the documentation. Without a menu or an operation, the menu is returned unchanged.
    /// </summary>
    public DocumentedCommand GetAddPasteMenuItemDocumentedCommand() {
      var result = new DocumentedCommand("Add menu item allowing to paste copied elements");
      result.AddArgument<string>("Text", "Text of menu item (can still be localized), default is 'Paste'");
      result.AddArgument<bool>("ForceVisibility", "If true, the menu item will be created but disabled when no operation is possible. Default is false");
      result.AddRole<Functor<IDataObject, DragDropEffects, IOperationResult>>("Operation", "Operation to perform with copied elements");
      result.AddIndex("Copy", "Paste", "Menu");

      result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) => {
        string text = sI.GetStringAttribute(node, "Text", "Paste");
        string dynEnv = GetDynEnv(sI, node);
        object o = GetMenu(sI, node);
        bool forceVisibility = sI.GetBoolAttribute(node, "ForceVisibility", false);
        Functor<IDataObject, DragDropEffects, IOperationResult> operation = null;
        Functor<IDataObject, DragDropEffects, bool> canDo = null;

        foreach (XmlNode child in node.ChildNodes) {
          object o1 = sI.Interpret(child);

          switch (sI.GetRoleAttribute(child)) {
            case "Operation":
              operation = o1 as Functor<IDataObject, DragDropEffects, IOperationResult>;
              break;
            case "CanDo":
              canDo = o1 as Functor<IDataObject, DragDropEffects, bool>;
              break;
            default:
              sI.Steerer.Error("GetAddPasteMenuItemDocumentedCommand: Unexpected child role", sI.GetRoleAttribute(child), child);
              break;
          }
        }

        if (o == null || operation == null) {
          return o;
        }

        bool enabled = true;

        // The CanDo check runs once, at creation time. When it fails, the item is added disabled
        // if ForceVisibility is true; otherwise the command returns null instead of the menu.
        // Without CanDo, the item is always enabled.
        if (canDo != null) {
          if (!CopyPaste.CanDoOp(canDo)) {
            if (!forceVisibility) {
              return null;
            }
            else {
              enabled = false;
            }
          }
        }

        var item = new GeneralMenuItem(text, "GetAddPasteMenuItemDocumentedCommand", dynEnv);
        item.Enabled = enabled;

        // The operation captured at creation runs on each click.
        item.Click += delegate(object sender, EventArgs e) {
          CopyPaste.DoOp(operation);
        };

        MenuHelper.AddMenuItem(o, item);

        return o;
      });

      return result;
    }

    /// <summary>
    /// Pastes immediately while the command is interpreted. Children with unknown roles are
    /// interpreted and ignored. A failing CanDo check skips the operation; otherwise DoOp runs even
    /// if no Operation child was found.
    /// </summary>
    public DocumentedCommand GetPasteDocumentedCommand() {
      var result = new DocumentedCommand("Gets command which can be used to paste copied elements");
      result.AddRole<Functor<IDataObject, DragDropEffects, IOperationResult>>("Operation", "Operation to perform with copied elements");
      result.SetReturn<object>("Always returns null");
      result.AddIndex("Copy", "Paste");

      result.SetFullCommandFunctor((sI, node) => {
        Functor<IDataObject, DragDropEffects, IOperationResult> operation = null;
        Functor<IDataObject, DragDropEffects, bool> canDo = null;

        foreach (XmlNode child in node.ChildNodes) {
          object o = sI.Interpret(child);

          switch (sI.GetRoleAttribute(child)) {
            case "Operation":
              operation = o as Functor<IDataObject, DragDropEffects, IOperationResult>;
              break;
            case "CanDo":
              canDo = o as Functor<IDataObject, DragDropEffects, bool>;
              break;
          }
        }

        if (canDo != null) {
          if (!CopyPaste.CanDoOp(canDo)) {
            return null;
          }
        }

        CopyPaste.DoOp(operation);

        return null;
      });

      return result;
    }

    /// <summary>
    /// Adds one item per possible value of the named AdditionalControlData. Each click sets that
    /// value; the current value is checked, or left out when showCurrentValue is false. A null
    /// control, name or menu, or a null value list, adds nothing.
    /// </summary>
    private void AddChangeAdditionalControlDataMenuItems(object menu, Control ctrl, string name, bool checkParents, string dynEnv,
      Functor<Control, string, IEnumerable> valuesFunctor, bool showCurrentValue) {
      if (ctrl == null || name == null || menu == null) {
        return;
      }

      IEnumerable values;

      // ValuesFunctor, when given, replaces the value list declared by the data's type.
      if (valuesFunctor != null) {
        values = valuesFunctor(ctrl, name);
      }
      else {
        values = AdditionalControlData.GetAdditionalDataType(ctrl, name, checkParents).Values;
      }

      if (values == null) {
        return;
      }

      // Read once, when the items are built. Items built earlier are not rechecked when the value
      // changes.
      object current = AdditionalControlData.GetAdditionalData(ctrl, name, checkParents);

      foreach (object value in values) {
        // Uses static object.Equals, so a null current value compares without throwing. Example:
        // values {A, B, C} with current B and showCurrentValue false give items A and C.
        if (showCurrentValue || !Equals(value, current)) {
          // Copied into a per-iteration local so that each click handler sets its own value.
          object value1 = value;
          GeneralMenuItem item = new GeneralMenuItem(value.ToString(), "AddChangeAdditionalControlDataMenuItems", dynEnv);
          item.Click += delegate(object sender, EventArgs e) {
            AdditionalControlData.SetAdditionalData(ctrl, name, value1);
          };
          item.Checked = Equals(value, current);
          MenuHelper.AddMenuItem(menu, item);
        }
      }
    }

    /// <summary>
    /// Returns a functor that climbs at most level parents from the given control. It stops at the
    /// topmost ancestor when fewer exist. Example: with level 2 and a chain button → panel → form,
    /// it returns the form; level 5 on the same chain also returns the form. A level of 0 or less
    /// returns the control itself.
    /// </summary>
    private static Functor<Control, Control> GetControlFunctor(int level) {
      return ctrl => {
              for (int i = 0; i < level; i++) {
                Control parent = ctrl.Parent;

                if (parent == null) {
                  return ctrl;
                }

                ctrl = parent;
              }

              return ctrl;
            };
    }

    /// <summary>
    /// A functor is returned unchanged. A numeric string or a boxed int becomes a parent-climbing
    /// functor; for example "1" selects the direct parent. Null and any other value give null.
    /// </summary>
    private static Functor<Control, Control> ConvertToControlFunctor(XmlNode node, object obj) {
      if (obj == null) {
        return null;
      }
      
      var result = obj as Functor<Control, Control>;

      if (result != null) {
        return result;
      }

      var str = obj as string;
      int i;

      if (str != null && int.TryParse(str, out i)) {
        return GetControlFunctor(i);
      }

      if (obj.GetType() == typeof(int)) {
        return GetControlFunctor((int) obj);
      }

      return null;
    }

    [SICmdShortDescription("Add menu items to change AdditionalControlData of control")]
    [SICmdArgument("ControlFunctor", typeof(Functor<Control, Control>), "Functor used to determine the control on which the AdditionalControlData should be changed based on the sender control, if not specified the sender control is used")]
    [SICmdArgument("Name", typeof(String), "Name of AdditionalControlData to change")]
    [SICmdArgument("CheckParents", typeof(bool), "Check the parents of the control for the additional control data")]
    [SICmdArgument("ShowCurrentValue", typeof(bool), "If true the current value is shown as checked menu item, otherwise it is not shown as menu item")]
    [SICmdRole("ValuesFunctor", typeof(Functor<Control, string, IEnumerable>), "Functor used to determine the possible values to choose from (if not specified the values are determined from the type of the AdditionalControlData)")]
    [SICmdArgument("dynEnv", typeof(string), "Dynamic environment (for localization)")]
    [SICmdIndex("Create", "Menu", "AdditionalControlData")]
    public object InterpretAddChangeAdditionalControlDataMenuItems(SimpleInterpreter sI, XmlNode node) {
      // Starts from the sender control. GetSender's result is cast with as, so a non-Control
      // sender becomes null.
      var ctrl = GetSender(sI, node) as Control;
      // From the attribute, only a number can produce a functor, because a string is parsed with
      // int.TryParse. A functor needs a "ControlFunctor" role child.
      Functor<Control, Control> cF = ConvertToControlFunctor(null, sI.GetStringAttribute(node, "ControlFunctor"));
      string name = sI.GetStringAttribute(node, "Name");
      string dynEnv = GetDynEnv(sI, node);
      object menu = GetMenu(sI, node);
      bool checkParents = sI.GetBoolAttribute(node, "CheckParents", true);
      bool showCurrentValue = sI.GetBoolAttribute(node, "ShowCurrentValue", true);
      Functor<Control, string, IEnumerable> valuesFunctor = null;

      // Children override the attributes. Unknown roles are interpreted and ignored without an
      // error.
      foreach (XmlNode child in node.ChildNodes) {
        object o = sI.Interpret(child);
        var r = sI.GetRoleAttribute(child);

        switch (r) {
          case "ControlFunctor":
            cF = ConvertToControlFunctor(child, o);
            break;
          case "Name":
            name = sI.ConvertToString(o);
            break;
          case "CheckParents":
            checkParents = sI.ConvertToBool(o);
            break;
          case "ShowCurrentValue":
            showCurrentValue = sI.ConvertToBool(o);
            break;
          case "dynEnv":
            dynEnv = sI.ConvertToString(o);
            break;
          case "ValuesFunctor":
            valuesFunctor = sI.ConvertToFunctor<Control, string, IEnumerable>(child, o);
            break;
        }
      }

      // The functor receives the sender control, which may be null, and the control it returns
      // becomes the target.
      if (cF != null) {
        ctrl = cF(ctrl);
      }
      
      AddChangeAdditionalControlDataMenuItems(menu, ctrl, name, checkParents, dynEnv, valuesFunctor, showCurrentValue);

      // The menu is returned even when AddChangeAdditionalControlDataMenuItems added nothing.
      return menu;
    }

    [SICmdShortDescription("Add sub-menu to change AdditionalControlData of a control")]
    [SICmdArgument("ControlFunctor", typeof(Functor<Control, Control>), "Functor used to determine the control on which the AdditionalControlData should be changed based on the sender control, if not specified the sender control is used")]
    [SICmdArgument("Name", typeof(String), "Name of AdditionalControlData to change")]
    [SICmdArgument("CheckParents", typeof(bool), "Check the parents of the control for the additional control data")]
    [SICmdArgument("ShowCurrentValue", typeof(bool), "If true the current value is shown as checked menu item, otherwise it is not shown as menu item")]
    [SICmdRole("ValuesFunctor", typeof(Functor<Control, string, IEnumerable>), "Functor used to determine the possible values to choose from (if not specified the values are determined from the type of the AdditionalControlData)")]
    [SICmdArgument("text", typeof(string), "Text of menu item (before localization)")]
    [SICmdArgument("dynEnv", typeof(string), "Dynamic environment (for localization)")]
    [SICmdIndex("Create", "Menu", "AdditionalControlData")]
    public object InterpretAddChangeAdditionalControlDataSubMenu(SimpleInterpreter sI, XmlNode node) {
      // Same inputs as the flat variant plus "text". It adds a single sub-menu item whose entries
      // are built lazily, each time its drop-down is requested.
      var ctrl = GetSender(sI, node) as Control;
      Functor<Control, Control> cF = ConvertToControlFunctor(null, sI.GetStringAttribute(node, "ControlFunctor"));
      string name = sI.GetStringAttribute(node, "Name");
      string dynEnv = GetDynEnv(sI, node);
      object menu = GetMenu(sI, node);
      string text = sI.GetStringAttribute(node, "text", "ChangeAdditionalControlDataSubMenu");
      bool checkParents = sI.GetBoolAttribute(node, "CheckParents", true);
      bool showCurrentValue = sI.GetBoolAttribute(node, "ShowCurrentValue", true);
      Functor<Control, string, IEnumerable> valuesFunctor = null;

      foreach (XmlNode child in node.ChildNodes) {
        object o = sI.Interpret(child);
        var r = sI.GetRoleAttribute(child);

        switch (r) {
          case "text":
            text = sI.ConvertToString(o);
            break;
          case "ControlFunctor":
            cF = ConvertToControlFunctor(child, o);
            break;
          case "Name":
            name = sI.ConvertToString(o);
            break;
          case "CheckParents":
            checkParents = sI.ConvertToBool(o);
            break;
          case "ShowCurrentValue":
            showCurrentValue = sI.ConvertToBool(o);
            break;
          case "dynEnv":
            dynEnv = sI.ConvertToString(o);
            break;
          case "ValuesFunctor":
            valuesFunctor = sI.ConvertToFunctor<Control, string, IEnumerable>(child, o);
            break;
        }
      }

      if (cF != null) {
        ctrl = cF(ctrl);
      }

      if (ctrl == null || name == null || menu == null) {
        return menu;
      }

      // Whether the sub-menu appears depends only on the values declared by the data's type;
      // ValuesFunctor is consulted later, when the drop-down is filled.
      IEnumerable<object> values = AdditionalControlData.GetAdditionalDataType(ctrl, name, checkParents).Values;

      if (values == null) {
        return menu;
      }

      // An empty value list adds no sub-menu, and the menu is returned unchanged.
      if (CompareEnumerables.HasAtMostCountValues(values, 0)) {
        return menu;
      }

      GeneralMenuItem subMenu = new GeneralMenuItem(text, "InterpretAddChangeAdditionalControlDataSubMenu", dynEnv);

      // Runs on each drop-down request, so the value list and the checked item reflect the data at
      // that moment. The sub-menu item itself serves as the menu its entries are added to.
      subMenu.DropDownItemsFunctor = delegate {
        AddChangeAdditionalControlDataMenuItems(subMenu, ctrl, name, checkParents, dynEnv, valuesFunctor, showCurrentValue);
      };

      MenuHelper.AddMenuItem(menu, subMenu);

      return menu;
    }
  }
}
