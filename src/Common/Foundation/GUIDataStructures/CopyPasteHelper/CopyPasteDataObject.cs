using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

namespace torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper
{
  /// <summary>
  /// Implementation of the IDataObject interface.
  /// </summary>
  [ComVisible(false)]
  public class CopyPasteDataObject : IDataObject
  {
    #region Private data

    /// <summary>
    /// Holds either a stored value or a functor that produces it on first request; the produced
    /// value is then cached.
    /// </summary>
    private class Data
    {
      private Object contents;
      private Functor<Object> contentsFunctor;

      public Object GetContents()
      {
        // A cached or directly stored value wins, so the functor runs at most once while it
        // returns non-null.
        if (contents != null)
          return contents;

        // A functor returning null is called again on every later request, since nothing non-null
        // gets cached.
        if (contentsFunctor != null)
          contents = contentsFunctor();

        return contents;
      }

      public Data(Object contents, Functor<Object> contentsFunctor)
      {
        this.contents = contents;
        this.contentsFunctor = contentsFunctor;
      }
    }

    /// <summary>
    /// Keyed by format name; storing again under the same format replaces the earlier entry.
    /// </summary>
    ExtendedDictionary<string, Data> m_Contents = new ExtendedDictionary<string, Data>();

    #endregion

    #region IDataObject implementation

    /// <summary>
    /// Stores data in a given format into this object.
    /// The string representation of the type is used as format.
    /// </summary>
    /// <param name="format">Requested format to store data in as type argument.</param>
    /// <param name="data">Data to store into this data object, must not be null.</param>
    public void SetData(Type format, Object data)
    {
      // The format key is the type's ToString(), so GetData(Type) and GetDataPresent(Type) must be
      // given the same type to find it.
      SetData(format.ToString(), data);
    }

    /// <summary>
    /// Stores data in a given format into this object.
    /// </summary>
    /// <param name="format">Format to store data in.</param>
    /// <param name="data">Data to store into this data object.</param>
    public void SetData(string format, Object data)
    {
      m_Contents[format] = new Data(data, null);
    }

    /// <summary>
    /// Overloaded. Stores automatically converted data in a given format into this object.
    /// </summary>
    /// <param name="format">Format to store data in.</param>
    /// <param name="autoConvert">True if it is desired to automatically convert data into requested format. Not supported.</param>
    /// <param name="data">Data to store into this data object.</param>
    public void SetData(string format, bool autoConvert, Object data)
    {
      SetData(format, data);
    }

    /// <summary>
    /// Sets data into this data object from a functor.
    /// </summary>
    /// <param name="format">Format to store functor in.</param>
    /// <param name="f">Functor to retrieve data from, must not be null.</param>
    public void SetDataFunctor(string format, Functor<Object> f)
    {
      // A null functor is ignored, leaving any earlier entry for this format in place.
      if (f != null)
      {
        m_Contents[format] = new Data(null, f);
      }
    }


    /// <summary>
    /// Stores the object under the name of its runtime type; null data is ignored.
    /// </summary>
    public void SetData(Object data)
    {
      if (data == null)
        return;

      SetData(data.GetType(), data);
    }

    /// <summary>
    /// Returns the data stored in a given format.
    /// The string representation of the type is used as format.
    /// </summary>
    /// <returns>Stored data or null.</returns>
    public Object GetData(Type format)
    {
      return GetData(format.ToString());
    }

    public Object GetData(string format)
    {
      // Relies on the dictionary indexer returning null for a missing format, which the null check
      // below expects.
      Data obj = m_Contents[format];

      if (obj == null)
        return null;

      return obj.GetContents();
    }

    /// <summary>
    /// autoConvert is ignored; lookup is by exact format name only.
    /// </summary>
    public Object GetData(string format, bool autoConvert)
    {
      return GetData(format);
    }

    public bool GetDataPresent(Type format)
    {
      return GetDataPresent(format.ToString());
    }

    public bool GetDataPresent(string format)
    {
      // True even when the entry is a functor that has not run yet or would yield null.
      return m_Contents.ContainsKey(format);
    }

    public bool GetDataPresent(string format, bool autoConvert)
    {
      return GetDataPresent(format);
    }

    public string[] GetFormats()
    {
      // Snapshot of the current format names; later SetData calls do not change the returned
      // array.
      return m_Contents.Keys.ToArray();
    }

    public string[] GetFormats(bool autoConvert)
    {
      return GetFormats();
    }

    #endregion
  }
}
