using System;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructures.Visitor;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIDataStructures.Controls
{
  /// <summary>
  /// Provides useful functions to visit certain control elements on a graphical user interface using control names and relations. All operations of this class provides primary include names ("*").
  /// Additional traversal possibilities that are provided by the IVisitor interface lead to an abort of the specified traversal and a call to StopVisitHierarchical of the top visitor (not necessarily called in case the first visit returns false).
  /// </summary>
  [ComVisible(false)]
  public class FindOperations
  {
    /// <summary>
    /// Hierarchical name separators. In our case all hierarchical names use this separator.
    /// </summary>
    public static char[] HierNameSeparator = { '|' };

    /// <summary>
    /// Test whether a control has a certain name. The name "*" matches all controls.
    /// </summary>
    /// <param name="ctrl">Control to search name of.</param>
    /// <param name="name">Name to search for.</param>
    /// <returns>True if control has name. "*" matches everything.</returns>
    public static bool NameMatches(Control ctrl, String name)
    {
      // "*" is the only wildcard; any other name must equal Control.Name exactly.
      if (name == "*")
        return true;
      else
        return ctrl.Name == name;
    }

    /// <summary>
    /// Searches for children of a control by a given hierarchical name.
    /// </summary>
    /// <param name="ctrl">Parent control to search in.</param>
    /// <param name="hierName">Hierarchical names; a leading empty name "" searches all open forms.</param>
    /// <param name="visitor">Visitor to visit with all children matching the hierName.</param>
    /// <returns>True if operation succeeds.</returns>
    public static bool ChildrenByHierarchicalName(Control ctrl, String hierName, IVisitor<Control> visitor)
    {
      if (hierName == null)
      {
        return true;
      }
      // "A|B|C" becomes ["A","B","C"]; a leading "|" yields an empty first part, which selects the
      // open-forms search.
      var intHierName = hierName.Split(HierNameSeparator);

      return ChildrenByHierarchicalName(ctrl, intHierName, 0, visitor);
    }

    /// <summary>
    /// Searches for children of a control by a given hierarchical name.
    /// </summary>
    /// <param name="ctrl">Parent control to search in.</param>
    /// <param name="names">Array of hierarchical names; a leading empty name "" searches all open forms.</param>
    /// <param name="currentIndex">Index of current part of hierarchical name to search for.</param>
    /// <param name="visitor">Visitor to visit with all children matching the hierName.</param>
    /// <returns>True if succeds.</returns>
    public static bool ChildrenByHierarchicalName(Control ctrl, String[] names, int currentIndex, IVisitor<Control> visitor)
    {
      // Stops when the path is used up, the index is invalid, or a deeper level has no control to
      // search.
      if (currentIndex >= names.Length || currentIndex < 0 || (currentIndex > 0 && ctrl == null))
      {
        return true;
      }
      
      if (ctrl == null)
      {
        // Only a path like "|Form|Child" searches open forms; names[1] matches the form and the
        // search continues at index 2.
        if (names.Length > 1 && names[0] == "")
        {
          for (int i = 0; i < Application.OpenForms.Count; i++)
          {
            var form = Application.OpenForms[i];

            if (NameMatches(form, names[1]))
            {
              // A two-part path such as "|Form" ends at the form itself, so the form is visited.
              if (names.Length == 2)
              {
                if (!visitor.Visit(form))
                {
                  return false;
                }
              }

              // StopVisitHierarchical is called even when the visitor declines to descend, keeping
              // start and stop calls balanced.
              if (visitor.StartVisitHierarchical(form))
              {
                if (!ChildrenByHierarchicalName(form, names, 2, visitor))
                {
                  return false;
                }
              }

              if (!visitor.StopVisitHierarchical(form))
              {
                return false;
              }
            }
          }
          return true;
        }
        else
        {
          // Without a leading empty part and with no parent control, nothing is searched.
          if (ctrl == null)
            return true;
        }
      }

      // Search in controls
      for (int i = 0; i < ctrl.Controls.Count; i++)
      {
        Control innerctrl = ctrl.Controls[i];

        if (NameMatches(innerctrl, names[currentIndex]))
        {
          // Only controls matching the last path part are visited; matches at earlier levels are
          // just descended into.
          if (currentIndex == names.Length - 1)
          {
            if (!visitor.Visit(innerctrl))
              return false;
          }
          else
          {
            if (visitor.StartVisitHierarchical(innerctrl))
            {
              if (!ChildrenByHierarchicalName(innerctrl, names, currentIndex + 1, visitor))
              {
                return false;
              }
            }

            if (!visitor.StopVisitHierarchical(innerctrl))
            {
              return false;
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Searches the first child in a control matching the hierarchical name.
    /// </summary>
    /// <param name="ctrl">Parent control to search in.</param>
    /// <param name="hierName">Hierarchical names; a leading empty name "" searches all open forms.</param>
    /// <returns>Found control or null.</returns>
    public static Control FirstChildByHierarchicalName(Control ctrl, String hierName)
    {
      GetNthVisitor<Control> visitor = new GetNthVisitor<Control>();

      ChildrenByHierarchicalName(ctrl, hierName, visitor);

      // Null when no control matched or the visitor stopped before finding one.
      Control result = null;

      if (visitor.Found)
        result = visitor.Element;

      return result;
    }

    /// <summary>
    /// Searches all children of a control with a given control name.
    /// </summary>
    /// <param name="ctrl">Control to search in.</param>
    /// <param name="name">Names matching the control name.</param>
    /// <param name="visitor">Visitor to visit controls matching the control name.</param>
    /// <returns>True if succeeds.</returns>
    public static bool ChildrenByName(Control ctrl, String name, IVisitor<Control> visitor)
    {
      // With no parent, every open form is checked and then searched recursively.
      if (ctrl == null)
      {
        for (int i = 0; i < Application.OpenForms.Count; i++)
        {
          var form = Application.OpenForms[i];

          if (NameMatches(form, name))
          {
            if (!visitor.Visit(form))
              return false;
          }

          // Descent happens whether or not the control matched, so a name is found at any depth.
          if (visitor.StartVisitHierarchical(form))
          {
            if (!ChildrenByName(form, name, visitor))
            {
              return false;
            }
          }

          if (!visitor.StopVisitHierarchical(form))
          {
            return false;
          }
        }

        return true;
      }

      for (int i = 0; i < ctrl.Controls.Count; i++)
      {
        Control innerctrl = ctrl.Controls[i];

        if (NameMatches(innerctrl, name))
        {
          if (!visitor.Visit(innerctrl))
            return false;
        }

        if (visitor.StartVisitHierarchical(innerctrl))
        {
          if (!ChildrenByName(innerctrl, name, visitor))
          {
            return false;
          }
        }
        if (!visitor.StopVisitHierarchical(innerctrl))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Searches the first child of a control matching a certain control name.
    /// </summary>
    /// <param name="ctrl">Control to search child for.</param>
    /// <param name="name">Control name to search for in children.</param>
    /// <returns>Found child or null.</returns>
    public static Control FirstChildByName(Control ctrl, String name)
    {
      GetNthVisitor<Control> visitor = new GetNthVisitor<Control>();

      ChildrenByName(ctrl, name, visitor);

      Control found = null;

      if (visitor.Found)
        found = visitor.Element;

      return found;
    }
  }
}
