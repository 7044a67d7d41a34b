/*
 * Defines command and menu actions, a single shared state provider, and a registry of actions
 * keyed by ID. GuiActionBase gives defaults: not a menu, not activated, available, and no
 * requirements. Its IsEnabled throws unless a subclass overrides it. GuiActionSimple and
 * GuiActionSimpleMenu take their behavior from delegates and throw InitializationException when a
 * needed delegate is missing. GuiStateProviderSimple forwards its calls to delegates, each of
 * which must be set once before use. IGuiActionRepository stores each action with its aspects
 * under its ID and filters actions by aspect.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;

#endregion

namespace torneTec.Common.Foundation.GUIDataStructures.GuiActions
{
  [DebuggerDisplay("GuiAction-ID: {Id}")]
  [ComVisible(false)]
  public abstract class GuiActionBase : IGuiAction
  {
    /// <summary>
    /// One shared empty list serves as the Requirements of every action that does not override the
    /// property.
    /// </summary>
    private static readonly IReadOnlyList<string> noRequirements = new List<string>() ;

    protected GuiActionBase(string id)
    {
      Id = id ;
    }

    #region IGuiAction Members

    public virtual string Id
    {
      get ;
    }

    public virtual bool IsMenu
    {
      get { return false ; }
    }

    public abstract void Execute(IGuiActionEnvironment environment) ;
    public abstract IEnumerable<IGuiAction> GenerateSubmenuItems(IGuiActionEnvironment environment) ;

    public virtual bool IsActivated(IGuiActionEnvironment environment)
    {
      return false ;
    }

    public virtual bool IsAvailable(IGuiActionEnvironment environment)
    {
      return true ;
    }

    public virtual bool IsEnabled(IGuiActionEnvironment environment)
    {
      // Subclasses must override this; a call that reaches the base implementation gets a
      // NotSupportedException.
      throw new NotSupportedException("GuiActionBase does not support IsEnabled!") ;
    }

    public virtual IEnumerable<string> Requirements
    {
      get { return noRequirements ; }
    }

    #endregion
  }

  [ComVisible(false)]
  public sealed class
    GuiActionSimple
    : GuiActionBase
  {
    public GuiActionSimple(string id,
                           Action
                             <IGuiActionEnvironment> execAction = null,
                           Func
                             <IGuiActionEnvironment,
                               bool> enabledFunc = null)
      : base(id)
    {
      // Execute needs ExecuteAction and IsEnabled needs IsEnabledFunc. If either is null, the
      // failure shows up only on the first call.
      ExecuteAction = execAction ;
      IsEnabledFunc = enabledFunc ;
      // Null makes IsActivated fall back to the base result, false.
      IsActivatedFunc = null ;
    }

    public Action<IGuiActionEnvironment> ExecuteAction { get ; set ; }
    public Func<IGuiActionEnvironment, bool> IsEnabledFunc { get ; set ; }
    public Func<IGuiActionEnvironment, bool> IsActivatedFunc { get ; set ; }
    public Func<IGuiActionEnvironment, bool> IsAvailableFunc { get ; set ; }

    #region IGuiAction Members
    public override void Execute(IGuiActionEnvironment environment)
    {
      if (ExecuteAction == null)
        throw new InitializationException("Execute delegate not set!") ;
      ExecuteAction(environment) ;
    }

    public override IEnumerable<IGuiAction> GenerateSubmenuItems(IGuiActionEnvironment environment)
    {
      throw new NotSupportedException("GuiActionSimple does not support GenerateSubmenuItems") ;
    }

    public override bool IsEnabled(IGuiActionEnvironment environment)
    {
      if (IsEnabledFunc == null)
        throw new InitializationException("IsEnabled delegate not set!") ;
      return IsEnabledFunc(environment) ;
    }

    public override bool IsActivated(IGuiActionEnvironment environment)
    {
      if (IsActivatedFunc != null)
        return IsActivatedFunc(environment) ;
      // Without a delegate the action reports that it is not activated.
      return base.IsActivated(environment) ;
    }

    public override bool IsAvailable(IGuiActionEnvironment environment)
    {
      // Without IsAvailableFunc the action counts as available, because the base returns true.
      return IsAvailableFunc?.Invoke(environment) ?? base.IsAvailable(environment) ;
    }
    #endregion
  }

  [ComVisible(false)]
  public sealed class
    GuiActionSimpleMenu
    : GuiActionBase
  {
    public GuiActionSimpleMenu(
      string id,
      Func
        <IGuiActionEnvironment,
          IEnumerable
            <IGuiAction>> generateSubMenusFunc = null,
      Func
        <IGuiActionEnvironment,
          bool> enabledFunc = null)
      : base(id)
    {
      GenerateSubMenusFunc = generateSubMenusFunc ;
      IsEnabledFunc = enabledFunc ;
    }


    public Func<IGuiActionEnvironment, IEnumerable<IGuiAction>> GenerateSubMenusFunc { get ; set ; }
    public Func<IGuiActionEnvironment, bool> IsEnabledFunc { get ; set ; }
    /// <summary>
    /// Only a private getter exists: callers outside the class can set the delegate, but only this
    /// class reads it.
    /// </summary>
    public Func<IGuiActionEnvironment, bool> IsAvailableFunc { private get ; set ; }

    #region IGuiAction Members

    public override void Execute(IGuiActionEnvironment environment)
    {
      // A menu only produces submenu items and has no action of its own to run.
      throw new NotSupportedException("GuiActionSimpleMenu does not support Execute!") ;
    }

    public override bool IsMenu
    {
      get { return true ; }
    }

    public override IEnumerable<IGuiAction> GenerateSubmenuItems(IGuiActionEnvironment environment)
    {
      if (GenerateSubMenusFunc == null)
        throw new InitializationException("GenerateSubmenuItems delegate not set!") ;
      return GenerateSubMenusFunc(environment) ;
    }

    public override bool IsEnabled(IGuiActionEnvironment environment)
    {
      if (IsEnabledFunc == null)
        throw new InitializationException("IsEnabled delegate not set!") ;
      return IsEnabledFunc(environment) ;
    }

    public override bool IsAvailable(IGuiActionEnvironment environment)
    {
      return IsAvailableFunc?.Invoke(environment) ?? base.IsAvailable(environment) ;
    }

    #endregion
  }

  [ComVisible(false)]
  public sealed class GuiStateProviderSimple
    : IGuiStateProvider
  {
    #region Delegates
    private Action
      <string,
        Func
          <IGuiActionEnvironment, object,
            object>> registerDelegate = null ;

    private Func<IGuiActionEnvironment> currentEnvironmentDelegate = null ;
    #endregion

    #region Singleton
    /// <summary>
    /// The private constructor ensures this is the only instance, so every caller shares the same
    /// delegates.
    /// </summary>
    public static readonly IGuiStateProvider Instance = new GuiStateProviderSimple() ;

    private GuiStateProviderSimple()
    { }
    #endregion

    public IGuiActionEnvironment CurrentEnvironment
    {
      get
      {
        if (currentEnvironmentDelegate == null)
          throw new InitializationException("Delegate for accessing current environment not set.") ;
        return currentEnvironmentDelegate() ;
      }
    }


    public void RegisterStateInformation(string key,
                                         Func
                                           <IGuiActionEnvironment,
                                             object,
                                             object> @delegate)
    {
      if (registerDelegate == null)
        throw new InitializationException("Delegate for registering state information not set.") ;

      // The call is passed straight through to the delegate; the provider stores nothing itself.
      registerDelegate(key,
                       @delegate) ;
    }


    public void SetDelegateForRegisterStateInformation(Action
                                                         <string,
                                                           Func
                                                             <
                                                               IGuiActionEnvironment,
                                                               object,
                                                               object>> @delegate)
    {
      // Each delegate can be set only once, and a second call throws. Passing null leaves the slot
      // unset, so a later call can still set it.
      if (registerDelegate != null)
        throw new InitializationException("Delegate for registering state information already set.") ;

      registerDelegate = @delegate ;
    }


    public void SetDelegateForAccessingCurrentEnvironment(Func<IGuiActionEnvironment> @delegate)
    {
      if (currentEnvironmentDelegate != null)
        throw new InitializationException("Delegate for accessing current environment already set.") ;

      currentEnvironmentDelegate = @delegate ;
    }
  }

  [ComVisible(false)]
  public static class IGuiActionRepository
  {
    /// <summary>
    /// Keys are action IDs. Each value pairs the action with the aspects given when it was
    /// registered.
    /// </summary>
    private static readonly Dictionary
      <string, Tuple<IGuiAction, IGuiAspect[]>> s_guiActions =
      new Dictionary<string, Tuple<IGuiAction, IGuiAspect[]>>() ;

    public static void Register(IGuiAction action, params IGuiAspect[] aspects)
    {
      if (action == null)
        throw new ArgumentNullException("action", "IGuiAction must not be null") ;
      // The ID is checked here because it becomes the dictionary key.
      if (string.IsNullOrWhiteSpace(action.Id))
        throw new Exception("IGuiAction ID must not be null, empty or whitespace!") ;
      // Duplicate IDs are rejected, so each ID maps to exactly one action.
      if (s_guiActions.ContainsKey(action.Id))
        throw new ArgumentException("IGuiAction already registered:" + action.Id) ;

      Tuple <IGuiAction, IGuiAspect[]> actionWithAspects = new Tuple<IGuiAction, IGuiAspect[]>(action, aspects) ;
      s_guiActions.Add(action.Id, actionWithAspects) ;
    }

    public static IGuiAction GetGuiAction(string actionId)
    {
      // A null, empty or whitespace ID throws, while an unknown ID returns null.
      if (string.IsNullOrEmpty(actionId) || string.IsNullOrWhiteSpace(actionId))
        throw new ArgumentNullException("actionId", "Action ID must not be null, empty or whitespace!") ;

      if (s_guiActions.ContainsKey(actionId))
        return s_guiActions[actionId].Item1 ;
      return null ;
    }


    public static IEnumerable<IGuiAction> GetGuiActions()
    {
      // ToList copies the values, so the returned list does not change with later registrations.
      return s_guiActions.Values.Select(a => a.Item1).ToList() ;
    }

    public static IEnumerable<IGuiAction> GetGuiActions(params IGuiAspect[] requiredAspects)
    {
      // Passing no aspects means no filter is applied.
      if (requiredAspects == null || requiredAspects.Length == 0)
        return GetGuiActions() ;

      List <IGuiAction> ret = new List <IGuiAction>() ;

      foreach (var pair in s_guiActions)
      {
        bool allOk = true ;
        // An action qualifies only if its registered aspects contain every required aspect. For
        // example, an action registered with {A, B} matches a query for {A}, but not a query for
        // {A, C}.
        foreach (var requiredAspect in requiredAspects)
        { 
          if (!pair.Value.Item2.Contains(requiredAspect))
          { 
            allOk = false ;
            break ;
          }
        }
        if (allOk)
          ret.Add(pair.Value.Item1) ;

      }

      return ret;
    }
  }
}
