/*
 * Turns a sequence of command-line tokens into an ISetting. Options are registered by name first,
 * either as flags carrying a fixed value or as options whose following token is converted by a
 * creator. Parse then walks the tokens, collects the values in a dictionary and returns a setting
 * that consults those values before the base functor. CommandHelp prints the registered options.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

namespace torneTec.Common.Foundation.BasicDataStructures.Setting
{
	/// <summary>
	/// Description of CmdLineArgsInterpreter.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CmdLineArgsInterpreter
	{
		/// <summary>
		/// Printed as the first line of the CommandHelp output.
		/// </summary>
		public string CommandDescription;
		
		/// <summary>
		/// Fallback lookup that the parsed setting consults only when a name has no parsed value;
		/// it may be null.
		/// </summary>
		Functor<string,object> m_BaseFunctor;
		
		ExtendedDictionary<string,ArgumentDescription> m_ArgDescs;
		
		public CmdLineArgsInterpreter(Functor<string,object> baseFunctor)
		{
			m_BaseFunctor = baseFunctor;
			m_ArgDescs = new ExtendedDictionary<string,ArgumentDescription>();
		}
		
		/// <summary>
		/// Registers a flag: when '-name' appears, automaticValue is stored and no following token
		/// is consumed.
		/// </summary>
		public void AddSimpleOptionalArgument(string name, object automaticValue, string desc)
		{
			ArgumentDescription argDesc = new ArgumentDescription();
			argDesc.AutomaticValue = automaticValue;
			argDesc.Description = desc;
			m_ArgDescs[name] = argDesc;
		}
		
		/// <summary>
		/// Registers an option that consumes the next token; a null creator is replaced by one
		/// returning the raw string, so '-out x.txt' stores "x.txt".
		/// </summary>
		public void AddOptionalArgument(string name, Functor<string,object> creator, string desc)
		{
			if(creator==null)
			{
				creator = delegate(string v)
				{
					return v;
				};
			}
			ArgumentDescription argDesc = new ArgumentDescription();
			argDesc.Creator = creator;
			argDesc.Description = desc;
			m_ArgDescs[name] = argDesc;
		}
		
		public ISetting Parse(IEnumerable<string> eN)
		{
			ExtendedDictionary<string,object> dict = new ExtendedDictionary<string,object>();
			
			IEnumerator<string> enumer = eN.GetEnumerator();
			while (enumer.MoveNext())
		    {
				string title = enumer.Current;
				// Only the first character is checked and then dropped, so '-v' and '\v' both look
				// up 'v', while '--v' looks up '-v'.
				if(title[0]!='-' && title[0]!='\\')
				{
					throw new System.Exception(title + " should start with - or \\");
				}
				string optionName = title.Substring(1);
				ArgumentDescription argDesc = m_ArgDescs[optionName];
				if(argDesc==null)
				{
					throw new System.Exception(title + " is not supported");
				}
				// A non-null automatic value marks a flag; otherwise the option reads the next
				// token, and a missing token ends parsing with an exception.
				if(argDesc.AutomaticValue!=null)
				{
					dict[optionName] = argDesc.AutomaticValue;
				}
				else
				{
					if(!enumer.MoveNext())
					{
						throw new System.Exception("Option " + title + " requires a value");
					}
					dict[optionName] = argDesc.Creator(enumer.Current);
				}
		    }
			SimpleSetting setting = new SimpleSetting();
			// Parsed values are added first so they win, because SimpleSetting returns the first
			// non-null result; a name absent from the command line falls through to m_BaseFunctor.
			setting.AddFunctor(dict.Apply);
			if(m_BaseFunctor!=null)
			{
				setting.AddFunctor(m_BaseFunctor);
			}
			return setting;
		}
		
		public string CommandHelp(ISetting values)
		{
			string str = CommandDescription + "\n";
			foreach(string commandName in m_ArgDescs.Keys)
			{
				ArgumentDescription desc = m_ArgDescs[commandName];
				string commandDesc = "  ";
				if(desc.AutomaticValue!=null)
				{
					commandDesc += "-" + commandName + "    " + m_ArgDescs[commandName].Description;
				}
				else
				{
					// Value options show the current value from the given setting, for example '
					// -out (x.txt)   desc'; flags show only their name and description.
					commandDesc += "-" + commandName + " (" + values.Get(commandName)+ ")   " + m_ArgDescs[commandName].Description;
				}
				str += commandDesc + "\n";
			}
			return str;
		}
		
		class ArgumentDescription
		{
			public object AutomaticValue;
			
			public Functor<string,object> Creator;
			
			public string Description;
		}
	}
}
