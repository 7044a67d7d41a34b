/*
 * Keeps a static table of localization functors per property, fills it from code or from XML/.loc
 * command files run through a SimpleInterpreter, and answers lookups through DoLocalize, which
 * Initialize registers with Localization. Each property's table is keyed by a tuple of value,
 * static environment and dynamic environment, together with an optional type name. Each entry is a
 * functor that builds the localized value from the value, its context and the call arguments.
 * Lookup falls back from the most specific key to shorter ones and finally to a per-property
 * default functor. Initialize must run before any add, lookup or Clear, because those use
 * s_Localization directly.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
	using System;
	using System.Text;
	using System.IO;
	using System.Xml;
	using System.Collections;
	using System.Collections.Generic;
	using System.Resources;

	using torneTec.Common.Foundation.BasicDataStructures.Containers;
	using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
	using torneTec.Common.Foundation.BasicDataStructureInterfaces;
	using FT = torneTec.Common.Foundation.FundamentalTypes;

	using LocalizableDict = torneTec.Common.Foundation.BasicDataStructures.Containers.ExtendedDictionary<torneTec.Common.Foundation.FundamentalTypes.NTuple<object>, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<object, System.Collections.IList, object>>;

	/// <summary>
	/// Localization implementation
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class LocalizationImpl
	{
		#region resource managers
		/// <summary>
		/// Maps names given by DefineResourceManager commands to ResourceManager instances;
		/// defining a name again replaces the earlier manager.
		/// </summary>
		static ExtendedDictionary<string, ResourceManager> s_ResourceManagers = new ExtendedDictionary<string, ResourceManager>();
		private static void CreateResourceManager(string name, string resourceTypeName)
		{
			// Type.GetType returns null when the name cannot be resolved, e.g. a type outside the
			// calling assembly given without an assembly-qualified name; then nothing is
			// registered, and DefineResourceManager still returns the name as if it were defined.
			Type resourceType = Type.GetType(resourceTypeName);
			if (resourceType == null)
				return;
			ResourceManager rM = new ResourceManager(resourceType);
			s_ResourceManagers[name] = rM;
		}
		private static ResourceManager GetResourceManager(string name)
		{
			return s_ResourceManagers[name];
		}
		private static object GetResource(string resourceManagerName, string resourceName)
		{
			ResourceManager rM = GetResourceManager(resourceManagerName);
			// A null manager yields a null resource instead of an exception; otherwise GetObject
			// looks the key up for the current UI culture.
			if (rM == null)
				return null;
			return rM.GetObject(resourceName);
		}
		#endregion

		#region helper for formatting strings
		/// <summary>
		/// Uses the value's string as a composite format string when that changes something, and
		/// otherwise appends the arguments. Example: "Saved {0} files" with [3] gives "Saved 3
		/// files"; "Saved" with [3] formats to "Saved" unchanged, so it falls back to ConcatStrings
		/// and gives "Saved3". A null value gives null.
		/// </summary>
		public static object FormatOrConcatStrings(object v, IList args)
		{
			if (v == null)
				return null;
			string sV = v.ToString();
			// An empty or null args list returns the plain string.
			if (args == null || args.Count == 0)
				return sV;
			object[] argsArray = new object[args.Count];
			args.CopyTo(argsArray, 0);
			string resS = null;
			// string.Format throws FormatException for malformed braces or for a placeholder index
			// beyond the arguments. That leaves resS null, so the value is concatenated instead:
			// "{1}" with one argument x gives "{1}x".
			try
			{
				resS = string.Format(sV, argsArray);
			}
			catch (FormatException)
			{
				// no format string?
			}
			// A result equal to the input is taken to mean no placeholder was used; concatenating
			// then keeps the arguments from being dropped silently.
			if (resS == null || sV.Equals(resS))
				return ConcatStrings(v, args);
			return resS;
		}
		/// <summary>
		/// Appends the value and then each argument in order. StringBuilder.Append(object) adds
		/// nothing for null, so a null value with no arguments gives an empty string. Example:
		/// "Page " with [2, "/", 5] gives "Page 2/5".
		/// </summary>
		public static object ConcatStrings(object v, IList args)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(v);
			if (args != null)
				foreach (object o in args)
					builder.Append(o);
			return builder.ToString();
		}
		#endregion

		/// <summary>
		/// The outer key is the property (localizationMode). The inner key pairs the value/context
		/// tuple with a type name that may be null. Each inner value is called as (value, type,
		/// prop, staticEnv, dynEnv, args). Initialize creates this table.
		/// </summary>
		private static ExtendedDictionary<string, ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>>> s_Localization;
		/// <summary>
		/// Optional callback that AddLocalizationFunctor1 invokes when a key is defined a second
		/// time; null disables reporting.
		/// </summary>
		private static VoidFunctor<FT.NTuple<object>, string, string> ReportMultipleLocalizationDefinitionsFunctor;

		public const string ObjectName = "Object";
		public const string TypeName = "Type";
		public const string StaticEnvName = "staticEnv";
		public const string DynEnvName = "dynEnv";
		public const string DefaultPropName = "defaultProp";
		public const string PropName = "Prop";


		/// <summary>
		/// Builds an empty per-property table whose default function hands out
		/// defaultLocalizationFunctor for keys that are not stored. DoGetLocalizationFunctor
		/// reaches that default through its final indexer lookup with the empty tuple.
		/// </summary>
		private static ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>> CreateLocalizationDict(Functor<object, string, string, string, string, IList, object> defaultLocalizationFunctor)
		{
			ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>> eD = new ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>>();
			eD.SetDefaultFunction(p => defaultLocalizationFunctor);
			return eD;
		}

		/// <summary>
		/// Initialize
		/// </summary>
		public static void Initialize()
		{

			// Later calls return early, so existing entries and the registered localize functor
			// are kept.
			if (s_Localization != null)
				return;

			s_Localization = new ExtendedDictionary<string, ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>>>();
			// Each property's table is created on first indexer access and, with caching on,
			// stored. AddLocalizationFunctor1 and DoLocalize therefore share it. Until a
			// SetPropLocalizationDictionary command replaces it, unmatched values fall back to the
			// value concatenated with the arguments.
			s_Localization.SetDefaultFunction(a => CreateLocalizationDict(DefaultLocalizationToStringWithArgs));
			s_Localization.CacheCaculatedValue = true;

			// From here on, the Localization front end sends its requests to DoLocalize.
			Localization.SetLocalizeFunctor(DoLocalize);
		}
		/// <summary>
		/// Clear localization
		/// </summary>
		public static void Clear()
		{
			// Drops every property table, including ones installed by
			// SetPropLocalizationDictionary, so later lookups get fresh default tables. Resource
			// managers, the format provider functor and the report callback are kept.
			s_Localization.Clear();
		}

		/// <summary>
		/// Adapter for callers that ignore the type name: the type is dropped before the call is
		/// forwarded, and a null callback turns reporting off.
		/// </summary>
		public static void SetReportMultipleLocalizationDefinitionsFunctor(VoidFunctor<FT.NTuple<object>, string> f)
		{
			VoidFunctor<FT.NTuple<object>, string, string> tF = null;
			if (f != null)
				tF = (tuple, type, prop) => { f(tuple, prop); };
			SetReportMultipleLocalizationDefinitionsFunctor(tF);
		}

		public static void SetReportMultipleLocalizationDefinitionsFunctor(VoidFunctor<FT.NTuple<object>, string, string> f)
		{
			ReportMultipleLocalizationDefinitionsFunctor = f;
		}
		private static void ReportMultipleLocalizationDefinitions(FT.NTuple<object> t, string type, string prop)
		{
			// The field is read once into a local, so a concurrent reset to null between the check
			// and the call cannot cause a null invocation.
			VoidFunctor<FT.NTuple<object>, string, string> f = ReportMultipleLocalizationDefinitionsFunctor;
			if (f != null)
				f(t, type, prop);
		}

		#region AddLocalization functions
		/// <summary>
		/// Adjusts the provider passed to format-string entries. GetFormatProvider applies it on
		/// every localization call, so SetFormatProviderFunctor also affects entries added earlier;
		/// a null functor leaves the given provider unchanged.
		/// </summary>
		private static Functor<IFormatProvider, IFormatProvider> formatProviderFunctor = FormatProviderHelper.StandardAdjuster;

		private static IFormatProvider GetFormatProvider(IFormatProvider baseFormatProvider)
		{
			Functor<IFormatProvider, IFormatProvider> f = formatProviderFunctor;
			if (f == null)
				return baseFormatProvider;
			return f(baseFormatProvider);
		}

		/// <summary>
		/// Add a localization
		/// </summary>
		/// <param name="v">value to localize</param>
		/// <param name="staticEnv">static environment (static context)</param>
		/// <param name="dynEnv">dynamic environment (dyn context)</param>
		/// <param name="prop">prop to localize (localizationMode), e.g. Text, IconIndex</param>
		/// <param name="lV">localized value</param>
		public static void AddLocalization(object v, string staticEnv, string dynEnv, string prop, object lV)
		{
			AddLocalization(v, null, staticEnv, dynEnv, prop, lV);
		}

		/// <summary>
		/// Add a localization
		/// </summary>
		/// <param name="v">value to localize</param>
		/// <param name="type">type of value</param>
		/// <param name="staticEnv">static environment (static context)</param>
		/// <param name="dynEnv">dynamic environment (dyn context)</param>
		/// <param name="prop">prop to localize (localizationMode), e.g. Text, IconIndex</param>
		/// <param name="lV">localized value</param>
		public static void AddLocalization(object v, string type, string staticEnv, string dynEnv, string prop, object lV)
		{
			// This key always has three elements, even when staticEnv or dynEnv is null. Such an
			// entry matches a lookup whose first candidate tuple carries the same nulls, e.g.
			// AddLocalization("Save", null, null, "Text", x) is found by DoLocalize("Save", null,
			// null, "Text", ...).
			AddLocalization(FT.NTuple<object>.Create(v, staticEnv, dynEnv), type, prop, lV);
		}



		/// <summary>
		/// Add a localization
		/// </summary>
		/// <param name="t">ntuple of values to localize</param>
		/// <param name="prop">prop to localize (localizationMode), e.g. Text, IconIndex</param>
		/// <param name="lV">localized value</param>
		public static void AddLocalization(FT.NTuple<object> t, string prop, object lV)
		{
			AddLocalization(t, null, prop, lV);
		}
		/// <summary>
		/// Add a localization
		/// </summary>
		/// <param name="t">ntuple of values to localize</param>
		/// <param name="type">type of value</param>
		/// <param name="prop">prop to localize (localizationMode), e.g. Text, IconIndex</param>
		/// <param name="lV">localized value</param>
		public static void AddLocalization(FT.NTuple<object> t, string type, string prop, object lV)
		{
			// The stored value acts as a prefix, and the call arguments are appended at lookup
			// time: lV "Row " with args [4] gives "Row 4". The result is always a string.
			AddLocalizationFunctor1(t, type, prop, (v, type1, p, dE, sE, args) => ConcatStrings(lV, args));
		}


		/// <summary>
		/// Add a localization
		/// </summary>
		/// <param name="t">ntuple of values to localize</param>
		/// <param name="prop">prop to localize (localizationMode), e.g. Text, IconIndex</param>
		/// <param name="lV">localized value</param>
		public static void AddLocalizationSpecificObject(FT.NTuple<object> t, string prop, object lV)
		{
			AddLocalizationSpecificObject(t, null, prop, lV);
		}
		/// <summary>
		/// Add a localization
		/// </summary>
		/// <param name="t">ntuple of values to localize</param>
		/// <param name="type">type of value</param>
		/// <param name="prop">prop to localize (localizationMode), e.g. Text, IconIndex</param>
		/// <param name="lV">localized value</param>
		public static void AddLocalizationSpecificObject(FT.NTuple<object> t, string type, string prop, object lV)
		{
			// The value is returned as it is, not converted to a string, and the call arguments
			// are ignored. This suits non-text properties such as icon indices.
			AddLocalizationFunctor1(t, type, prop, (v, type1, p, dE, sE, args) => lV);
		}


		/// <summary>
		/// Set functor to get IFormatProvider, e.g. based on the current culture
		/// </summary>
		public static void SetFormatProviderFunctor(Functor<IFormatProvider, IFormatProvider> f)
		{
			formatProviderFunctor = f;
		}

		public static void AddLocalizationFormatString(FT.NTuple<object> t, string prop, string formatString, IFormatProvider formatProvider = null)
		{
			AddLocalizationFormatString(t, null, prop, formatString, formatProvider);
		}
		/// <summary>
		/// Without arguments the format string is returned with its placeholders untouched, e.g.
		/// "{0} items". With [7] it yields "7 items", formatted through the provider chosen by
		/// GetFormatProvider at call time.
		/// </summary>
		public static void AddLocalizationFormatString(FT.NTuple<object> t, string type, string prop, string formatString, IFormatProvider formatProvider = null)
		{
			AddLocalizationFunctor1(t, type, prop,
				(v, type1, p, dE, sE, args) =>
				{
					if (args == null || args.Count == 0)
						return formatString;
					object[] argsArray = new object[args.Count];
					args.CopyTo(argsArray, 0);
					// somekind of string format
					return string.Format(GetFormatProvider(formatProvider), formatString, argsArray);
				});
		}

		/// <summary>
		/// Adapts a two-parameter functor: only the value and the call arguments are passed on, and
		/// type, property and environments are dropped.
		/// </summary>
		public static void AddLocalizationFunctor(FT.NTuple<object> t, string prop, Functor<object, IList, object> lF)
		{
			AddLocalizationFunctor1(t, prop, (v, type, p, sE, dE, args) => lF(v, args));
		}
		public static void AddLocalizationFunctor1(FT.NTuple<object> t, string prop, Functor<object, string, string, string, string, IList, object> lF)
		{
			AddLocalizationFunctor1(t, null, prop, lF);
		}
		/// <summary>
		/// Stores lF under (t, type) in the property's table, creating that table on demand. A
		/// duplicate key is reported through the callback and then overwritten, so the last
		/// definition wins; this is how later localization files override earlier ones.
		/// </summary>
		public static void AddLocalizationFunctor1(FT.NTuple<object> t, string type, string prop, Functor<object, string, string, string, string, IList, object> lF)
		{
			ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>> eD = s_Localization[prop];
			System.Tuple<FT.NTuple<object>, string> tReplaced = System.Tuple.Create(t, type);
			if (eD.ContainsKey(tReplaced))
				ReportMultipleLocalizationDefinitions(t, type, prop);
			eD[tReplaced] = lF;
		}
		#endregion

		#region interpreting localization files (xml syntax)

		/// <summary>
		/// Interpret localization file
		/// </summary>
		/// <param name="fI">the file</param>
		public static void InterpretLocalizationFile(FileInfo fI)
		{
			InterpretLocalizationFile(fI, null);
		}

		/// <summary>
		/// Builds a new interpreter on each call. Localization commands are registered first, then
		/// the miscellaneous commands under their unchanged names, then the caller's extension,
		/// which can therefore add or replace commands.
		/// </summary>
		private static SimpleInterpreter GetSimpleInterpreter(VoidFunctor<SimpleInterpreter> extendSimpleInterpreter)
		{
			SimpleInterpreter sI = new SimpleInterpreter();

			AddLocalizationCommands(sI);

			MiscCommands miscCommands = new MiscCommands("AddSimpleInterpreterLocalizationCommands", sI);
			miscCommands.RegisterCommands(sI, name => name);

			if (extendSimpleInterpreter != null)
				extendSimpleInterpreter(sI);

			return sI;
		}

		/// <summary>
		/// Interpret localization file
		/// </summary>
		/// <param name="fI">the file</param>
		/// <param name="extendSimpleInterpreter">a VoidFunctor interpreting the <see cref="SimpleInterpreter"/> allowing you to adapt the SimpleInterpreter to your needs</param>
		public static void InterpretLocalizationFile(FileInfo fI, VoidFunctor<SimpleInterpreter> extendSimpleInterpreter)
		{
			// A null or missing file is skipped without any message.
			if (fI == null)
				return;
			if (!fI.Exists)
				return;
			// Any failure while interpreting is logged at Info level and swallowed. Entries
			// defined before the failure stay registered, because each command writes to the
			// static tables as it runs.
			try
			{
				// new SimpleInterpreter
				SimpleInterpreter sI = GetSimpleInterpreter(extendSimpleInterpreter);

				// interpret xml/loc file
				sI.Interpret(fI.FullName);
			}
			catch (Exception eX)
			{
				IMessageHandling msgHandling = MessageHandlingFactory.GetMessageHandlingInstance("Foundation.BasicDataStructures");
				msgHandling.Info("Loading localization file failed", msgHandling.Arg("FileName", fI.FullName),
					msgHandling.Arg("ExceptionMessage", eX.Message),
					msgHandling.Arg("ExceptionStackTrace", eX.StackTrace));
			}
		}

		/// <summary>
		/// Interpret localization in base directory
		/// </summary>
		public static void InterpretDefaultLocalization()
		{
			InterpretDefaultLocalization(null);
		}

		/// <summary>
		/// Set this property to true to generate a file in the temp directory that documents all commands of the localization file
		/// </summary>
		public static bool GenerateCommandDocumentation
		{
			get;
			set;
		}
		public static VoidFunctor<string> ShowMultipleLocalizationDefinitionsFunctor
		{
			get;
			set;
		}

		/// <summary>
		/// Interpret all default localization.
		/// </summary>
		/// <param name="extendSimpleInterpreter">a VoidFunctor interpreting the <see cref="SimpleInterpreter"/> allowing you to adapt the SimpleInterpreter to your needs</param>
		public static void InterpretDefaultLocalization(VoidFunctor<SimpleInterpreter> extendSimpleInterpreter)
		{
			// Only the application base directory is searched, not its subdirectories.
			DirectoryInfo baseDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			if (!baseDir.Exists)
				return;
			// Writes the command reference before any file is loaded, using a separate interpreter
			// built with the same extension.
			if (GenerateCommandDocumentation)
			{
				SimpleInterpreter sI = GetSimpleInterpreter(extendSimpleInterpreter);
				DocumentedCommand.WriteCommandDescriptions(new FileInfo(Path.GetTempPath() + "CommandDocumentationLocalization.xml"), sI);
			}

			// The load order matters because a later definition of the same key replaces an
			// earlier one. Localization.xml and Localization.loc come first, then the
			// Localization_*.xml and Localization_*.loc files in the order GetFiles returns them.
			List<FileInfo> localizationFileNames = new List<FileInfo>();
			localizationFileNames.AddRange(baseDir.GetFiles("Localization.xml"));
			localizationFileNames.AddRange(baseDir.GetFiles("Localization.loc"));
			localizationFileNames.AddRange(baseDir.GetFiles("Localization_*.xml"));
			localizationFileNames.AddRange(baseDir.GetFiles("Localization_*.loc"));

			List<FileInfo> debugFiles = new List<FileInfo>();
			foreach (FileInfo fI in localizationFileNames)
			{
				string fileName = fI.Name;
				// Files whose names end in Debug.xml or Debug.loc, such as Localization_Debug.xml,
				// are held back and read after all others, so their definitions win.
				if (fileName.EndsWith("Debug.xml") || fileName.EndsWith("Debug.loc"))
				{
					debugFiles.Add(fI);
					continue;
				}
				InterpretLocalizationFile(fI, extendSimpleInterpreter);
			}

			// The pattern matches only a boxed true. Any other value, including the string "true"
			// or null, leaves the debug files unread.
			if (ProductEnvironment.GetGenericInformation("ReadDebugGUIConfiguration") is true)
				foreach (FileInfo fI in debugFiles)
					InterpretLocalizationFile(fI, extendSimpleInterpreter);
		}



		#region command documentation: ignore this (InterpretLocalization.xml should be a documentation)
		/// <summary>
		/// Registers seven commands under the element names the files use: Localize is the simple
		/// form and Localize1 is the role-based form.
		/// </summary>
		public static void AddLocalizationCommands(SimpleInterpreter sI)
		{
			sI.AddInterpreterFunctor("Localize", InterpretSimpleLocalize());
			sI.AddInterpreterFunctor("Localize1", InterpretLocalize());
			sI.AddInterpreterFunctor("ClearLocalization", InterpretClearLocalization());
			sI.AddInterpreterFunctor("DefineResourceManager", InterpretDefineResourceManager());
			sI.AddInterpreterFunctor("ResourceValue", InterpretResourceValue());
			sI.AddInterpreterFunctor("SetPropLocalizationDictionary", InterpretSetPropLocalizationDictionary());
			sI.AddInterpreterFunctor("GetManagedLocalizationFunctor", InterpretGetManagedLocalizationFunctor());
		}

		#region helper functions
		/// <summary>
		/// Turns the four characters backslash, r, backslash, n, written literally in a file, into
		/// a real carriage return and line feed. A lone backslash-n is not converted, and null
		/// passes through.
		/// </summary>
		private static string Standardize(string s, bool standardize)
		{
			if (!standardize)
				return s;
			if (s == null)
				return s;
			return s.Replace(@"\r\n", "\r\n");
		}
		#endregion

		#region interpreting simple localization commands
		public static DocumentedCommand InterpretSimpleLocalize()
		{
			DocumentedCommand dC = new DocumentedCommand("Define a simple localization, the localized text is the inner content of the node");
			dC.AddAttribute<string>("text", "Value to localize");
			dC.AddAttribute<string>("Type", "Type of text to be localized");
			dC.AddAttribute<string>("staticEnv", "Static environment (static context) used for localization");
			dC.AddAttribute<string>("dynEnv", "Dynamic environment (dyn context) used for localization");
			dC.AddAttribute<string>("ResourceManager", "Name of resource manager used for localization (e.g. resource that contains icons) ");
			dC.AddAttribute<string>("Prop", "Property (localizationMode) to localize (by default 'Text')");
			dC.AddAttribute<bool>("Standardize", "If true (the default) in the localized string '\\r\\n' is replaced by the adequate control characters");
			dC.SetReturn<object>("Always returns null");
			dC.Example = "<Localize text=\"toBeLocalized\">localized text</Localize>";
			dC.SetFullCommandFunctor((sI, node) =>
			{
				string v = sI.GetStringAttribute(node, "text", null);
				string type = sI.GetStringAttribute(node, "Type", null);
				string staticEnv = sI.GetStringAttribute(node, "staticEnv", null);
				string dynEnv = sI.GetStringAttribute(node, "dynEnv", null);
				// The key comes from CreateNTuple, so missing environments shorten it instead of
				// storing nulls. Without a text attribute the key is the empty tuple, which
				// DoGetLocalizationFunctor checks as its last resort when no type is given.
				FT.NTuple<object> t = CreateNTuple(v, staticEnv, dynEnv);
				bool standardize = sI.GetBoolAttribute(node, "Standardize", true);
				object localizedValue = Standardize(node.InnerText, standardize);

				// The resource manager comes from the attribute or from the scope entry
				// Localization.ResourceManager. When one is set, the raw inner text, without
				// standardization, is used as the resource key and its value replaces the text.
				string resourceManager = sI.GetStringAttribute(node, "ResourceManager", (string)sI.CurrentScope.Contents("Localization.ResourceManager"));
				if (resourceManager != null)
					localizedValue = GetResource(resourceManager, node.InnerText);

				string prop = sI.GetStringAttribute(node, "Prop", "Text");

				// Stored as a prefix, so arguments supplied at localization time are appended to
				// the text.
				AddLocalization(t, type, prop, localizedValue);
				return null;
			});
			return dC;
		}

		/// <summary>
		/// Builds the shortest key that keeps the given context, matching the prefixes
		/// DoGetLocalizationFunctor tries. A null value gives the empty tuple; ("Save", null, null)
		/// gives ("Save"); ("Save", "Menu", null) gives ("Save", "Menu"); ("Save", null, "Dlg")
		/// gives ("Save", null, "Dlg"), which a lookup reaches through its variant with a blank
		/// static environment.
		/// </summary>
		private static FT.NTuple<object> CreateNTuple(object v, string staticEnv, string dynEnv)
		{
			FT.NTuple<object> t = new FT.NTuple<object>();
			if (v == null)
				return t;
			t.Add(v);
			if (staticEnv == null && dynEnv == null)
				return t;
			t.Add(staticEnv);
			if (dynEnv == null)
				return t;
			t.Add(dynEnv);
			return t;
		}

		/// <summary>
		/// Builds the role-based command. Attributes give starting values for object, type,
		/// environments and property, and each child either changes one of these settings or
		/// registers an entry under the current settings.
		/// </summary>
		public static DocumentedCommand InterpretLocalize()
		{
			DocumentedCommand dC = new DocumentedCommand("Very powerful command to specify localization") { LongDescription = "This command allows to specify the localization for several values and for several localization properties (localizationModes). You can specify attributes of the localization prop name with the string the prop is localized to. Using role 'ValuePrefix' you can also define the localized value in a more dynamic way. Using role 'SpecificValue' you can specify the exact localized value." };
			dC.AddMultiArgument<object>("Object", "Object to be localized (value to localize)", "Specify object, this object can possibly be specified for multiple localization properties (localizationModes)");
			dC.AddMultiArgument<string>("Type", "Type of object to localize");
			dC.AddAttribute<string>("staticEnv", "Static environment (context) for localization", "staticEnv can be overloaded by this attribute in child-nodes");
			dC.AddAttribute<string>("dynEnv", "Dynamic environment (context) for localiation", "dynEnv can be overloaded by this attribute in child-nodes");
			dC.AddAttribute<string>(DefaultPropName, "Default value used for Property (localizationMode) ", " can be overloaded by 'Prop'-attribute in child-nodes");

			dC.AddMultiRole<object>("ValuePrefix", "Value representing prefix of localized value", "When this role is evaluated, the last argument 'Object' specifies the object to be localized. The value this role evaluates to specifies the prefix of the localized value. To this prefix the arguments provided to the localization are appended. This role must also have attribute 'Prop' which specifies the relevant localization prop. Additional it is possible to override the static or dynamic environment specified by the original attributes.");
			dC.AddMultiRole<object>("SpecificValue", "Exact value the object to be localized is localized to", "When this role is evaluated, the last argument 'Object' specifies the object to be localized. The value this role evaluates to specifies the exact localized value (any additional localization arguments are ignore and the value is not converted to a String). This role must also have attribute 'Prop' which specifies the relevant localization prop. Additional it is possible to override the static or dynamic environment specified by the original attributes.");
			dC.AddMultiRole<string>("Format", "Format string used to calculate the string the object to be localized is localized to", "This multi role works similar to multi role 'SpecificValue', with the exception that 'Format' specifies a format string that is used together with the additional arguments to calculate the localized value.");
			dC.AddRole<IFormatProvider>("FormatProvider", "IFormatProvider used together with argument 'Format'");
			dC.SetFullCommandFunctor((sI, node) =>
					{
						// The object starts as the attribute's string; a child with role Object
						// can replace it with any interpreted value.
						object o = sI.GetStringAttribute(node, "Object", null);
						string type = sI.GetStringAttribute(node, "Type", null);
						string staticEnv = sI.GetStringAttribute(node, "staticEnv", null);
						string dynEnv = sI.GetStringAttribute(node, "dynEnv", null);
						string prop = sI.GetStringAttribute(node, DefaultPropName, null);  // default value should be overridden by 'Prop'-attribute of child-node(s), e.g. <Localize Object="AdapterFieldString" Prop="Text"><SpecificValue>Name</SpecificValue></Localize>
						{
							IFormatProvider localFormatProvider = null;
							// Children are processed in document order, and the Object and Type
							// roles change the settings for every following child. Such a child
							// must therefore come before the value children it applies to.
							foreach (XmlNode n in node.ChildNodes)
							{
								// Each child is interpreted before its role is checked, so its
								// value is evaluated even when the role only changes a setting.
								object value = sI.Interpret(n);
								string role = sI.GetRoleAttribute(n);
								Action<FT.NTuple<object>, string, string, object> lAction = null;
								switch (role)
								{
									case "Object":
										o = value;
										continue;
									case "SpecificObject":
									case "SpecificValue":
										lAction = AddLocalizationSpecificObject;
										break;
									case "Type":
										type = sI.ConvertToString(value);
										continue;
									case "Format":
										// The provider is read when this lambda runs, right after
										// the switch, so a FormatProvider child affects only the
										// Format children placed after it. A FormatProvider child
										// leaves lAction null and so registers nothing itself.
										lAction = (ntuple1, type1, prop1, v1) => AddLocalizationFormatString(ntuple1, type1, prop1, sI.ConvertToString(v1), localFormatProvider);
										break;
									case "ValuePrefix":
										lAction = AddLocalization;
										break;
									case "FormatProvider":
										localFormatProvider = (IFormatProvider)value;
										break;
									case "LocalizationFunctor":
										// The child's value must be a six-parameter localization
										// functor; any other object makes this cast throw
										// InvalidCastException.
										lAction = (tuple1, type1, prop1, lO1) => AddLocalizationFunctor1(tuple1, type1, prop1, (Functor<object, string, string, string, string, IList, object>)lO1);
										break;
									default:
										// If Error returns, the child is then skipped, since
										// lAction stays null.
										sI.Steerer.Error("InterpretLocalize: Unexpected child role", role, n);
										break;
								}
								if (lAction == null)
									continue;
								// A child without a Prop attribute uses the command's defaultProp;
								// if neither is set, the child is skipped without an error.
								string childProp = sI.GetStringAttribute(n, PropName, prop);
								if (childProp == null)
									continue;
								// Unlike staticEnv and dynEnv, a child's text attribute is written
								// back to o, so it carries over to later children.
								string vP = sI.GetStringAttribute(n, "text", null);
								if (vP != null)
									o = vP;
								// These overrides apply only to this child; later children start
								// again from the command's attributes.
								string staticEnv1 = sI.GetStringAttribute(n, "staticEnv", staticEnv);
								string dynEnv1 = sI.GetStringAttribute(n, "dynEnv", dynEnv);

								FT.NTuple<object> t = CreateNTuple(o, staticEnv1, dynEnv1);
								lAction(t, type, childProp, value);
							}
						}
						return null;
					});
			return dC;
		}

		public static DocumentedCommand InterpretClearLocalization()
		{
			DocumentedCommand dC = new DocumentedCommand("Clear localization");
			dC.SetReturn<object>("Always returns null");
			dC.SetFullCommandFunctor((sI, node) =>
			{
				// Drops all property tables, including custom ones installed by
				// SetPropLocalizationDictionary.
				Clear();
				return null;
			});
			return dC;
		}
		#endregion

		#region interpreting advanced/special localization commands
		public static DocumentedCommand InterpretDefineResourceManager()
		{
			DocumentedCommand dC = new DocumentedCommand("Define a ResourceManager");
			dC.AddAttribute<string>("Name", "Name of resource manager");
			dC.AddAttribute<string>("ResourcesTypeName", "Name of resource type");
			dC.SetReturn<string>("Name of defined resource manager");
			dC.SetFullCommandFunctor((sI, node) =>
			{
				string name = sI.GetNameAttribute(node, null);
				string resourcesType = sI.GetStringAttribute(node, "ResourcesTypeName", null);
				// Both Name and ResourcesTypeName are required. A type name that cannot be
				// resolved does not throw here; CreateResourceManager just skips it.
				if (name == null || resourcesType == null)
					throw new FT.ExceptionBase("DefineResourceManager requires additional information", null, "Name", name, "ResourcesTypeName", resourcesType);
				CreateResourceManager(name, resourcesType);
				return name;
			});
			return dC;
		}

		public static DocumentedCommand InterpretResourceValue()
		{
			DocumentedCommand dC = new DocumentedCommand("Get resource from resource manager");
			dC.AddAttribute<string>("ResourceManager", "Name of resource manager to get value from");
			dC.AddAttribute<string>("ResourceName", "Name of resource (key) to get from resource manager");
			dC.SetReturn<object>("Value of resource in resource manager");
			dC.SetFullCommandFunctor((sI, node) =>
			{
				// As in Localize, the scope entry Localization.ResourceManager is used when the
				// attribute is absent. The command returns null when GetResource finds no manager.
				string resourceManager = sI.GetStringAttribute(node, "ResourceManager", (string)sI.CurrentScope.Contents("Localization.ResourceManager"));
				string resourceName = sI.GetStringAttribute(node, "ResourceName", null);
				if (resourceManager == null || resourceName == null)
					throw new FT.ExceptionBase("ResourceValue requires additional information", null, "ResourceManager", resourceManager, "ResourceName", resourceName);
				return GetResource(resourceManager, resourceName);
			});
			return dC;
		}

		/// <summary>
		/// Turns a DefaultLocalization setting into a six-parameter functor. Functors of the two
		/// shorter shapes are wrapped, a six-parameter functor is used directly, and known names
		/// select a built-in strategy. Anything else, including null or an unknown name, falls back
		/// to concatenating the value with the arguments.
		/// </summary>
		private static Functor<object, string, string, string, string, System.Collections.IList, object> GetDefaultLocalizationFunctor(SimpleInterpreter sI, XmlNode node, object v)
		{
			Functor<object, System.Collections.IList, object> oldF = v as Functor<object, System.Collections.IList, object>;
			if (oldF != null)
				return (obj, type, prop, sE, dE, args) => oldF(obj, args);
			Functor<object, string, string, string, System.Collections.IList, object> oldF2 = v as Functor<object, string, string, string, System.Collections.IList, object>;
			if (oldF2 != null)
				return (obj, type, prop, sE, dE, args) => oldF2(obj, prop, sE, dE, args);
			Functor<object, string, string, string, string, System.Collections.IList, object> newF = v as Functor<object, string, string, string, string, System.Collections.IList, object>;
			if (newF != null)
				return newF;
			switch (v as string)
			{
				case "Identity":
					return DefaultLocalizationIdentity;
				case "Null":
					return DefaultLocalizationNull;
				case "ILocalizableOrIdentity":
					// Each ILocalizable variant first lets the value localize itself; the named
					// fallback runs only when the value is not ILocalizable or TryLocalize returns
					// false.
					return (obj, type, prop, sE, dE, args) => {
						ILocalizable iL = obj as ILocalizable;
						object localizedV;
						if (iL == null || !iL.TryLocalize(sE, dE, prop, args, out localizedV))
							localizedV = DefaultLocalizationIdentity(obj, type, prop, sE, dE, args);
						return localizedV;
					};
				case "ILocalizableOrNull":
					return (obj, type, prop, sE, dE, args) => {
						ILocalizable iL = obj as ILocalizable;
						object localizedV;
						if (iL == null || !iL.TryLocalize(sE, dE, prop, args, out localizedV))
							localizedV = DefaultLocalizationNull(obj, type, dE, prop, sE, args);
						return localizedV;
					};
				case "ILocalizableOrToString":
					return (obj, type, prop, sE, dE, args) => {
						ILocalizable iL = obj as ILocalizable;
						object localizedV;
						if (iL == null || !iL.TryLocalize(sE, dE, prop, args, out localizedV))
							localizedV = DefaultLocalizationToString(obj, type, dE, prop, sE, args);
						return localizedV;
					};
				case "ILocalizableOrToStringWithArgs":
					return (obj, type, prop, sE, dE, args) => {
						ILocalizable iL = obj as ILocalizable;
						object localizedV;
						if (iL == null || !iL.TryLocalize(sE, dE, prop, args, out localizedV))
							localizedV = DefaultLocalizationToStringWithArgs(obj, type, dE, prop, sE, args);
						return localizedV;
					};
				case "ILocalizableOrToStringFormatArgs":
					return (obj, type, prop, sE, dE, args) => {
						ILocalizable iL = obj as ILocalizable;
						object localizedV;
						if (iL == null || !iL.TryLocalize(sE, dE, prop, args, out localizedV))
							localizedV = DefaultLocalizationToStringFormatArgs(obj, type, dE, prop, sE, args);
						return localizedV;
					};
				case "ILocalizableOrOtherProperty":
					// The forwarding options are read from the node that carries the setting; when
					// the setting comes from a DefaultLocalization child, that node is the child.
					// ForwardToProperty defaults to Text.
					ProperyManager m = new ProperyManager();
					m.newProp = sI.GetStringAttribute(node, "ForwardToProperty", "Text");
					m.prefix = sI.GetStringAttribute(node, "ForwardToPrefix", null);
					m.suffix = sI.GetStringAttribute(node, "ForwardToSuffix", null);
					return m.LocalizeOrForward;
			}
			return (obj, type, prop, sE, dE, args) => ConcatStrings(obj, args);
		}

		public static DocumentedCommand InterpretSetPropLocalizationDictionary()
		{
			DocumentedCommand dC = new DocumentedCommand("Set functor used to localize a property (for DefaultLocalization) ");
			dC.AddArgument<string>("Property", "Property (localizationMode); for this property a functor is set");
			dC.AddAttribute<string>("DefaultLocalization", "Localization used when nothing else was specified", string.Format("The following DefaultLocalization settings are supported: " + Environment.NewLine +
"'Null' (return 'Null'), " + Environment.NewLine +
"'Identity' (return Identity), " + Environment.NewLine +
"'ILocalizableOrIdentity' (localization by Ilocalizable-Interface, if available, otherwise return identity), " + Environment.NewLine +
"'ILocalizableOrNull' (localization by Ilocalizable-Interface, if available, otherwise return Null), " + Environment.NewLine +
"'ILocalizableOrToString' (localization by Ilocalizable-Interface, if available, otherwise return string-identity), " + Environment.NewLine +
"'ILocalizableOrToStringWithArgs' (localization by Ilocalizable-Interface, if available, otherwise return concat(identity + additional arguments) as string), " + Environment.NewLine +
"'ILocalizableOrToStringFormatArgs' (localization by Ilocalizable-Interface, if available, otherwise return string-identity with using additional arguments, " + Environment.NewLine +
"'ILocalizableOrOtherProperty' (localization by Ilocalizable-Interface, if available, otherwise return localization by a forwarded property)"));
			dC.AddRole<Functor<object, IList, object>>("DefaultLocalization", "Localization used when nothing else was specified");
			dC.AddRole<object>("DefaultLocalizationConstant", "Constant representing the DefaultLocalization");
			dC.SetReturn<LocalizableDict>("Dictionary used for localization");

			dC.SetFullCommandFunctor((sI, node) =>
			{
				// get property
				string firstArg = sI.GetStringAttribute(node, "Property", null);
				// The attribute form is resolved first; children can then replace the property or
				// the default functor, and the last matching child wins.
				Functor<object, string, string, string, string, IList, object> localizationFunctor = GetDefaultLocalizationFunctor(sI, node, sI.GetStringAttribute(node, "DefaultLocalization", null));

				foreach (XmlNode n in node.ChildNodes)
				{
					object value = sI.Interpret(n);
					switch (sI.GetRoleAttribute(n))
					{
						case "Property":
							firstArg = sI.ConvertToString(value);
							break;
						case "DefaultLocalization":
							localizationFunctor = GetDefaultLocalizationFunctor(sI, n, value);
							break;
						case "DefaultLocalizationConstant":
							// The captured constant is returned for every value, and all call
							// parameters are ignored.
							localizationFunctor = (a, b, c, d, e, f) => value;
							break;
						default:
							sI.Steerer.Error("InterpretSetPropLocalizationDictionary: Unexpected child role", sI.GetRoleAttribute(n), n);
							break;
					}
				}
				// A new table replaces the property's existing one and discards every entry
				// already added for that property, so this command must come before Localize
				// commands for the same property. Without a property, the table is returned but
				// not installed.
				ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>> eD = CreateLocalizationDict(localizationFunctor);
				if (firstArg != null)
					s_Localization[firstArg] = eD;
				return eD;
			});
			return dC;
		}


		/// <summary>
		/// Collects values per name, so a repeated name becomes a list: two children with role Key
		/// and values a and b give Key -&gt; [a, b].
		/// </summary>
		private static void AddArgument(IDictionary<string, IList> arguments, string argumentName, object v)
		{
			IList vList;
			if (!arguments.TryGetValue(argumentName, out vList))
				arguments[argumentName] = vList = new List<object>();
			vList.Add(v);
		}
		public static DocumentedCommand InterpretGetManagedLocalizationFunctor()
		{
			DocumentedCommand dC = new DocumentedCommand("Get functor returned by LocalizationFunctorManager.GetFunctor()");
			dC.AddArgument<string>("Name", "Name of functor to get");
			dC.SetReturn<Functor<object, string, string, string, IList, object>>("Functor that you can use for some default localization");
			dC.AddIndex("Functor", "Localization");
			dC.SetFullCommandFunctor((sI, node) =>
			{
				Dictionary<string, IList> arguments = new Dictionary<string, IList>();
				string name = sI.GetStringAttribute(node, "Name", null);
				// Every attribute, Name included, is passed on as a string. Child values are added
				// under their role, with an empty name for children that have no role, and a Name
				// role overrides the Name attribute.
				if (node.Attributes != null)
					foreach (XmlAttribute attr in node.Attributes)
						AddArgument(arguments, attr.LocalName, (object)attr.Value);
				foreach (XmlNode n in node.ChildNodes)
				{
					object value = sI.Interpret(n);
					string role = sI.GetRoleAttribute(n);
					if (role == "Name")
						name = sI.ConvertToString(value);
					AddArgument(arguments, role ?? "", value);
				}
				return LocalizationFunctorManager.GetFunctor1(name, arguments);
			});
			return dC;
		}
		#endregion
		#endregion
		#endregion

		#region DoLocalization
		/// <summary>
		/// Do localize
		/// </summary>
		/// <param name="v">the value to localize</param>
		/// <param name="staticEnv">the static environment (static context)</param>
		/// <param name="dynEnv">the dynamic environment (dyn context)</param>
		/// <param name="prop">the porperty (localizationMode) to localize, e.g. "Text"</param>
		/// <param name="args">further args (may be null), e.g. a more specific string to concat or some arguments for format string</param>
		/// <returns>the localized value</returns>
		public static object DoLocalize(object v, string staticEnv, string dynEnv, string prop, IList args)
		{
			return DoLocalize(v, null, staticEnv, dynEnv, prop, args);
		}
		/// <summary>
		/// Do localize
		/// </summary>
		/// <param name="v">the value to localize</param>
		/// <param name="type">Type of v; may be null</param>
		/// <param name="staticEnv">the static environment (static context)</param>
		/// <param name="dynEnv">the dynamic environment (dyn context)</param>
		/// <param name="prop">the porperty (localizationMode) to localize, e.g. "Text"</param>
		/// <param name="args">further args (may be null), e.g. a more specific string to concat or some arguments for format string</param>
		/// <returns>the localized value</returns>
		public static object DoLocalize(object v, string type, string staticEnv, string dynEnv, string prop, IList args)
		{
			// The property's table is created on demand, so an unknown property still localizes
			// through the default functor. The chosen functor receives every parameter, including
			// the arguments, which can be null.
			Functor<object, string, string, string, string, IList, object> lF = DoGetLocalizationFunctor(s_Localization[prop], v, type, staticEnv, dynEnv);
			return lF(v, type, prop, staticEnv, dynEnv, args);
		}

		/// <summary>
		/// Returns the first stored functor in the order shown by this example. With v "Save", type
		/// "Button", sE "Menu" and dE "Dlg", it tries (Save, Menu, Dlg), (Save, null, Dlg), (Save,
		/// Menu) and (Save), each with "Button". It then tries the same four keys with a null type,
		/// and finally the empty tuple with a null type. A typed entry on ("Save") therefore beats
		/// an untyped entry on the full tuple.
		/// </summary>
		private static Functor<object, string, string, string, string, IList, object> DoGetLocalizationFunctor(ExtendedDictionary<System.Tuple<FT.NTuple<object>, string>, Functor<object, string, string, string, string, IList, object>> eD, object v, string type, string staticEnv, string dynEnv)
		{
			var types = new List<string>();
			types.Add(type);
			// With a null type only one pass runs, since the list then holds just null.
			if (type != null)
				types.Add(null);
			foreach (string t in types)
			{
				// Each step keeps the leading Count-1 elements, so the tuple shrinks from the
				// right: (v, sE, dE), then (v, sE), then (v).
				for (FT.NTuple<object> tC = FT.NTuple<object>.Create(v, staticEnv, dynEnv); tC.Count > 0; tC = new FT.NTuple<object>(tC.ValueList, tC.Count - 1))
				{
					var myT = System.Tuple.Create(tC, t);
					Functor<object, string, string, string, string, IList, object> lF;
					if (eD.TryGetValue(myT, out lF))
						return lF;
					// For the full tuple, a second key with the static environment blanked is
					// tried; it matches entries defined with only a dynamic environment.
					if (tC.Count == 3)
					{
						IList<object> vL = tC.ValueList;
						object[] vA = new object[] { vL[0], null, vL[2] };
						var modifiedT = System.Tuple.Create(new FT.NTuple<object>(vA), t);
						if (eD.TryGetValue(modifiedT, out lF))
							return lF;
					}
				}
			}
			// Reached when nothing matched. The empty tuple with a null type gives either a
			// catch-all entry stored by a Localize without text and type, or the table's default
			// functor.
			return eD[System.Tuple.Create(FT.NTuple<object>.Create(), (string)null)];
		}

#pragma warning disable RCS1141
		/// <summary>
		/// Ignores the arguments; unlike the WithArgs variant, it calls obj.ToString() directly
		/// instead of going through ConcatStrings.
		/// </summary>
		static readonly Functor<object, string, string, string, string, System.Collections.IList, object> DefaultLocalizationToString = (obj, type, prop, sE, dE, args) => obj.ToString();
		/// <summary>
		/// Initialize installs this as the default for every property until
		/// SetPropLocalizationDictionary replaces it.
		/// </summary>
		static readonly Functor<object, string, string, string, string, System.Collections.IList, object> DefaultLocalizationToStringWithArgs = (obj, type, prop, sE, dE, args) => ConcatStrings(obj, args);
		static readonly Functor<object, string, string, string, string, System.Collections.IList, object> DefaultLocalizationToStringFormatArgs = (obj, type, prop, sE, dE, args) => FormatOrConcatStrings(obj, args);
		static readonly Functor<object, string, string, string, string, System.Collections.IList, object> DefaultLocalizationIdentity = (obj, type, prop, sE, dE, args) => obj;
		static readonly Functor<object, string, string, string, string, System.Collections.IList, object> DefaultLocalizationNull = (obj, type, prop, sE, dE, args) => null;

#pragma warning restore RCS1141

		/// <summary>
		/// Holds the options of one ILocalizableOrOtherProperty setting; the returned delegate is
		/// bound to this instance through its LocalizeOrForward method.
		/// </summary>
		private sealed class ProperyManager
		{
			internal string newProp;
			internal string prefix;
			internal string suffix;

			/// <summary>
			/// If the value cannot localize itself, the same value, type and environments are
			/// localized under newProp. The result is wrapped when a prefix or suffix is set:
			/// prefix "(" and suffix ")" around "Save" give "(Save)". With neither set, the
			/// forwarded value is returned unchanged and need not be a string.
			/// </summary>
			internal object LocalizeOrForward(object obj, string type, string prop, string sE, string dE, IList args)
			{
				ILocalizable iL = obj as ILocalizable;
				object localizedV;
				if (iL == null || !iL.TryLocalize(sE, dE, prop, args, out localizedV))
				{
					localizedV = Localization.LocalizeTyped1(obj, type, sE, dE, this.newProp, args);
					if (this.prefix != null || this.suffix != null)
					{
						var builder = new StringBuilder();
						builder.Append(this.prefix);
						builder.Append(localizedV);
						builder.Append(this.suffix);
						localizedV = builder.ToString();
					}
				}
				return localizedV;
			}
		}
	}
	#endregion
}
