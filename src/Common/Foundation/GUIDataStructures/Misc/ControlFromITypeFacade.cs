using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    /// <summary>
    /// Routes control creation through the one functor held by Setter, so this library does not
    /// reference the assemblies that build controls.
    /// </summary>
    [ComVisible(false)]
    public static class ControlFromITypeFacade
    {
        /// <summary>
        /// Create the Control
        /// </summary>
        /// <param name="iType">the control type description</param>
        /// <param name="readOnly">a flag istdicating whether the control is read-only</param>
        /// <returns>The new control</returns>
        public static Control Create(IType iType, bool readOnly)
        {
            // Without a registered functor there is nothing to build the control with, so creation
            // fails here before any control is made.
            if (Setter.CreateControlProcedure == null)
            {
                throw new ArgumentNullException();
            }
            return Setter.CreateControlProcedure(iType, readOnly);
        }
    }

    /// <summary>
    /// If one of the assemblies torneTec.Common.Impl.GUIDataStructuresAndBasicFactory or torneTec.Common.Impl.GUIExtensions is referenced, this functor will automatically be set there.
    /// </summary>
    [ComVisible(false)]
    public static class Setter
    {
        internal static Functor<IType, bool, Control> CreateControlProcedure;
        /// <summary>
        /// Set this into your started via the Main method to enable the control Facades to work without further referencing the two abovementioned assemblies.
        /// If  you reference Common.Impl.GUIDataStructuresAndBasicFactory or Common.Impl.GUIExtensions or both, there is no need to set the functor any further.
        /// </summary>
        public static Functor<IType, bool, Control> CreateControlFromITypeFunctor
        {
            get { return CreateControlProcedure; }
            set
            {
                // The functor may be set only once; a second assignment throws, even when the new
                // value equals the old one.
                if (CreateControlProcedure != null)
                {
                    throw new InvalidOperationException();
                }
                CreateControlProcedure = value;
            }
        }
    }
}
