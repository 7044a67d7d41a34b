/*
 * Exposes the current action environment and lets callers register, under a string key, a delegate
 * that computes an object from an environment and a second object.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IGuiStateProvider
    {
        IGuiActionEnvironment CurrentEnvironment { get; }
        /// <summary>
        /// The @ escapes the C# keyword delegate so that it can serve as the parameter name.
        /// </summary>
        void RegisterStateInformation(string key, Func<IGuiActionEnvironment, object, object> @delegate);
    }
}
