/*
 * Default back-end for the CopyPaste functors, built on process-wide static state.
 * InitCopyPasteDefault must run first: it wires CopyPaste to either a static in-process data
 * object or the Windows Forms clipboard, and to this class's methods. CopyDataSimple puts a data
 * object on that clipboard and records the allowed effects and callback. CanDoOpSimple and
 * DoOpSimple later read that clipboard and those recorded effects, so an operation runs only after
 * a copy that allowed some effect.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper
{
  /// <summary>
  /// Namespace CopyPasteHelper contains a simple implementation from certain interface portions described in torneTec.Common.Foundation.GUIInterfaces.CopyPaste.
  /// </summary>
  [ComVisible(false)]
  public class CopyPasteHelper
  {
    #region Default formats

    /// <summary>
    /// Format key that GetFirstDataFormatFromDataObject reads first and AddDataToDataObjectSimple
    /// always writes.
    /// </summary>
    public static String DefaultdSPACEFormatName = "FromdSPACE";
    #endregion

    #region Default functionality

    static IDataObject m_InternalClipboard = null;
    static DragDropEffects m_AllowedEffects = DragDropEffects.None;
    static VoidFunctor<IOperationResult> m_Callback = null;

    public static IDataObject InternalClipboard
    {
      get
      {
        return m_InternalClipboard;
      }
      set
      {
        m_InternalClipboard = value;
      }
    }

    public static DragDropEffects AllowedEffects
    {
      get
      {
        return m_AllowedEffects;
      }
      set
      {
        m_AllowedEffects = value;
      }
    }

    public static VoidFunctor<IOperationResult> Callback
    {
      get
      {
        return m_Callback;
      }
      set
      {
        m_Callback = value;
      }
    }

    public static void InitCopyPasteDefault()
    {
      InitCopyPasteDefault(true);
    }

    public static void InitCopyPasteDefault(bool internalClipboard)
    {
      if (internalClipboard)
      {
        // With the internal clipboard, the data object reference stays in a static field rather
        // than going to the system clipboard.
        CopyPaste.GetDataObjectFromClipboardFunctor = delegate() { return InternalClipboard; };
        CopyPaste.SetDataObjectToClipboardFunctor = delegate(IDataObject dO) { InternalClipboard = dO; };
      }
      else
      {
        CopyPaste.GetDataObjectFromClipboardFunctor = delegate() { return Clipboard.GetDataObject(); };
        CopyPaste.SetDataObjectToClipboardFunctor = delegate(IDataObject dO) { Clipboard.SetDataObject(dO); };
      }

      CopyPaste.GetNewDataObjectFunctor = GetNewDataObject;
      CopyPaste.GetDataFromDataObjectFunctor = GetFirstDataFormatFromDataObject;
      CopyPaste.AddDataToDataObjectFunctor = AddDataToDataObjectSimple;
      CopyPaste.CopyDataFunctor = CopyDataSimple;
      CopyPaste.DoOpFunctor = DoOpSimple;
      CopyPaste.CanDoOpFunctor = CanDoOpSimple;
    }

    public static IDataObject GetNewDataObject()
    {
      return new CopyPasteDataObject();
    }

    /// <summary>
    /// Prefers the default format key; otherwise it returns the first format reported by
    /// GetFormats, or null when there are none.
    /// </summary>
    public static Object GetFirstDataFormatFromDataObject(IDataObject dO)
    {
      if (dO == null)
        return null;

      Object o = dO.GetData(DefaultdSPACEFormatName);

      if (o != null)
        return o;

      String[] formats = dO.GetFormats();

      if (formats.Length == 0)
        return null;

      return dO.GetData(formats[0]);
    }

    public static void AddDataToDataObjectSimple(IDataObject dO, Object v)
    {
      if (dO == null)
        return;

      // The value is stored twice, under the default key and, through SetData(Object), under its
      // type, so readers can find it by either.
      dO.SetData(DefaultdSPACEFormatName, v);
      dO.SetData(v);
    }

    public static void CopyDataSimple(IDataObject dO, DragDropEffects allowedEffects, VoidFunctor<IOperationResult> callback)
    {
      CopyPaste.SetDataObjectToClipboard(dO);

      // Recorded statically, so each new copy replaces the effects and callback of the previous
      // one.
      AllowedEffects = allowedEffects;
      Callback = callback;
    }

    public static bool CanDoOpSimple(Functor<IDataObject, DragDropEffects, bool> operation)
    {
      IDataObject dO = CopyPaste.GetDataObjectFromClipboard();
      DragDropEffects dde = AllowedEffects;

      // Short-circuits, so the operation is called only when clipboard data exists and at least
      // one effect is allowed.
      return dO != null && dde != DragDropEffects.None && operation(dO, dde);
    }

    public static void DoOpSimple(Functor<IDataObject,DragDropEffects,IOperationResult> operation)
    {
      IDataObject dO = CopyPaste.GetDataObjectFromClipboard();
      DragDropEffects dde = AllowedEffects;

      IOperationResult result = new SimpleOperationResult();

      // Without clipboard data or allowed effects, the operation is skipped and the callback is
      // not invoked.
      if (dO != null && dde != DragDropEffects.None)
      {
        result = operation(dO, dde);

        if (Callback != null)
          Callback(result);
      }
    }

    #endregion
  }
}
