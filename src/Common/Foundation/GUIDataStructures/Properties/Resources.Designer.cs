namespace torneTec.Common.Foundation.GUIDataStructures.Properties {
    using System.Resources;

    /// <summary>
    /// Access to Resources.resx (the texts of ItemSelectionUserCtrl).
    /// </summary>
    internal class Resources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("torneTec.Common.Foundation.GUIDataStructures.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
