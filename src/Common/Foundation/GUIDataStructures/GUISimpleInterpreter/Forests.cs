/*
 * Turns an XML node into a forest of Windows Forms controls by interpreting its children with the
 * interpreter passed to the constructor. Only children that interpret to a Control are kept, and
 * the application's open forms can be placed ahead of them. Both Interpret methods share one
 * top-node list builder and differ only in the forest type they return.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.GUIDataStructures.GUIForest;

namespace torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter
{
    [System.Runtime.InteropServices.ComVisible (false)]
    public class Forests {
        private SimpleInterpreter m_SimpleInterpreter;
        /// <summary>
        /// Every child of node goes through the stored interpreter; results that are not a Control
        /// are dropped, so an empty or control-free node adds nothing.
        /// </summary>
        public void AddControls(XmlNode node, ICollection<object> ctrls) {
            foreach (object o in m_SimpleInterpreter.GetInterpretAllChildren(node)) {
                Control c = o as Control;
                if (c != null) {
                    ctrls.Add (c);
                }
            }
        }

        public IEnumerable<object> GetTopControls(XmlNode node)
        {
            List<object> lControls = new List<object>();            
            // When the interpreter's top-nodes check returns true for this node, every open form
            // is added first, so forms precede the node's own controls in the list.
            if (m_SimpleInterpreter.GetWithTopNodesAttribute(node, true))
            {
                lControls.AddRange(new WrapTypelessEnumerable<object>(Application.OpenForms));
            }
            AddControls(node, lControls);
            return lControls;
        }

        public Forests (SimpleInterpreter sI) {
            m_SimpleInterpreter = sI;
        }
        /// <summary>
        /// The top nodes are built once here as a fixed list; forms opened later do not appear in
        /// this forest.
        /// </summary>
        public object InterpretControlForest(SimpleInterpreter sI, XmlNode node)
        {
            return new ControlForest<object>()
            {
                TopNodes = GetTopControls(node)
            };
        }
        /// <summary>
        /// Same top nodes as InterpretControlParentForest's sibling method, wrapped in a
        /// ControlParentForest instead.
        /// </summary>
        public object InterpretControlParentForest(SimpleInterpreter sI, XmlNode node)
        {
            return new ControlParentForest<object>()
            {
                TopNodes = GetTopControls(node)
            };

        }
        

    }
}
