/*
 * Tracks controls and data objects associated with them. Lookups run both ways: controls by data
 * and data by control. It can also invoke a named method on some data with an argument map, and
 * create controls through a named creator.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IWindowManager
    {
        void AddControl(Control ctrl);
        void RemoveControl(Control ctrl);
        /// <summary>
        /// The lookups return sequences on both sides, so one control can carry several data
        /// objects and one data object can map to several controls.
        /// </summary>
        void AssociateData(Control ctrl, object data);
        IEnumerable<Control> GetControlsByAssociatedData(object data);
        IEnumerable<object> GetAssociatedData(Control ctrl);
        IEnumerable<Control> GetControls();
        IEnumerable<object> GetAssociatedData();
        void CallMethod(object data, string method, IFunction<string, object> args);
        Control CreateControl(string creatorName,IFunction<string,object> args);
        /// <summary>
        /// Lets a caller check a creator name and its arguments before calling CreateControl.
        /// </summary>
        bool CanCreateControl(string creatorName, IFunction<string, object> args);
    }
}
