using System.Windows.Forms;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// Lets extra F1 help handlers be added alongside a form's own help handling.
    /// </summary>
    [ComVisible(false)]
    public interface IHelpFunctorSupporter
    {
        /// <summary>
        /// Control passed as parameter represents the control that is accessed when F1 is pressed
        /// (e.g. control curr, that has the specified AccessibleName and that is just has the focus)
        /// The functor handler does not get called when the OnHelp method of the BaseForm itself handles the request.
        /// </summary>
        void Register(Functor<Control, ViewControllerEventArgs, bool> handler);
    }
}
