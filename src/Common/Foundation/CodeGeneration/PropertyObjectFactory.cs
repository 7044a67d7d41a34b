/*
 * Hands out property builders set up from five flags held by the factory. It also passes cache
 * lookups, assembly saving and name helpers through to Builder's static members. The two static
 * creators fix the starting flags, and the public properties can change four of them later. Each
 * CreateBuilder call passes the current flag values to the new Builder, so a later change to a
 * flag does not reach builders already made. Cached types are turned into instances by reflection
 * with the given constructor arguments.
 */
namespace torneTec.Common.Foundation.CodeGeneration
{
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection.Emit;
	using torneTec.Common.Foundation.FundamentalTypes;
	using torneTec.Common.Foundation.BasicDataStructureInterfaces;
	using torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen;

	[ComVisible (false)]
	public sealed class PropertyObjectFactory : IPropertyObjectFactory
	{
		/// <summary>
		/// Set only by the constructor and exposed by no property, so it keeps the value chosen by
		/// Create or CreateSafe.
		/// </summary>
		private readonly bool safeBuilder;
		private bool supPropNotifyChng;
		private bool customNotifyInvoke;
		private bool throwEx = true;
		private bool implExceptionHandler;

		public static IPropertyObjectFactory Create()
		{
			// All flags are off except throwEx, so a bad type name or base class surfaces as an
			// ArgumentException.
			return new PropertyObjectFactory (false, true, false, false, false);
		}

		public static IPropertyObjectFactory CreateSafe()
		{
			// Differs from Create in two flags: safeBuilder is on, and throwEx is off, so
			// CreateBuilder returns null instead of rethrowing an ArgumentException.
			return new PropertyObjectFactory (true, false, false, false, false);
		}

		private PropertyObjectFactory (bool safeBuilder, bool throwEx, bool supportPropertyNotifyChanged, bool customNotifyInvoke, bool supportExceptionHandler)
		{
			this.safeBuilder = safeBuilder;
			this.throwEx = throwEx;
			this.supPropNotifyChng = supportPropertyNotifyChanged;
			this.customNotifyInvoke = customNotifyInvoke;
			this.implExceptionHandler = supportExceptionHandler;
		}

		public IPropertyBuilder CreateBuilder (string typeName)
		{
			// A null base class and no constructor argument types.
			return CreateBuilder (typeName, null, Type.EmptyTypes);
		}

		public IPropertyBuilder CreateBuilder (string typeName, Type baseClass, params Type[] baseClassCtorArgs)
		{
			IPropertyBuilder res = null;
			try
			{
				res = new Builder (typeName, throwEx, supPropNotifyChng, safeBuilder, customNotifyInvoke, implExceptionHandler, baseClass, baseClassCtorArgs);
			}
			catch (ArgumentException)
			{
				// With throwing off, an ArgumentException from the Builder constructor leaves res
				// null; exceptions of other types always propagate.
				if (throwEx)
					throw;
			}
			return res;
		}

		public bool TryGetTypeFromCache (string typeName, out Type type)
		{
			return Builder.TypeCache.TryGetValue (typeName, out type);
		}

		public IPropertyObject CreateInstanceFromCache (string typeName, params object[] args)
		{
			var type = default (Type);
			// Returns null when the name is not cached. Otherwise Activator picks the constructor
			// that matches args, and the cast throws if that type does not implement
			// IPropertyObject.
			return TryGetTypeFromCache (typeName, out type) ? (IPropertyObject) Activator.CreateInstance (type, args) : null;
		}

		public bool SupportPropertyNotifyChanged
		{
			get { return supPropNotifyChng; }
			set { supPropNotifyChng = value; }
		}

		public bool CustomEventRaiser
		{
			get { return customNotifyInvoke; }
			set { customNotifyInvoke = value; }
		}

		public bool ThrowException
		{
			get { return throwEx; }
			set { throwEx = value; }
		}

		public bool SupportExceptionHandler
		{
			get { return implExceptionHandler; }
			set { implExceptionHandler = value; }
		}

		public static string SaveDynamicAssembly()
		{
			return Builder.SaveDynamicAssembly();
		}

		public static string CheckAndReplaceIllegalCharacters(string typeName)
		{
			return Builder.CheckAndReplaceIllegalCharacters(typeName);
		}

		public static string CreateUniqueName(string name, Predicate<string> checkUnique)
		{
			return Builder.GetUniqueName(name, checkUnique);
		}
	}
}
