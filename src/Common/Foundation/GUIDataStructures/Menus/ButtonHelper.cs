using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.GUIDataStructures.Menus
{
  /// <summary>
  /// This class contains methods to create menus and context menus and to add menu items to them.
  /// Menu items are only added if a license is available for them and the topmost menu item adjuster accepts them.
  /// Further menu types can be supported by registering add-to-menu functors. Context menu strips created here
  /// forward the F1 key to the <see cref="ToolStripItemHelpFunctor"/>.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class MenuHelper
  {
    private static Functor<ToolStripItem, bool> m_LicenseAvailableFunctor;

    private static VoidFunctor<ToolStripItem> s_ToolStripItemHelpFunctor;

    private static List<Functor<object, ToolStripItem, bool>> s_AddToMenuFunctors = new List<Functor<object, ToolStripItem, bool>>();

    private static Stack<Functor<ToolStripItem, bool>> s_MenuItemAdjusterStack = new Stack<Functor<ToolStripItem, bool>>();

    private static List<MyContextMenuStrip> closedContextMenuStrips = new List<MyContextMenuStrip>();

    /// <summary>
    /// Check if a ToolStripItem is enabled by a functor.
    /// If no functor is set, all items are regarded as licensed.
    /// </summary>
    public static Functor<ToolStripItem, bool> LicenseAvailableFunctor
    {
      get { return m_LicenseAvailableFunctor; }
      set { m_LicenseAvailableFunctor = value; }
    }

    /// <summary>
    /// Returns whether a license is available for the given item.
    /// </summary>
    public static bool LicenseAvailable(ToolStripItem tSI)
    {
      Functor<ToolStripItem, bool> functor = LicenseAvailableFunctor;
      if (functor == null)
        return true;
      return functor(tSI);
    }

    private static bool AdjustMenuItem(ToolStripItem item)
    {
      // With no adjuster pushed, or a null one on top, every item is accepted.
      if (s_MenuItemAdjusterStack.Count == 0)
        return true;
      Functor<ToolStripItem, bool> adjuster = s_MenuItemAdjusterStack.Peek();
      if (adjuster == null)
        return true;
      return adjuster(item);
    }

    /// <summary>
    /// Pushes a menu item adjuster that decides whether items are added.
    /// </summary>
    public static void PushMenuItemAdjuster(Functor<ToolStripItem, bool> adjuster)
    {
      // Only the top of the stack is consulted, so a pushed adjuster hides all earlier ones until
      // it is popped. A null adjuster may be pushed to accept everything for a while.
      s_MenuItemAdjusterStack.Push(adjuster);
    }

    /// <summary>
    /// Removes the topmost menu item adjuster.
    /// </summary>
    public static void PopMenuItemAdjuster()
    {
      // Pops must pair with pushes. Popping an empty stack throws InvalidOperationException.
      s_MenuItemAdjusterStack.Pop();
    }

    /// <summary>
    /// Returns the topmost menu item adjuster or null.
    /// </summary>
    public static Functor<ToolStripItem, bool> GetMenuItemAdjuster()
    {
      if (s_MenuItemAdjusterStack.Count == 0)
        return null;
      return s_MenuItemAdjusterStack.Peek();
    }

    private static bool ApplyMenuItemAdjuster(ToolStripItem tSI)
    {
      Functor<ToolStripItem, bool> adjuster = GetMenuItemAdjuster();
      if (adjuster == null)
        return true;
      return adjuster(tSI);
    }

    /// <summary>
    /// Registers a functor that adds an item to a menu type not known here. It returns true if it handled the menu.
    /// </summary>
    public static void AddAddToMenuFunctor(Functor<object, ToolStripItem, bool> f)
    {
      s_AddToMenuFunctors.Add(f);
    }

    public static void AddMenuItem(object menu, ToolStripItem item)
    {
      AddMenuItem(menu, item, false);
    }

    public static void AddMenuItem(object menu, ToolStripItem item, bool forceMultiSeparator)
    {
      if (menu == null || item == null)
        return;
      // An empty menu counts as ending with a separator, so a separator is never added first or
      // twice in a row unless forceMultiSeparator is set.
      if (!forceMultiSeparator && IsSeparatorItem(item) && IsLastMenuItemSeparator(menu))
        return;
      // The licence check and the topmost adjuster both run before the menu type is looked at, so
      // a rejected item is dropped for every kind of menu, including registered ones.
      if (!LicenseAvailable(item))
        return;
      if (!ApplyMenuItemAdjuster(item))
        return;

      // ToolStripMenuItem is tested first, so a menu item always receives the new item as a
      // drop-down child.
      ToolStripMenuItem menuItem = menu as ToolStripMenuItem;
      if (menuItem != null)
      {
        menuItem.DropDownItems.Add(item);
        return;
      }
      ToolStrip toolStrip = menu as ToolStrip;
      if (toolStrip != null)
      {
        toolStrip.Items.Add(item);
        return;
      }
      IList list = menu as IList;
      if (list != null)
      {
        list.Add(item);
        return;
      }
      // Items that are not GeneralMenuItem reach the shortcut manager as null, and Add ignores
      // null.
      ShortCutManager shortCutManager = menu as ShortCutManager;
      if (shortCutManager != null)
      {
        shortCutManager.Add(item as GeneralMenuItem);
        return;
      }
      // Registered functors are asked in the order they were added, and the first that returns
      // true stops the search. If none claims the menu, the item is silently dropped.
      foreach (Functor<object, ToolStripItem, bool> addToMenu in s_AddToMenuFunctors)
      {
        if (addToMenu(menu, item))
          return;
      }
    }

    public static void AddMenuItem(object menu, IAction action, string dynEnv, ICollection<string> addTexts)
    {
      if (action == null)
        return;
      // Actions that do not make sense in this environment get no menu item at all.
      if (!action.OpMakesSense(dynEnv))
        return;
      GeneralMenuItem menuItem = new GeneralMenuItem(action, dynEnv, addTexts, (VoidFunctor<GeneralMenuItem>)null);
      AddMenuItem(menu, menuItem);
    }

    public static void AddSeparatorItem(object menu, bool force)
    {
      AddMenuItem(menu, new ToolStripSeparator(), force);
    }

    public static void AddSeparatorItem(object menu)
    {
      AddSeparatorItem(menu, false);
    }

    /// <summary>
    /// Removes a trailing separator from the menu.
    /// </summary>
    public static void RemovePendingSeparatorItem(object menu)
    {
      IList items = GetMenuItemList(menu);
      if (items == null)
        return;
      int count = items.Count;
      if (count == 0)
        return;
      // Only one trailing separator is removed per call.
      if (!IsSeparatorItem(items[count - 1]))
        return;
      items.RemoveAt(count - 1);
    }

    public static bool IsSeparatorItem(object item)
    {
      return item is ToolStripSeparator;
    }

    public static IList GetMenuItemList(object menu)
    {
      // An IList menu takes precedence over its ToolStrip item collections. A menu of an unknown
      // type yields null.
      IList items = menu as IList;
      if (items == null)
      {
        ToolStripMenuItem menuItem = menu as ToolStripMenuItem;
        if (menuItem != null)
          items = menuItem.DropDownItems;
      }
      if (items == null)
      {
        ToolStrip toolStrip = menu as ToolStrip;
        if (toolStrip != null)
          items = toolStrip.Items;
      }
      return items;
    }

    /// <summary>
    /// Returns true if the menu is empty or ends with a separator.
    /// </summary>
    public static bool IsLastMenuItemSeparator(object menu)
    {
      IList items = GetMenuItemList(menu);
      // An unknown menu type is never treated as ending with a separator, so separators are always
      // passed on to it.
      if (items == null)
        return false;
      int count = items.Count;
      if (count == 0)
        return true;
      return IsSeparatorItem(items[count - 1]);
    }

    public static void AddMenuItemForForestElement<T>(object menu, string dynEnv, IForest<T> forest, Functor<T, string> text, Functor<T, ICollection<string>> addTexts, Functor<T, bool> enabled, VoidFunctor<T> op, T node)
    {
      if (forest == null || op == null)
        return;
      // Missing text, enabled and addTexts functors fall back to ToString, always enabled and no
      // additional texts.
      if (text == null)
        text = obj => obj != null ? obj.ToString() : "";
      if (enabled == null)
        enabled = obj => true;
      if (addTexts == null)
        addTexts = obj => null;

      GeneralMenuItem mI = new GeneralMenuItem(text(node), "HCSAccess.AddMenuItemsForForest", dynEnv, addTexts(node), (VoidFunctor<GeneralMenuItem>)null);
      mI.Enabled = enabled(node);
      // Leaves run op when clicked. Inner nodes fill their drop-down lazily through the functor,
      // so children are only enumerated when the submenu is built.
      if (forest.IsLeaf(node))
      {
        mI.Click += (sender, e) => op(node);
      }
      else
      {
        mI.DropDownItemsFunctor = item =>
        {
          foreach (T child in forest.Children(node))
            AddMenuItemForForestElement(mI, dynEnv, forest, text, addTexts, enabled, op, child);
        };
      }
      AddMenuItem(menu, mI);
    }

    public static void AddMenuItemsForForest<T>(object menu, string dynEnv, IForest<T> forest, Functor<T, string> text, Functor<T, ICollection<string>> addTexts, Functor<T, bool> enabled, VoidFunctor<T> op)
    {
      if (forest == null || op == null)
        return;
      foreach (T node in forest.TopNodes)
        AddMenuItemForForestElement(menu, dynEnv, forest, text, addTexts, enabled, op, node);
    }

    public static void AddMenuItemsForForest<T>(object menu, string dynEnv, IForest<T> forest, Functor<T, string> text, Functor<T, bool> enabled, VoidFunctor<T> op)
    {
      AddMenuItemsForForest(menu, dynEnv, forest, text, null, enabled, op);
    }

    /// <summary>
    /// Functor that shows the help for a tool strip item.
    /// </summary>
    public static VoidFunctor<ToolStripItem> ToolStripItemHelpFunctor
    {
      get { return s_ToolStripItemHelpFunctor; }
      set { s_ToolStripItemHelpFunctor = value; }
    }

    private static void ContextMenuHelpEventHandler(object sender, HelpEventArgs e)
    {
      ContextMenuStrip contextMenu = (ContextMenuStrip)sender;
      // Help for the item under the mouse, falling back to the item that opened this drop-down.
      // Without either, the request stays unhandled.
      ToolStripItem item = contextMenu.GetItemAt(e.MousePos);
      if (item == null)
      {
        item = contextMenu.OwnerItem;
        if (item == null)
          return;
      }
      VoidFunctor<ToolStripItem> helpFunctor = ToolStripItemHelpFunctor;
      // Without a help functor, e.Handled stays false so the default help handling can run.
      if (helpFunctor == null)
        return;
      helpFunctor(item);
      e.Handled = true;
    }

    /// <summary>
    /// Disposes context menu strips that were closed and are no longer visible.
    /// </summary>
    public static void DisposeClosedContextMenuStrips()
    {
      lock (closedContextMenuStrips)
      {
        foreach (MyContextMenuStrip contextMenu in closedContextMenuStrips)
        {
          // Strips that are still shown are only dropped from the list, not disposed, and are not
          // revisited later.
          if (!contextMenu.Visible)
            contextMenu.Dispose();
        }
        closedContextMenuStrips.Clear();
      }
    }

    public static ContextMenuStrip CreateContextMenuStrip()
    {
      return CreateContextMenuStrip(true);
    }

    public static ContextMenuStrip CreateContextMenuStrip(bool allowDisposeAfterClose)
    {
      // Strips closed earlier are disposed lazily, when the next strip is created. A strip is
      // never disposed inside its own Closed event.
      DisposeClosedContextMenuStrips();
      MyContextMenuStrip cM = new MyContextMenuStrip();
      cM.KeyDown += (sender, e) =>
      {
        // F1 is turned into a help request at the current mouse position, converted to client
        // coordinates so GetItemAt can find the item under the cursor.
        if (e.KeyCode == Keys.F1)
        {
          Point mousePosition = Control.MousePosition;
          cM.CallHelpRequested(new HelpEventArgs(cM.PointToClient(mousePosition)));
          e.Handled = true;
        }
      };
      cM.HelpRequested += ContextMenuHelpEventHandler;
      if (allowDisposeAfterClose)
      {
        // Only strips that allow it are queued for disposal. Callers who keep reusing a strip must
        // pass false.
        cM.Closed += (sender, e) => closedContextMenuStrips.Add(cM);
      }
      return cM;
    }

    public static ContextMenuStrip CreateContextMenuPlain()
    {
      return new ContextMenuStrip();
    }

    public static MenuStrip CreateMenu()
    {
      MenuStrip menu = new MenuStrip();
      // an attached handler marks help requests as handled
      menu.HelpRequested += (sender, e) => { };
      return menu;
    }

    private class MyContextMenuStrip : ContextMenuStrip
    {
      public void CallHelpRequested(HelpEventArgs hevent)
      {
        OnHelpRequested(hevent);
      }
    }
  }

  /// <summary>
  /// Maps shortcut keys to menu items and raises their click event.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ShortCutManager : IFunctor<Keys, object, EventArgs, Bool3>
  {
    private ExtendedDictionary<Keys, GeneralMenuItem> m_Dict;

    /// <summary>
    /// Each shortcut key maps to one item only. A later Add with the same keys replaces the earlier
    /// item.
    /// </summary>
    public ShortCutManager()
    {
      m_Dict = new ExtendedDictionary<Keys, GeneralMenuItem>();
    }

    public void Add(GeneralMenuItem gMI)
    {
      if (gMI == null)
        return;
      Keys keys = gMI.ShortcutKeys;
      // Items without a shortcut are ignored.
      if (keys == Keys.None)
        return;
      m_Dict[keys] = gMI;
    }

    /// <summary>
    /// Returns false if no item is registered for the key, unknown if the item is disabled and true if it was clicked.
    /// </summary>
    public Bool3 Apply(Keys key, object sender, EventArgs e)
    {
      // The indexer is expected to yield null for unknown keys rather than throw.
      GeneralMenuItem item = m_Dict[key];
      if (item == null)
        return new Bool3(false);
      Functor<bool> enabledFunctor = item.EnabledFunctor;
      bool enabled;
      // EnabledFunctor, when set, overrides the Enabled property, so the state is computed at key
      // time.
      if (enabledFunctor != null)
        enabled = enabledFunctor();
      else
        enabled = item.Enabled;
      if (!enabled)
        return new Bool3(Bool3.BoolValues.IsUnknown);
      item.RaiseClickEvent(sender, e);
      return new Bool3(true);
    }
  }
}
