using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.ViewController
{
    /// <summary>
    /// a most simple implmentation for a little bit extended event arguments
    /// </summary>
    /// 
    [ComVisible(false)]
    public class SimpleViewControllerEventArgs : ViewControllerEventArgs
    {
        /// <summary>
        /// Both fields stay null until their setters are called, so readers must expect null.
        /// </summary>
        private EventArgs m_OriginalEventArgs;
        private ISteerer m_Info;

        /// <summary>
        /// Get method of OriginalEventArgs property
        /// </summary>
        public override EventArgs OriginalEventArgs
        {
            get { return m_OriginalEventArgs; }
        }   // OriginalEventArgs

        /// <summary>
        /// The setter is public and unchecked, so the wrapped args can be replaced at any time.
        /// </summary>
        public void SetOriginalEventArgs(EventArgs eA)
        {
            m_OriginalEventArgs = eA;
        }   // SetOriginalEventArgs

        /// <summary>
        /// Get method of Info property
        /// </summary>
        public override ISteerer Info
        {
            get
            {
                return m_Info;
            }
        }   // Info

        /// <summary>
        /// Stores the info object that the Info property returns.
        /// </summary>
        public void SetInfo(ISteerer info)
        {
            m_Info = info;
        }   // SetInfo
    }
}   // torneTec.Common.Foundation.GUIDataStructures.ViewController
