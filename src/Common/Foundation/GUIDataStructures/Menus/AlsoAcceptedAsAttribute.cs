using System;

namespace torneTec.Common.Foundation.GUIDataStructures.Menus
{
    /// <summary>
    /// Records why a code analysis finding on the marked member is accepted.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class AlsoAcceptedAsAttribute : Attribute
    {
        public AlsoAcceptedAsAttribute(string justification)
        {
        }
    }
}
