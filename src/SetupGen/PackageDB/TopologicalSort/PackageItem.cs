using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;

namespace Tornetec.SetupGen.PackageDB.TopologicalSort
{
    /// <summary>
    /// Item for the generic topological sorting algorithm
    /// </summary>
    [ComVisible(false)]
    public class PackageItem
    {
        /// <summary>
        /// The immediate successors.
        /// </summary>
        private readonly List<string> successors = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageItem"/> class.
        /// </summary>
        /// <param name="name">The package name.</param>
        public PackageItem(string name)
        {
            // The list starts empty and is the same list returned by Successors, so callers change
            // this item's successors through it.
            PackageName = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageItem"/> class.
        /// </summary>
        /// <param name="name">The package name.</param>
        /// <param name="followers">The immediate sucessors.</param>
        public PackageItem(string name, IEnumerable<string> followers)
        {
            PackageName = name;
            // The followers are copied in order, duplicates included; a null sequence throws
            // ArgumentNullException.
            successors.AddRange(followers);
        }

        /// <summary>
        /// Gets the package name
        /// </summary>
        /// <value>
        /// The package name.
        /// </value>
        public string PackageName { get; private set; }

        /// <summary>
        /// Gets the immediate successors
        /// </summary>
        /// <value>
        /// The immediate successors.
        /// </value>
        public List<string> Successors => successors;
    }
}
