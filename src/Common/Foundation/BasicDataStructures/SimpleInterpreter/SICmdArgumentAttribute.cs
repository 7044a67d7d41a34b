/*
 * Attributes that describe a command method's arguments, return value and index words. The base
 * SICmdArgumentAttribute carries a name, a type and descriptions plus four virtual flags, which
 * match the flags DocumentedCommand.AddGeneralArgument takes. Each subclass only overrides flags
 * or fixes the name. The base defaults are attribute and role, not order dependent and not multi.
 */
using System;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
  /// <summary>
  /// AttributeUsage is itself inherited, so every subclass is also method-only and may be applied
  /// several times to one method.
  /// </summary>
  [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdArgumentAttribute : Attribute
  {
    private string m_Name;
    private Type m_Type;
    private string? m_ShortDescription;
    private string? m_LongDescription;

    public string Name
    {
      get
      {
        return this.m_Name;
      }
    }

    public Type Type
    {
      get
      {
        return this.m_Type; 
      }
    }

    public string? ShortDescription
    {
      get
      {
        return this.m_ShortDescription;
      }
    }

    public string? LongDescription
    {
      get
      {
        return this.m_LongDescription;
      }
    }

    /// <summary>
    /// The flags are read together: both true means a general argument, and subclasses set IsRole
    /// false for attributes or IsAttribute false for roles.
    /// </summary>
    public virtual bool IsAttribute
    {
      get { return true; }
    }

    public virtual bool IsRole
    {
      get { return true; }
    }

    public virtual bool IsOrderDependent
    {
      get { return false; }
    }

    public virtual bool IsMulti
    {
      get { return false; }
    }

    public SICmdArgumentAttribute( string name, Type type, string? shortDesc, string? longDesc)
    {
      this.m_Name = name;
      this.m_Type = type;
      this.m_ShortDescription = shortDesc;
      this.m_LongDescription = longDesc;
    }

    /// <summary>
    /// Overload without a long description, which is passed on as null.
    /// </summary>
    public SICmdArgumentAttribute( string name, Type type, string? shortDesc )
      : this(name, type, shortDesc, null)
    {
    }
  }

  /// <summary>
  /// Keeps the attribute and role defaults but marks the argument as order dependent and multi.
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdMultiArgumentAttribute : SICmdArgumentAttribute
  {
    public override bool IsOrderDependent
    {
      get { return true; }
    }

    public override bool IsMulti
    {
      get { return true; }
    }

    public SICmdMultiArgumentAttribute( string name, Type type, string? shortDesc, string? longDesc )
      : base(name, type, shortDesc, longDesc)
    {
    }

    public SICmdMultiArgumentAttribute( string name, Type type, string? shortDesc )
      : base( name, type, shortDesc )
    {
    }
  }

  /// <summary>
  /// Clears IsRole, while the other flags keep the base defaults.
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdAttributeAttribute : SICmdArgumentAttribute
  {
    public override bool IsRole
    {
      get { return false; }
    }

    public SICmdAttributeAttribute( string name, Type type, string? shortDesc, string? longDesc)
      : base(name, type, shortDesc, longDesc)
    {
    }

    public SICmdAttributeAttribute( string name, Type type, string? shortDesc )
      : base(name, type, shortDesc, null)
    {
    }
  }

  /// <summary>
  /// Clears IsAttribute, while the other flags keep the base defaults.
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdRoleAttribute : SICmdArgumentAttribute
  {
    public override bool IsAttribute
    {
      get { return false; }
    }

    public SICmdRoleAttribute( string name, Type type, string? shortDesc, string? longDesc)
      : base(name, type, shortDesc, longDesc)
    {
    }

    public SICmdRoleAttribute( string name, Type type, string? shortDesc )
      : base(name, type, shortDesc, null)
    {
    }
  }

  /// <summary>
  /// Clears IsAttribute and marks the argument as order dependent and multi.
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdMultiRoleAttribute : SICmdArgumentAttribute
  {
    public override bool IsAttribute
    {
      get { return false; }
    }

    public override bool IsOrderDependent
    {
      get { return true; }
    }

    public override bool IsMulti
    {
      get { return true; }
    }

    public SICmdMultiRoleAttribute( string name, Type type, string? shortDesc, string? longDesc )
      : base(name, type, shortDesc, longDesc)
    {
    }

    public SICmdMultiRoleAttribute( string name, Type type, string? shortDesc )
      : base(name, type, shortDesc, null)
    {
    }
  }

  /// <summary>
  /// Fixes Name to Return, the same name DocumentedCommand.SetReturn1 gives its entries; the flags
  /// keep the base defaults.
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdReturnAttribute : SICmdArgumentAttribute
  {
    public SICmdReturnAttribute( Type type, string? shortDesc, string? longDesc)
      : base("Return", type, shortDesc, longDesc)
    {
    }

    public SICmdReturnAttribute( Type type, string? shortDesc )
      : base("Return", type, shortDesc, null)
    {
    }
  }

  /// <summary>
  /// Does not derive from SICmdArgumentAttribute and has no AttributeUsage, so the .NET defaults
  /// apply: any target, and at most once per element.
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class SICmdIndexAttribute : global::System.Attribute
  {
    private System.Collections.Generic.IList<string> m_Index;

    public System.Collections.Generic.IList<string> Index
    {
      get
      {
        return this.m_Index;
      }
    }

    /// <summary>
    /// The params array itself is stored as the list, so the list has a fixed size.
    /// </summary>
    public SICmdIndexAttribute( params string[] index )
    {
      this.m_Index = index;
    }
  }
}
