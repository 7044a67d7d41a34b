/*
 * Routes every clipboard and data-object operation through a public static functor field, so the
 * behaviour is whatever delegate was last assigned to that field. Each wrapper method only invokes
 * its field. A call made while the field is still null invokes a null delegate and throws
 * NullReferenceException.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// The copy and paste facade. Every call is forwarded to a settable functor; the defaults are
    /// installed by GUIDataStructures.CopyPasteHelper.CopyPasteHelper.InitCopyPasteDefault.
    /// </summary>
    [ComVisible(false)]
    public static class CopyPaste
    {
        public static Functor<IDataObject> GetDataObjectFromClipboardFunctor;
        public static VoidFunctor<IDataObject> SetDataObjectToClipboardFunctor;
        public static Functor<IDataObject> GetNewDataObjectFunctor;
        public static Functor<IDataObject, object> GetDataFromDataObjectFunctor;
        public static VoidFunctor<IDataObject, object> AddDataToDataObjectFunctor;
        public static VoidFunctor<IDataObject, DragDropEffects, VoidFunctor<IOperationResult>> CopyDataFunctor;
        public static VoidFunctor<Functor<IDataObject, DragDropEffects, IOperationResult>> DoOpFunctor;
        public static Functor<Functor<IDataObject, DragDropEffects, bool>, bool> CanDoOpFunctor;

        public static IDataObject GetDataObjectFromClipboard()
        {
            return GetDataObjectFromClipboardFunctor();
        }

        public static void SetDataObjectToClipboard(IDataObject dO)
        {
            SetDataObjectToClipboardFunctor(dO);
        }

        public static IDataObject GetNewDataObject()
        {
            return GetNewDataObjectFunctor();
        }

        public static object GetDataFromDataObject(IDataObject dO)
        {
            return GetDataFromDataObjectFunctor(dO);
        }

        /// <summary>
        /// Chains two functors: the clipboard's data object is fetched first and its data extracted
        /// second, so both fields must be set.
        /// </summary>
        public static object GetDataFromClipboard()
        {
            return GetDataFromDataObject(GetDataObjectFromClipboard());
        }

        public static void AddDataToDataObject(IDataObject dO, object v)
        {
            AddDataToDataObjectFunctor(dO, v);
        }

        /// <summary>
        /// The outcome reaches callback instead of being returned; when callback runs is up to
        /// CopyDataFunctor.
        /// </summary>
        public static void CopyData(IDataObject dO, DragDropEffects allowedEffects, VoidFunctor<IOperationResult> callback)
        {
            CopyDataFunctor(dO, allowedEffects, callback);
        }

        /// <summary>
        /// The operation takes a data object and the allowed effects; which ones it is called with,
        /// if any, is decided by CanDoOpFunctor.
        /// </summary>
        public static bool CanDoOp(Functor<IDataObject, DragDropEffects, bool> operation)
        {
            return CanDoOpFunctor(operation);
        }

        public static void DoOp(Functor<IDataObject, DragDropEffects, IOperationResult> operation)
        {
            DoOpFunctor(operation);
        }
    }
}
