/*
 * Base class for selectors that turn a named setting into a control or into menu entries. It
 * leaves those four operations abstract and shares the size arithmetic they use. An empty SizeF
 * (both sides zero) is a special case in the comparisons: as a constraint it means no room, and as
 * a size it means no requirement. CalculateBestSize combines the two helpers to pick a size, or
 * returns an empty size when nothing fits.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IControlSelector = torneTec.Common.Foundation.GUIInterfaces.IControlSelector;

namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    [ComVisible(false)]
    public abstract class ControlSelectorBase : IControlSelector
    {
        public abstract SizeF SizeOfPreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint);
        public abstract Control CreatePreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint);
        public abstract int NumberOfMenuItems(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings);
        public abstract void AddMenuItem(object menu, bool isShared, string visualizationModifierName, IProperty<string, object> visualizationModifierSettings);


        /// <summary>
        /// True when size1 fits inside size2 on both axes. An empty size2 admits only an empty
        /// size1, and an empty size1 fits any non-empty size2.
        /// </summary>
        protected bool IsSmallerOrEqual(System.Drawing.SizeF size1, System.Drawing.SizeF size2)
        {
            if (size2.IsEmpty)
            {
                return size1.IsEmpty;
            }
            else if (size1.IsEmpty)
            {
                return true;
            }
            else
            {
                return size1.Width <= size2.Width && size1.Height <= size2.Height;
            }
        }

        protected System.Drawing.SizeF Intersect(System.Drawing.SizeF size1, System.Drawing.SizeF size2)
        {
            return new System.Drawing.SizeF(Math.Min(size1.Width, size2.Width), Math.Min(size1.Height, size2.Height));
        }


        /// <summary>
        /// Uses minSize, or preferredSize when minSize is empty, and returns an empty size if that
        /// does not fit. Example: an empty minimum, preferred (150, 12) and constraint (200, 20)
        /// give (150, 12). A constraint of (200, 10) gives an empty size, since 12 &gt; 10.
        /// </summary>
        protected SizeF CalculateBestSize(SizeF minSize, SizeF preferredSize, SizeF constraint)
        {
            var size = minSize;
            if (size.IsEmpty)
            {
                size = preferredSize;
            }
            if (!IsSmallerOrEqual(size, constraint))
            {
                return new SizeF();
            }
            return Intersect(size, constraint);
        }
    }
}
