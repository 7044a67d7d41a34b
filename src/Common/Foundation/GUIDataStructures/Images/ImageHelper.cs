/*
 * ExtendedImageList wraps a WinForms ImageList and keeps three dictionaries, so that asking again
 * for an image, attributed image or file path already added returns its stored index instead of
 * appending a duplicate. GetIndex dispatches on the runtime type and looks the object up in the
 * matching map, where a miss yields -1 (or null for paths). On a miss it falls back to the Add
 * overloads, which take the next index from the list count under a lock on the image list. File
 * paths are decoded once into a bitmap cached by path and then indexed like any other image. With
 * extensive equality, a nested comparer treats bitmaps as equal when their metadata, palette and
 * every pixel match. SimpleAttributedImage pairs an image with its transparent color.
 */
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System;
using System.Drawing.Imaging;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.GUIDataStructures.Images
{
  /// <summary>
  /// Allows to create a list of images and to <see cref="GetIndex"/> them via equality check of the associated bitmaps.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ExtendedImageList
  {
    /// <summary>
    /// Does all the work.
    /// </summary>
    private System.Windows.Forms.ImageList m_ImageList;

    /// <summary>
    /// Maps each added image to its list index. An unknown image returns -1 through the default
    /// function set in the constructor. With extensive equality, two distinct bitmaps with
    /// identical pixels share one entry.
    /// </summary>
    private ExtendedDictionary<Image, int> m_ImageIndexMap;

    /// <summary>
    /// Same role for attributed images, but always with the default comparer, because
    /// GetIAttributedImageEqualityComparer returns it whatever the flag.
    /// </summary>
    private ExtendedDictionary<IAttributedImage, int> m_AttributedImageIndexMap;

    /// <summary>
    /// Caches the bitmap decoded from each file path; a path not yet loaded yields null.
    /// </summary>
    private ExtendedDictionary<string, Image> m_FileImageMap;

      /// <summary>
      ///  returns the base image list
      /// </summary>
      public System.Windows.Forms.ImageList BaseImageList
      {
          get { return m_ImageList; }
      }

      /// <summary>
      /// See the framework documentation for ImageList.TransparentColor
      /// </summary>
      public Color TransparentColor
      {
          get
          {
              System.Windows.Forms.ImageList imageList = m_ImageList;
              // Without a list, the getter returns the empty Color and the setter does nothing.
              if (imageList != null)
                  return imageList.TransparentColor;
              else
                  return new Color();
          }
          set
          {
              System.Windows.Forms.ImageList imageList = m_ImageList;
              if (imageList != null)
                  imageList.TransparentColor = value;
          }
      }

      /// <summary>
      /// See the framework documentation for ImageList.ColorDepth
      /// </summary>
      public System.Windows.Forms.ColorDepth ColorDepth
      {
          get
          {
              System.Windows.Forms.ImageList imageList = m_ImageList;
              if (imageList != null) return imageList.ColorDepth;
              // Fallback depth when no list is set.
              return System.Windows.Forms.ColorDepth.Depth4Bit;
          }
          set
          {
              System.Windows.Forms.ImageList imageList = m_ImageList;
              if (imageList != null) imageList.ColorDepth = value;
          }
      }

    private IEqualityComparer<Image> GetImageEqualityComparer(bool extensiveEquality)
    {
      if (!extensiveEquality)
        return EqualityComparer<Image>.Default;
      // This comparer reads every pixel both for hashing and for equality, so each dictionary
      // lookup costs time proportional to the image area.
      return new ImageEqualityComparer();
    }

    private IEqualityComparer<IAttributedImage> GetIAttributedImageEqualityComparer(bool extensiveEquality)
    {
      return EqualityComparer<IAttributedImage>.Default;
    }

    public ExtendedImageList(object iLI)
      : this(iLI, false)
    {
    }

    /// <summary>
    /// Wraps the given image list or creates a new 32 bit image list. With extensive equality, bitmaps are compared pixel by pixel.
    /// </summary>
    public ExtendedImageList(object iLI, bool extensiveEquality)
    {
      // Any argument that is not an ImageList, null included, leads to a fresh 32-bit list.
      System.Windows.Forms.ImageList imageList = iLI as System.Windows.Forms.ImageList;
      if (imageList == null)
      {
        imageList = new System.Windows.Forms.ImageList();
        imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
      }
      m_ImageList = imageList;

      m_ImageIndexMap = new ExtendedDictionary<Image, int>(GetImageEqualityComparer(extensiveEquality), null, false, false);
      // GetIndex relies on this -1 default as the not-present marker, so the indexer never has to
      // signal a miss in another way.
      m_ImageIndexMap.DefaultFunction = new SimpleFunction<Image, int>(img => -1);

      m_AttributedImageIndexMap = new ExtendedDictionary<IAttributedImage, int>(GetIAttributedImageEqualityComparer(extensiveEquality), null, false, false);
      m_AttributedImageIndexMap.DefaultFunction = new SimpleFunction<IAttributedImage, int>(aI => -1);

      m_FileImageMap = new ExtendedDictionary<string, Image>();
      m_FileImageMap.DefaultFunction = new SimpleFunction<string, Image>(path => null);
    }

    /// <summary>
    /// Returns the index of an image, attributed image or image file, adding it if not yet present; -1 for other objects.
    /// </summary>
    public int GetIndex(object obj)
    {
      Image img = obj as Image;
      if (img != null)
      {
        int index = m_ImageIndexMap[img];
        if (index == -1)
          return Add(img);
        return index;
      }
      IAttributedImage aI = obj as IAttributedImage;
      if (aI != null)
      {
        int index = m_AttributedImageIndexMap[aI];
        if (index == -1)
          return Add(aI);
        return index;
      }
      string filePath = obj as string;
      if (filePath != null)
      {
        Image fileImage = m_FileImageMap[filePath];
        if (fileImage == null)
          return Add(filePath);
        // The cached bitmap is looked up again in the image map, so a file path resolves to the
        // index stored when its bitmap was added.
        return GetIndex(fileImage);
      }
      return -1;
    }

    public int Add(Image img)
    {
      if (img == null)
        throw new Exception("Cannot add null image");
      lock (m_ImageList)
      {
        // The new index is the count before adding, which is the position the image takes; for
        // example, with three images present the new one gets index 3.
        int index = m_ImageList.Images.Count;
        m_ImageIndexMap[img] = index;
        m_ImageList.Images.Add(img);
        return index;
      }
    }

    public int Add(IAttributedImage aI)
    {
      if (aI == null)
        throw new Exception("Cannot add null attributed image");
      if (aI.Image == null)
        throw new Exception("Cannot add null image");
      lock (m_ImageList)
      {
        int index = m_ImageList.Images.Count;
        m_AttributedImageIndexMap[aI] = index;
        // The transparent color goes to the list together with the image, so it takes effect when
        // the list draws that entry.
        m_ImageList.Images.Add(aI.Image, aI.TransparentColor);
        return index;
      }
    }

    public int Add(string filePath)
    {
      Image img = m_FileImageMap[filePath];
      // A path already loaded reuses its cached bitmap instead of reading the file again.
      if (img != null)
        return GetIndex(img);
      // The stream is closed right after decoding. The decoded image is copied into a new bitmap
      // first, so the cached image does not depend on the stream.
      FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
      try
      {
        using (Image loaded = Image.FromStream(stream))
          img = new Bitmap(loaded);
      }
      finally
      {
        stream.Close();
      }
      // The cache is filled before Add, so a later GetIndex on the same path finds the bitmap and
      // does not reopen the file.
      m_FileImageMap[filePath] = img;
      return Add(img);
    }

    private class ImageEqualityComparer : IEqualityComparer<Image>
    {
      private int BitmapsEqualityCallsCounter;

      private bool BitmapEquality(Bitmap bX, Bitmap bY)
      {
        // Cheap metadata checks come first, so bitmaps that differ in size or format are rejected
        // before the pixel loop.
        if (bX.Flags != bY.Flags
          || bX.Height != bY.Height
          || bX.HorizontalResolution != bY.HorizontalResolution
          || bX.PhysicalDimension != bY.PhysicalDimension
          || bX.PixelFormat != bY.PixelFormat
          || bX.RawFormat.Guid != bY.RawFormat.Guid
          || bX.VerticalResolution != bY.VerticalResolution
          || bX.Width != bY.Width)
          return false;
        if (!CompareEnumerables.AreEqual<Color>(bX.Palette.Entries, bY.Palette.Entries))
          return false;
        // Both bitmaps have the same width and height here, so indexing bY with bX's bounds stays
        // in range.
        for (int x = 0; x < bX.Width; x++)
        {
          for (int y = 0; y < bY.Height; y++)
          {
            if (bX.GetPixel(x, y) != bY.GetPixel(x, y))
              return false;
          }
        }
        return true;
      }

      public bool Equals(Image x, Image y)
      {
        // object.Equals covers the same reference and two nulls.
        if (object.Equals(x, y))
          return true;
        Bitmap bX = x as Bitmap;
        Bitmap bY = y as Bitmap;
        // Distinct non-bitmap images are never considered equal.
        if (bX != null && bY != null)
        {
          BitmapsEqualityCallsCounter++;
          return BitmapEquality(bX, bY);
        }
        return false;
      }

      /// <summary>
      /// Folds each value into the running hash by multiplying by 11 and adding its hash code; a
      /// null value only multiplies. For example, starting at 3 with one value whose hash is 5
      /// gives 3 * 11 + 5 = 38.
      /// </summary>
      private void Adjust(ref int hash, params object[] objs)
      {
        foreach (object obj in objs)
        {
          hash = hash * 11;
          if (obj != null)
            hash = hash + obj.GetHashCode();
        }
      }

      /// <summary>
      /// Combines size, resolution, flags, palette entries, pixel format, raw format and every
      /// pixel in row order, so bitmaps with identical content hash alike.
      /// </summary>
      public int GetHashCode(Image obj)
      {
        Bitmap bitmap = obj as Bitmap;
        if (bitmap != null)
        {
          int hash = 3;
          Adjust(ref hash, obj.Flags, obj.Height, obj.HorizontalResolution, obj.PhysicalDimension, obj.VerticalResolution, obj.Width);
          ColorPalette palette = obj.Palette;
          Adjust(ref hash, palette.Flags);
          foreach (Color color in palette.Entries)
          {
            // Palette colors use multiplier 17 and pixels use 13, so their contributions are mixed
            // differently from the metadata values folded in by Adjust.
            hash *= 17;
            hash += color.GetHashCode();
          }
          Adjust(ref hash, obj.PixelFormat);
          Adjust(ref hash, obj.RawFormat.Guid);
          for (int y = 0; y < obj.Height; y++)
          {
            for (int x = 0; x < obj.Width; x++)
            {
              hash *= 13;
              hash += bitmap.GetPixel(x, y).GetHashCode();
            }
          }
          return hash;
        }
        // Non-bitmap images fall back to their own hash code.
        return obj.GetHashCode();
      }
    }
  }

  /// <summary>
  /// Simple implementation of <see cref="IAttributedImage"/>: an image with its transparent color.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class SimpleAttributedImage : DisposableBase, IAttributedImage
  {
    private Image m_Image;

    private Color m_TransparentColor;

    public Image Image
    {
      get { return m_Image; }
      set { m_Image = value; }
    }

    public Color TransparentColor
    {
      get { return m_TransparentColor; }
      set { m_TransparentColor = value; }
    }

    public SimpleAttributedImage()
      : this((Image)null)
    {
    }

    /// <summary>
    /// The transparent color defaults to the empty Color.
    /// </summary>
    public SimpleAttributedImage(Image img)
      : this(img, new Color())
    {
    }

    public SimpleAttributedImage(Image img, Color transparent)
    {
      m_Image = img;
      m_TransparentColor = transparent;
    }

    /// <summary>
    /// Lets a SimpleAttributedImage be passed wherever an Image is expected, yielding the wrapped
    /// image.
    /// </summary>
    public static implicit operator Image(SimpleAttributedImage aI)
    {
      return aI.m_Image;
    }
  }
}
