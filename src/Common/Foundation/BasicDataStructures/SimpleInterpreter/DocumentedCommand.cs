/*
 * Holds the documentation of one interpreter command (descriptions, arguments, return values,
 * index words and obsolete note) together with the functor that runs it, and writes that
 * documentation as XML. Callers fill an instance through the Add, SetReturn and AddIndex methods,
 * which append to private lists; the static writers then read those lists directly. The writer
 * overloads form a chain: the FileInfo version creates the file, the Stream version wraps it in an
 * indenting XmlWriter, and the XmlWriter version emits one Documentation element holding every
 * Command, then a sorted word Index and a list of obsolete commands. The SimpleInterpreter
 * overloads supply the interpreter's sorted registered names and its documentation lookup.
 */
using System;
using System.IO;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
  [global::System.Runtime.InteropServices.ComVisible(false)]
  public class DocumentedCommand
  {
    /// <summary>
    /// Writes an attribute, so it must be called while the current start tag is still open, before
    /// any child element or text is written; null or empty text writes nothing.
    /// </summary>
    public static void WriteShortDescription( XmlWriter writer, string? shortDescription )
    {
      if ( !string.IsNullOrEmpty( shortDescription ) )
      {
        writer.WriteAttributeString( "ShortDescription", shortDescription );
      }
    }

    /// <summary>
    /// Writes a child element whose text WriteString escapes; null or empty text writes nothing.
    /// </summary>
    public static void WriteLongDescription( XmlWriter writer, string? longDescription )
    {
      if ( !string.IsNullOrEmpty( longDescription ) )
      {
        writer.WriteStartElement( "LongDescription" );
        writer.WriteString( longDescription );
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Same pattern as WriteLongDescription, but with an Obsolete element.
    /// </summary>
    public static void WriteObsolete( XmlWriter writer, string? obsolete )
    { 
      if ( !string.IsNullOrEmpty( obsolete ) )
      {
        writer.WriteStartElement( "Obsolete" );
        writer.WriteString( obsolete );
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Writes one Command element; a null dC yields an element carrying only the Name attribute.
    /// ShortDescription must come first because it is an attribute and XmlWriter accepts attributes
    /// only before child content; the order of the calls below fixes the child order Obsolete,
    /// Arguments, Return, Index, LongDescription.
    /// </summary>
    public static void WriteCommandDescription( XmlWriter writer, string name, DocumentedCommand? dC )
    {
      writer.WriteStartElement( "Command" );

      writer.WriteAttributeString( "Name", name );

      if ( dC != null )
      {
        WriteShortDescription( writer, dC.ShortDescription );
        WriteObsolete( writer, dC.Obsolete );
     
        List<Argument> args = dC.m_SupportedArguments;

        if ( args != null && args.Count > 0 )
        {
          writer.WriteStartElement( "Arguments" );

          foreach ( Argument arg in args )
          {
            // The element name comes from the flags: attribute and role gives Argument, attribute
            // alone gives Attribute, and any non-attribute gives Role whatever IsRole holds.
            // IsMulti then prefixes Multi, so AddMultiRole yields MultiRole and AddMultiArgument
            // yields MultiArgument.
            String elementName = "Argument";

            if ( arg.IsAttribute )
            {
              if ( !arg.IsRole )
              {
                elementName = "Attribute";
              }
            }
            else
            {
              elementName = "Role";
            }

            if ( arg.IsMulti )
            {
              elementName = "Multi" + elementName;
            }

            writer.WriteStartElement( elementName );

            // Positional arguments have a null name and so get no Name attribute.
            if ( !string.IsNullOrEmpty( arg.Name ) )
            {
              writer.WriteAttributeString( "Name", arg.Name );
            }
            
            if ( arg.Type != null )
            {
              // Type.ToString gives the full type name, for example System.Int32 for int.
              writer.WriteAttributeString( "Type", arg.Type.ToString() );
            }

            // The short comment is an attribute, so it has to be written before the long comment's
            // child element.
            WriteShortDescription( writer, arg.ShortComment );
            WriteLongDescription( writer, arg.LongComment );

            writer.WriteEndElement();
          }

          writer.WriteEndElement();
        }

        // One Return element per SetReturn call, and none carries a Name attribute.
        foreach ( Argument arg in dC.m_Returns )
        {
          writer.WriteStartElement( "Return" );
          if ( arg.Type != null )
          {
            writer.WriteAttributeString( "Type", arg.Type.ToString() );
          }
          WriteShortDescription( writer, arg.ShortComment );
          WriteLongDescription( writer, arg.LongComment );
          writer.WriteEndElement();
        }

        // The index words are joined into one text node, with WriteRaw emitting the separator
        // unescaped, so the words a and b come out as "a, b"; duplicate words are kept.
        if ( dC.m_Index.Count > 0 )
        {
          writer.WriteStartElement( "Index" );
          bool first = true;

          foreach ( var word in dC.m_Index )
          {
            if ( first )
            {
              first = false;
            }
            else
            {
              writer.WriteRaw( ", " );
            }
            writer.WriteString( word );
          }
          writer.WriteEndElement();
        }

        // The long description is written last, after the Arguments, Return and Index children.
        WriteLongDescription( writer, dC.LongDescription );
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the whole Documentation element. dCF is called once per name, in the order names
    /// yields them, and may return null for a command that has no documentation.
    /// </summary>
    public static void WriteCommandDescriptions( XmlWriter writer, IEnumerable<string> names, Functor<string,DocumentedCommand?> dCF )
    {
      writer.WriteStartElement( "Documentation" );

      // Maps each index word to the commands that list it; it is filled while the commands are
      // written, so names is walked only once.
      ExtendedDictionary<string, IList<string>> index = new ExtendedDictionary<string, IList<string>>();
      index.SetDefaultFunction( x => new List<string>() );
      index.CacheCaculatedValue = true;
      List<Pair<string, string>> obsoleteCommands = new List<Pair<string,string>>();

      writer.WriteStartElement( "Commands" );
      foreach ( String name in names )
      {
        DocumentedCommand? dC = dCF( name );

        WriteCommandDescription( writer, name, dC );

        if ( dC != null )
        {
          // A command that lists a word twice appears twice under that word.
          foreach ( String word in dC.m_Index )
          {
            index[word].Add( name );
          }
          // Any non-null Obsolete value, an empty one included, gets an ObsoleteCommands entry,
          // even though WriteObsolete skips empty values.
          if ( dC.Obsolete != null ) { obsoleteCommands.Add( FTuple.Get( name, dC.Obsolete ) ); }
        }
      }
      writer.WriteEndElement();

      if ( index.Count > 0 )
      {
        writer.WriteStartElement( "Index" );
        // Words are sorted with the default string comparer; the commands under each word keep the
        // order in which names supplied them.
        List<string> indexed = new List<string>( index.Keys );
        indexed.Sort();
        foreach ( string word in indexed )
        {
          writer.WriteStartElement( "Entry" );
          writer.WriteAttributeString( "Name", word );

          foreach ( string command in index[word] )
          {
            writer.WriteStartElement( "Command" );
            writer.WriteAttributeString( "Name", command );
            writer.WriteEndElement();
          }

          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }

      if ( obsoleteCommands.Count > 0 )
      {
        writer.WriteStartElement( "ObsoleteCommands" );
        foreach ( var pair in obsoleteCommands )
        {
          writer.WriteStartElement( "ObsoleteCommand" );
          writer.WriteAttributeString( "Name", pair.First );
          writer.WriteAttributeString( "Comment", pair.Second );
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }

      writer.WriteEndElement(); // Documentation

    }

    /// <summary>
    /// Output is indented. Close flushes the writer, and because CloseOutput is left at false the
    /// caller's stream stays open.
    /// </summary>
    public static void WriteCommandDescriptions( Stream output, IEnumerable<string> names, Functor<string,DocumentedCommand?> dCF )
    {
      XmlWriterSettings xws = new XmlWriterSettings();
      xws.Indent = true;
      XmlWriter writer = XmlWriter.Create( output, xws );
      WriteCommandDescriptions( writer, names, dCF );
      writer.Close();
    }

    /// <summary>
    /// FileInfo.Create overwrites an existing file, and the using block disposes the stream even if
    /// writing throws.
    /// </summary>
    public static void WriteCommandDescriptions( FileInfo outFile, IEnumerable<string> names, Functor<string,DocumentedCommand?> dCF )
    {
      using ( Stream output = outFile.Create() )
      {
        WriteCommandDescriptions( output, names, dCF );
      }
    }

    /// <summary>
    /// Copies and sorts the registered names so the Commands list comes out alphabetical, then
    /// passes the interpreter's documentation lookup as the functor.
    /// </summary>
    public static void WriteCommandDescriptions( XmlWriter writer, torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI )
    {
      var names = new List<string>( sI.GetRegisteredCommandNames() );
      names.Sort();
      WriteCommandDescriptions( writer, names, sI.GetCommandDocumenation );
    }

    /// <summary>
    /// Same writer setup and stream ownership as the Stream overload that takes names and a
    /// functor.
    /// </summary>
    public static void WriteCommandDescriptions( Stream output, torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI )
    {
      XmlWriterSettings xws = new XmlWriterSettings();
      xws.Indent = true;
      XmlWriter writer = XmlWriter.Create( output, xws );
      WriteCommandDescriptions( writer, sI );
      writer.Close();
    }

    /// <summary>
    /// Creates or overwrites the file and disposes its stream once writing ends.
    /// </summary>
    public static void WriteCommandDescriptions( FileInfo outFile, torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI )
    {
      using ( Stream output = outFile.Create() )
      {
        WriteCommandDescriptions( output, sI );
      }
    }

    /// <summary>
    /// Parses the environment variable with Boolean.TryParse, which accepts true or false in any
    /// letter case; an unset or unparsable value gives false.
    /// </summary>
    public static Boolean GetDefaultGenerateCommandDocumentation()
    {
      String? envVal = Environment.GetEnvironmentVariable( "TORNETEC_SIMPLEINTERPRETER_GENERATECOMMANDDOCUMENTATION" );
      Boolean val;
      if ( envVal != null && Boolean.TryParse( envVal, out val ) )
      {
        return val;
      }
      return false;
    }

    /// <summary>
    /// One entry of m_SupportedArguments or m_Returns; its flags choose the element name that
    /// WriteCommandDescription emits.
    /// </summary>
    private class Argument
    {
      public String? Name;
      public Boolean IsAttribute;
      public Boolean IsRole;
      public Boolean IsOrderDependent;
      public Type? Type;
      public String? ShortComment;
      public String? LongComment;
      public Boolean IsMulti;

      public static Argument Create<T>( String name, String? shortComment, String? longComment )
      {
        return Create( typeof( T ), name, shortComment, longComment );
      }
      public static Argument Create( Type type, String? name, String? shortComment, String? longComment )
      {
        return new Argument( name ) { Type = type, ShortComment = shortComment, LongComment = longComment };
      }

      /// <summary>
      /// Both flags start as true, which gives a plain Argument; the Add methods clear one of them
      /// to mark a role or an attribute.
      /// </summary>
      public Argument ( string? name )
      {
        Name = name;
        IsAttribute = true;
        IsRole = true;
      }
    }

    /// <summary>
    /// m_CommandFunctor keeps the node-only form, while m_RealCommandFunctor is what
    /// GetFullCommandFunctor hands out.
    /// </summary>
    private Functor<XmlNode, Object?>? m_CommandFunctor = null;
    private Functor<SimpleInterpreter, XmlNode, Object?>? m_RealCommandFunctor = null;

    public Functor<XmlNode,Object?>? CommandFunctor
    {
      get
      {
        return this.m_CommandFunctor;
      }
      // Setting this replaces any full functor with a wrapper that ignores the interpreter. A
      // later SetFullCommandFunctor call replaces that wrapper, but this getter still returns the
      // old value.
      set 
      {
        m_CommandFunctor = value;
        SetFullCommandFunctor( (sI, node) => value!( node ) );
      }
    }

    public void SetFullCommandFunctor( Functor<SimpleInterpreter,XmlNode,Object?>? f ) 
    { 
      m_RealCommandFunctor = f; 
    }

    public Functor<SimpleInterpreter,XmlNode,Object?>? GetFullCommandFunctor() 
    { 
      return m_RealCommandFunctor; 
    }

    /// <summary>
    /// The static writers read these lists directly, and the order in which entries were added is
    /// the order of the Arguments and Return elements.
    /// </summary>
    private List<Argument> m_SupportedArguments = new List<Argument>();
    private List<Argument> m_Returns = new List<Argument>();

    public String? ShortDescription { get; set;}
    public String? LongDescription { get; set;}
    public String? Obsolete { get; set; }
    public String? Example { get; set;}

    /// <summary>
    /// Index words in call order; WriteCommandDescriptions groups the commands by these words.
    /// </summary>
    private List<String> m_Index = new List<string>();

    public DocumentedCommand( string? shortDescription )
    {
      this.ShortDescription = shortDescription;
    }

    public void AddGeneralArgument( Type type, String name, String? shortDescription, String? longDescription, Boolean isAttribute, Boolean isRole, Boolean isOrderDependent )
    {
      AddGeneralArgument( type, name, shortDescription, longDescription, isAttribute, isRole, isOrderDependent, false );
    }

    /// <summary>
    /// General form behind the typed Add methods: isAttribute, isRole and isMulti choose the
    /// element name as described in WriteCommandDescription.
    /// </summary>
    public void AddGeneralArgument( Type type, String name, String? shortDescription, String? longDescription, Boolean isAttribute, Boolean isRole, Boolean isOrderDependent, Boolean isMulti )
    {
      Argument arg = Argument.Create( type, name, shortDescription, longDescription );
      arg.IsAttribute = isAttribute;
      arg.IsRole = isRole;
      arg.IsOrderDependent = isOrderDependent;
      arg.IsMulti = isMulti;
      this.m_SupportedArguments.Add( arg );
    }

    public void AddAttribute<T>( string name, string? shortDescription, string? longDescription = null )
    {
      AddAttribute1( typeof( T ), name, shortDescription, longDescription );
    }

    /// <summary>
    /// Clears IsRole, which gives an Attribute element.
    /// </summary>
    public void AddAttribute1( Type type, String name, String? shortDescription, String? longDescription = null )
    {
      Argument arg = Argument.Create( type, name, shortDescription, longDescription );
      arg.IsRole = false;
      this.m_SupportedArguments.Add( arg );
    }

    public void AddRole<T>( String name, String? shortDescription, String? longDescription = null )
    {
      AddRole1( typeof( T ), name, shortDescription, longDescription );
    }

    /// <summary>
    /// Clears IsAttribute, which gives a Role element.
    /// </summary>
    public void AddRole1( Type type, String name, String? shortDescription, String? longDescription = null )
    {
      Argument arg = Argument.Create( type, name, shortDescription, longDescription );
      arg.IsAttribute = false;
      this.m_SupportedArguments.Add( arg );
    }


    public void AddMultiRole<T>( String name, String? shortDescription, String? longDescription = null )
    {
      AddMultiRole1( typeof( T ), name, shortDescription, longDescription );
    }

    /// <summary>
    /// Clears IsAttribute and sets IsMulti, which gives a MultiRole element.
    /// </summary>
    public void AddMultiRole1( Type type, String name, String? shortDescription, String? longDescription = null )
    {
      Argument arg = Argument.Create( type, name, shortDescription, longDescription );
      arg.IsAttribute = false;
      arg.IsMulti = true;
      this.m_SupportedArguments.Add( arg );
    }

    public void AddArgument<T>( String name, String? shortDescription, String? longDescription = null )
    {
      AddArgument1( typeof( T ), name, shortDescription, longDescription );
    }

    /// <summary>
    /// Both flags stay true, which gives a plain Argument element.
    /// </summary>
    public void AddArgument1( Type type, String name, String? shortDescription, String? longDescription = null )
    {
      this.m_SupportedArguments.Add( Argument.Create( type, name, shortDescription, longDescription ) );
    }

    public void AddMultiArgument<T>( String name, String? shortDescription, String? longDescription = null )
    {
      AddMultiArgument1( typeof( T ), name, shortDescription, longDescription );
    }

    /// <summary>
    /// Sets IsMulti with both flags left true, which gives a MultiArgument element.
    /// </summary>
    public void AddMultiArgument1( Type type, String name, String? shortDescription, String? longDescription = null )
    {
      Argument arg = Argument.Create( type, name, shortDescription, longDescription );
      arg.IsMulti = true;
      this.m_SupportedArguments.Add( arg );
    }

    public void AddPositionalArgument<T>( String? shortDescription, String? longDescription = null )
    {
      AddPositionalArgument1( typeof( T ), shortDescription, longDescription );
    }

    /// <summary>
    /// The entry has no name, so its output element has no Name attribute; its order dependence is
    /// recorded on the entry.
    /// </summary>
    public void AddPositionalArgument1( Type type, String? shortDescription, String? longDescription = null )
    {
      Argument arg = Argument.Create( type, null, shortDescription, longDescription );
      arg.IsOrderDependent = true;
      this.m_SupportedArguments.Add( arg );
    }

    public void SetReturn<T>( String? shortDescription, String? longDescription = null )
    {
      SetReturn1( typeof( T ), shortDescription, longDescription );
    }

    /// <summary>
    /// Appends rather than replaces, so each call adds one more Return element.
    /// </summary>
    public void SetReturn1( Type type, String? shortDescription, String? longDescription = null )
    {
      Argument ret = new Argument( "Return" );
      ret.Type = type;
      ret.ShortComment = shortDescription;
      ret.LongComment = longDescription;
      this.m_Returns.Add( ret );
    }

    public void AddIndex( params string[] words)
    {
      AddIndex1( words );
    }

    /// <summary>
    /// Appends the words without removing duplicates.
    /// </summary>
    public void AddIndex1( IEnumerable<string> words )
    {
      this.m_Index.AddRange( words );
    }
  }

}
