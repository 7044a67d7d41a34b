/*
 * Registers, once, a type descriptor for `System.Drawing.Image` at `ITypeServicePoint.imageType`.
 * Its string conversion loads an image from a file path, and repeated calls return early.
 */
using System;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public static class ITypes {
    public static void Register() {
      if(torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.imageType != null) {
        return;
      }

      torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.imageType =
        new torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.SimpleType(
          typeof(System.Drawing.Image)) {
          StringToValueFunctor = s => {
            // Any loading failure, such as a missing or unreadable file, yields null instead of an
            // exception.
            try {
              return System.Drawing.Image.FromFile(s);
            } catch {
              return null;
            }
          }
        };
    }
  }
}
