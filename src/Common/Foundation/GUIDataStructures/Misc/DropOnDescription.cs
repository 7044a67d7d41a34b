/*
 * Describes a drop target as independent optional parts: a drop-on item with horizontal and
 * vertical `Bool3` hints, a drop-between pair, a section object, and named additional values. Each
 * setter stores its part and raises a matching has-flag. Each `Has…` getter copies the part out
 * through `ref` and returns true, or returns false and leaves the `ref` arguments untouched.
 * Additional values live in an `ExtendedDictionary` whose default function can supply values for
 * names not stored explicitly. `Create` uses that default function to forward lookups to another
 * description.
 */
namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using System.Runtime.InteropServices;
  using torneTec.Common.Foundation.GUIInterfaces;
  using Bool3 = torneTec.Common.Foundation.FundamentalTypes.Bool3;
  using torneTec.Common.Foundation.BasicDataStructures.Containers;

  [ComVisible(false)]
  public class DropOnDescription<T> : IDropOnDescription<T> {

    public static IDropOnDescription<T> CreateDropOn(T v) {
      var res = new DropOnDescription<T>();
      // For a value-type `T` this test is always true, so any value, including the default, is
      // recorded as a drop-on.
      if(v != null) {
        res.SetDropOnValue(v);
      }
      return res;
    }

    public static DropOnDescription<T> Create(IDropOnDescription<T> baseDropOnDescription) {
      if(baseDropOnDescription == null) {
        return null;
      }
      var res = new DropOnDescription<T>();

      {
        var t = default(T);
        if(baseDropOnDescription.HasDropOn(ref t)) {
          res.SetDropOnValue(t);
        }
      }

      {
        var t1 = default(T);
        var t2 = default(T);
        if(baseDropOnDescription.HasDropBetween(ref t1, ref t2)) {
          res.SetDropBetweenValues(t1, t2);
        }
      }
      {
        object s = null;
        if(baseDropOnDescription.HasSection(ref s)) {
          res.SetSection(s);
        }
      }
      {
        var t = default(T);
        var h = Bool3.Unknown;
        var v = Bool3.Unknown;
        // For a source that reports a drop-on, this replaces the Unknown hints set by the
        // one-argument setter with the source's own hints.
        if(baseDropOnDescription.HasDropOn(ref t, ref h, ref v)) {
          res.SetDropOnValue(t, h, v);
        }
      }
      {
        var t1 = default(T);
        var t2 = default(T);
        if(baseDropOnDescription.HasDropBetween(ref t1, ref t2)) {
          res.SetDropBetweenValues(t1, t2);
        }
      }
      {
        // The closure keeps the source and queries it on every lookup of a name not stored
        // locally. It returns null when the source leaves `r` unchanged.
        var af = new BasicDataStructureInterfaces.Functor<string, object>(name => {
          object r = null;
          baseDropOnDescription.HasAdditionalValue<object>(name, ref r);
          return r;
        });
        res.SetAdditionalValueFunctor(af);
      }

      return res;
    }

    /// <summary>
    /// Copies the drop-on value without hints, the drop-between pair and the section, but no
    /// additional values. `dOD` must not be null, because it is dereferenced at once.
    /// </summary>
    public static DropOnDescription<T> CreateWithNodAddtionalValues(IDropOnDescription<T> dOD) {
      var res = new DropOnDescription<T>();
      {
        var t = default(T);
        if(dOD.HasDropOn(ref t)) {
          res.SetDropOnValue(t);
        }
      }

      {
        var t1 = default(T);
        var t2 = default(T);
        if(dOD.HasDropBetween(ref t1, ref t2)) {
          res.SetDropBetweenValues(t1, t2);
        }
      }
      {
        object s = null;
        if(dOD.HasSection(ref s)) {
          res.SetSection(s);
        }
      }
      return res;
    }

    public void SetDropOnValue(T v) {
      // Setting a drop-on this way resets both hints to Unknown, including any set earlier.
      SetDropOnValue(v, Bool3.Unknown, Bool3.Unknown);
    }

    public void SetDropOnValue(T v, Bool3 horizontal, Bool3 vertical) {
      hasDropOn = true;
      dropOnValue = v;
      this.horizontal = horizontal;
      this.vertical = vertical;
    }

    public void SetDropBetweenValues(T v1, T v2) {
      hasDropBetween = true;
      dropBetweenValue1 = v1;
      dropBetweenValue2 = v2;
    }

    public void SetSection(object section) {
      hasSection = true;
      sectionValue = section;
    }

    /// <summary>
    /// A null property ends up as a null functor handed to `SetDefaultFunction`.
    /// </summary>
    public void SetAddtionalValueProperty(BasicDataStructureInterfaces.IProperty<string, object> prop) {
      BasicDataStructureInterfaces.IFunction<string, object> getterFunc = null;
      if(prop != null) {
        getterFunc = prop.GetterFunction;
      }
      SetAdditionalValueFunction(getterFunc);
    }

    public void SetAdditionalValueFunction(BasicDataStructureInterfaces.IFunction<string, object> f) {
      BasicDataStructureInterfaces.Functor<string, object> func = null;
      if(f != null) {
        // Wraps the interface method in a delegate, so all three setters end at the same
        // dictionary call.
        func = new BasicDataStructureInterfaces.Functor<string, object>(f.Apply);
      }
      SetAdditionalValueFunctor(func);
    }

    public void SetAdditionalValueFunctor(BasicDataStructureInterfaces.Functor<string, object> f) {
      additionalValueDict.SetDefaultFunction(f);
    }

    public void SetAdditionalValue(string name, object v) {
      // A value stored here is looked up by name before any default function is used.
      additionalValueDict[name] = v;
    }

    // interface implementations

    public DropOnDescription() {
      additionalValueDict = new ExtendedDictionary<string, object>();
    }

    public bool HasDropOn(ref T t) {
      if(!hasDropOn)
        return false;

      t = dropOnValue;
      return true;
    }

    public bool HasDropOn(ref T t, ref Bool3 horizontal, ref Bool3 vertical) {
      if(!hasDropOn)
        return false;

      t = dropOnValue;
      horizontal = this.horizontal;
      vertical = this.vertical;
      return true;
    }

    public bool HasDropBetween(ref T t1, ref T t2) {
      if(!hasDropBetween)
        return false;

      t1 = dropBetweenValue1;
      t2 = dropBetweenValue2;
      return true;
    }

    public bool HasSection(ref object section) {
      if(!hasSection)
        return false;

      section = sectionValue;
      return true;
    }

    /// <summary>
    /// A null result counts as absent, so a stored null cannot be told apart from a missing name.
    /// The cast to `R` throws `InvalidCastException` if the stored type does not fit, and for boxed
    /// value types `R` must match the exact type.
    /// </summary>
    public bool HasAdditionalValue<R>(string name, ref R v) {
      object val = additionalValueDict[name];
      if(val == null)
        return false;

      v = (R)val;
      return true;
    }

    // private
    private bool hasDropOn;
    private T dropOnValue;

    private Bool3 horizontal;
    private Bool3 vertical;

    private bool hasDropBetween;
    private T dropBetweenValue1;
    private T dropBetweenValue2;

    private bool hasSection;
    private object sectionValue;

    /// <summary>
    /// Created in the constructor, so it is never null for the setters and `HasAdditionalValue`.
    /// </summary>
    private ExtendedDictionary<string, object> additionalValueDict;

  }

}
