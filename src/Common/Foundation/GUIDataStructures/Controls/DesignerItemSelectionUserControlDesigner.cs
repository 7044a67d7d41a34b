/*
 * Designer for ItemSelectionUserCtrl that supplies its smart-tag action list and limits nesting.
 * The control can only sit directly on a form, and no control can be dropped into it.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace torneTec.Common.Foundation.GUIDataStructures.Controls
{
    [ComVisible(false)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DesignerItemSelectionUserControlDesigner : ParentControlDesigner
    {
        DesignerActionListCollection m_actionCollection = null;

        /// <summary>
        /// Created on first access and reused afterwards. The cast assumes the designed control is
        /// an ItemSelectionUserCtrl and throws otherwise.
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (m_actionCollection == null)
                {
                    m_actionCollection = new DesignerActionListCollection();
                    m_actionCollection.Add(new DesignerActionListItemSelectionUserControl((ItemSelectionUserCtrl)this.Control));
                }
                return m_actionCollection;
            }
        }

        [Browsable(false)]
        public override bool CanBeParentedTo(IDesigner parentDesigner)
        {
            return (parentDesigner.Component is Form);
        }

        /// <summary>
        /// Both CanParent overloads refuse, so the designer accepts no child controls even though
        /// it derives from ParentControlDesigner.
        /// </summary>
        [Browsable(false)]
        public override bool CanParent(ControlDesigner controlDesigner)
        {
            return false;
        }

        [Browsable(false)]
        public override bool CanParent(Control control)
        {
            return false;
        }
    }
}
