using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.PackageDB.TopologicalSort
{
    /// <summary>
    /// A package node that knows which packages must follow it.
    /// </summary>
    [ComVisible(false)]
    public class OrderedPackage
    {
        /// <summary>
        /// The packages that come after this one.
        /// </summary>
        private readonly List<OrderedPackage> followers = new List<OrderedPackage>();

        /// <summary>
        /// Orders this package before the followers.
        /// </summary>
        public void Before(IEnumerable<OrderedPackage> followers)
        {
            this.followers.AddRange(followers);
        }

        /// <summary>
        /// Orders this package after the predecessors.
        /// </summary>
        public void After(IEnumerable<OrderedPackage> predecessors)
        {
            foreach (OrderedPackage predecessor in predecessors)
            {
                predecessor.followers.Add(this);
            }
        }
    }
}
