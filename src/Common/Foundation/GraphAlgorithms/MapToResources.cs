using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GraphAlgorithms
{
  /// <summary>
  /// Helper class for mapping a list of elements to resources. For each element the possible changes
  /// of the resources are tried one after another and reverted afterwards.
  /// </summary>
  /// <typeparam name="Elems">Type of the elements to map</typeparam>
  /// <typeparam name="Resources">Type of the resources the elements are mapped to</typeparam>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class MapToResources<Elems, Resources>
  {
    /// <summary>
    /// Maps the elements starting at the current index to the resources
    /// </summary>
    /// <typeparam name="Change">Type of a change applied to the resources</typeparam>
    /// <param name="elems">The elements to map</param>
    /// <param name="currentElemIndex">Index of the element to map next</param>
    /// <param name="resources">The current resources</param>
    /// <param name="finder">Functor returning the possible changes of the resources for an element</param>
    /// <param name="manipulator">Applies a change to the resources and reverts it</param>
    /// <returns>false if mapping shall stop; true else</returns>
    public bool Apply<Change>(IList<Elems> elems, int currentElemIndex, Resources resources,
      Functor<Resources, Elems, IEnumerable<Change>> finder, IBackForthManipulator<Resources, Change> manipulator)
    {
      // Running past the last element returns false, which stops all further trials; only the
      // first complete mapping is explored this way.
      if (currentElemIndex >= elems.Count)
      {
        return false;
      }

      foreach (Change change in finder(resources, elems[currentElemIndex]))
      {
        // Apply the change, map the next element and revert the change again
        Resources changedResources = manipulator.Apply(resources, change);
        bool doContinue = this.Apply<Change>(elems, currentElemIndex + 1, changedResources, finder, manipulator);
        // The revert result replaces the resources before the next change is tried, so each change
        // starts from the state as it was before this element.
        resources = manipulator.Revert(changedResources, resources, change);
        // Reverting happens before checking the stop flag, so resources are restored even when
        // stopping.
        if (!doContinue)
        {
          return false;
        }
      }
      // An element with no possible changes returns true, letting the caller try its next change.
      return true;
    }
  }
}
