/*
 * Describes set-valued types whose operations (membership test, adding, removing, listing and
 * creating) are delegated to functors given to the constructor or set through properties. The
 * three factories build the common variants: one backed by Set<object>, one by any IEnumerable<T>
 * that yields fresh lists, and one packing a set into a uint bit mask over the element type's
 * listed values. Combined add-and-remove falls back to remove-then-add, and add or remove alone
 * fall back to the combined form. The default string conversions split, join and convert each
 * element through the element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
	[ComVisible(false)]
	public class SimpleSetType : SimpleType
	{
		private IType m_ElementType;

		private bool m_IsOrderDependent;

		private bool m_SupportsMultipleOccurrences;

		/// <summary>
		/// Membership test; called with the set value first and the candidate element second.
		/// </summary>
		private Functor<object, object, bool> m_IsInSetFunctor;

		private Functor<object, IList, object> m_AddElemsFunctor;

		private Functor<object, IList, object> m_RemoveElemsFunctor;

		private Functor<object, IEnumerable<object>> m_ElemsFunctor;

		/// <summary>
		/// Fills the ref argument with a new set built from a list and reports success; it is kept
		/// apart from the constructor arguments and stays null unless assigned.
		/// </summary>
		private FunctorR<object, IList, bool> m_CreateFunctor;

		private Functor<object, IList, IList, object> m_AddRemoveElemsFunctor;

		public FunctorR<object, IList, bool> CreateFunctor
		{
			get
			{
				return m_CreateFunctor;
			}
			set
			{
				m_CreateFunctor = value;
			}
		}

		public Functor<object, IList, IList, object> AddRemoveElemsFunctor
		{
			get
			{
				return m_AddRemoveElemsFunctor;
			}
			set
			{
				m_AddRemoveElemsFunctor = value;
			}
		}

		/// <summary>
		/// The functors capture convertFunctor as a variable, because the converter needs the
		/// finished instance and is only assigned at the end; they must not be invoked before that.
		/// </summary>
		public static SimpleSetType Create1(IType elemType)
		{
			Functor<object, Set<object>> convertFunctor = null;
			SimpleSetType simpleSetType = new SimpleSetType(elemType, delegate(object v, object elem)
			{
				// A null value, or one that cannot be converted, counts as not containing the
				// element.
				Set<object> set = convertFunctor(v);
				return set != null && set.IsIn(elem);
			}, delegate(object v, IList elems)
			{
				Set<object> set = convertFunctor(v);
				if (set == null)
				{
					// Input that cannot be converted is handed back unchanged rather than
					// replaced.
					return v;
				}
				set.BeginTransaction(false);
				foreach (object item in elems)
				{
					set.Add(item);
				}
				set.EndTransaction();
				// When v is already a Set<object>, the converter returns that same instance, so
				// the input set itself is changed and returned.
				return set;
			}, delegate(object v, IList elems)
			{
				Set<object> set = convertFunctor(v);
				if (set == null)
				{
					return v;
				}
				set.BeginTransaction(false);
				foreach (object item in elems)
				{
					set.Remove(item);
				}
				set.EndTransaction();
				return set;
			}, delegate(object v)
			{
				Set<object> set = convertFunctor(v);
				if (set == null)
				{
					return new EmptyEnumerable<object>();
				}
				return set;
			});
			simpleSetType.SetSetTypeIsOrderDependent(b: false);
			simpleSetType.SetSetTypeSupportsMultipleOccurrences(b: false);
			// Always succeeds; every list item is added, and the set decides how repeats are held.
			simpleSetType.CreateFunctor = delegate(ref object obj, IList list)
			{
				Set<object> set = new Set<object>();
				foreach (object item in list)
				{
					set.Add(item);
				}
				obj = set;
				return true;
			};
			// A value counts only if it converts, so text that parses to a set qualifies as well
			// as a Set<object>.
			simpleSetType.IsValueFunctor = (object v) => (convertFunctor(v) == null) ? false : true;
			simpleSetType.StringToValueFunctor = simpleSetType.GetDefaultStringToValue(() => new Set<object>(), delegate(object set, object value)
			{
				((Set<object>)set).Add(value);
			}, ITypeServicePoint.StringToSetSplitter);
			simpleSetType.ValueToStringFunctor = simpleSetType.GetDefaultValueToString(ITypeServicePoint.SetToStringSeparator);
			convertFunctor = simpleSetType.GetDefaultConverter<Set<object>>();
			return simpleSetType;
		}

		public static SimpleSetType CreateIEnumerableBasedSetType<T>(IType elementType)
		{
			// Add yields a new List with duplicates dropped by Distinct using default equality,
			// not the element type's comparer. As in the other three functors, a null set counts as
			// empty.
			SimpleSetType simpleSetType = new SimpleSetType(elementType, (object set, object elem) => ((IEnumerable<T>)set ?? System.Linq.Enumerable.Empty<T>()).Contains((T)elem), (object set, IList elems) => new List<T>(((IEnumerable<T>)set ?? new List<T>()).Concat(elems.OfType<T>()).Distinct()), (object set, IList elems) => new List<T>(((IEnumerable<T>)set ?? new List<T>()).Except(elems.OfType<T>())), (object set) => (set != null) ? ((IEnumerable<T>)set).Cast<object>() : System.Linq.Enumerable.Empty<object>())
			{
				// null is accepted as a value and treated as the empty set by the functors.
				IsValueFunctor = (object o) => o == null || o is IEnumerable<T>
			};
			simpleSetType.ValueToStringFunctor = simpleSetType.GetDefaultValueToString(", ");
			IEqualityComparer<object> elemEC = elementType.EqualityComparer;
			// Adapts the element type's object comparer to T so HashSet and Distinct compare by
			// the element type's rules.
			IEqualityComparer<T> typeWrappedElemEc = new FunctorBasedEqualityComparer<T>((T a, T b) => elemEC.Equals(a, b), (T a) => elemEC.GetHashCode(a));
			// Equality ignores order and repeats: [a, b, a] and [b, a] are equal because the
			// HashSet built from the first matches the second as a set.
			simpleSetType.SetEqualityComparer(new FunctorBasedEqualityComparer<object>(delegate(object o1, object o2)
			{
				if (o1 == o2)
				{
					return true;
				}
				if (o1 == null || o2 == null)
				{
					return false;
				}
				IEnumerable<T> enumerable = o1 as IEnumerable<T>;
				IEnumerable<T> other = o2 as IEnumerable<T>;
				return (enumerable == null || other == null) ? false : new HashSet<T>(enumerable, typeWrappedElemEc).SetEquals(other);
			}, delegate(object o)
			{
				IEnumerable<T> enumerable = o as IEnumerable<T>;
				if (enumerable == null)
				{
					// Anything that is not an IEnumerable<T> gets a fixed hash.
					return 13;
				}
				// The hash is a plain sum over the distinct elements, so neither order nor repeats
				// change it, as they do not change equality.
				int hash = 18;
				foreach (T item in enumerable.Distinct(typeWrappedElemEc))
				{
					hash += elemEC.GetHashCode(item);
				}
				return hash;
			}));
			simpleSetType.CreateFunctor = delegate(ref object obj, IList list)
			{
				// OfType drops items that are not T, null included, so for T = int the list [1,
				// "x"] stores [1] and returns false because 1 of 2 items survived.
				List<T> typedList = list.OfType<T>().ToList();
				obj = typedList;
				return typedList.Count == list.Count;
			};
			return simpleSetType;
		}

		/// <summary>
		/// Combines each element's bit from repF; whatever repF does with an unknown element, such
		/// as throwing, passes straight to the caller.
		/// </summary>
		private static uint GetUIntRepresentation(IEnumerable values, Functor<object, uint> repF)
		{
			uint representation = 0u;
			foreach (object value in values)
			{
				// OR-ing, so a repeated element sets its bit only once.
				representation |= repF(value);
			}
			return representation;
		}

		/// <summary>
		/// Walks values in the same order the bits were handed out, so bit k yields the k-th value:
		/// set 5 yields the first and third values.
		/// </summary>
		private static IEnumerable<object> GetUIntElements(uint set, IEnumerable values)
		{
			uint currentBit = 1u;
			foreach (object value in values)
			{
				if ((currentBit & set) != 0)
				{
					yield return value;
				}
				// After 32 steps currentBit overflows to 0 and no later value can be yielded.
				currentBit *= 2;
			}
		}

		public static IType CreateUIntBasedSetType(IType elementType)
		{
			// values is enumerated again on every SetTypeElements call, so its order must stay the
			// same as when the bits were assigned.
			IEnumerable<object> values = elementType.Values;
			IEqualityComparer<object> equalityComparer = elementType.EqualityComparer;
			// Keyed by the element type's comparer, so elements it treats as equal share one bit.
			ExtendedDictionary<object, uint> repDict = new ExtendedDictionary<object, uint>(equalityComparer);
			// The first element gets bit 1, the next 2, then 4, so three values map to 1, 2 and 4,
			// and the set {first, third} is 5. From the 33rd value on, bit has overflowed to 0 and
			// those elements cannot be represented.
			uint bit = 1u;
			foreach (object item in values)
			{
				repDict[item] = bit;
				bit *= 2;
			}
			SimpleSetType simpleSetType = new SimpleSetType(elementType, delegate(object set, object elem)
			{
				// Add ORs the new bits in, and remove clears them with AND NOT: {1, 4} = 5 minus
				// element 4 gives 1.
				return ((uint)set & repDict[elem]) != 0;
			}, (object set, IList elems) => (uint)set | GetUIntRepresentation(elems, repDict.Apply), (object set, IList elems) => (uint)set & ~GetUIntRepresentation(elems, repDict.Apply), (object set) => GetUIntElements((uint)set, values))
			{
				CreateFunctor = delegate(ref object obj, IList list)
				{
					try
					{
						// Any exception while looking up a list element makes creation fail and
						// return false.
						obj = GetUIntRepresentation(list, repDict.Apply);
					}
					catch
					{
						return false;
					}
					return true;
				}
			};
			// Only a boxed uint counts; other integer types do not.
			simpleSetType.IsValueFunctor = (object o) => o != null && o.GetType() == typeof(uint);
			simpleSetType.ValueToStringFunctor = simpleSetType.GetDefaultValueToString(", ");
			simpleSetType.FromArbitraryValueFunctor = delegate(object o)
			{
				uint result;
				// Parses the value's text as uint: "5" gives (true, 5u); text that does not parse
				// gives (false, original value).
				return (!uint.TryParse(o.ToString(), out result)) ? new Pair<bool, object>(first: false, o) : new Pair<bool, object>(first: true, result);
			};
			return simpleSetType;
		}

		public void SetSetTypeIsOrderDependent(bool b)
		{
			m_IsOrderDependent = b;
		}

		public void SetSetTypeSupportsMultipleOccurrences(bool b)
		{
			m_SupportsMultipleOccurrences = b;
		}

		/// <summary>
		/// Leaves every functor and the element type null, so each must be assigned before the
		/// matching operation is used.
		/// </summary>
		public SimpleSetType()
			: this(null, null, null, null, null)
		{
		}

		public SimpleSetType(IType elemType, Functor<object, object, bool> inSetFunctor, Functor<object, IList, object> addFunctor, Functor<object, IList, object> removeFunctor, Functor<object, IEnumerable<object>> elemsFunctor)
		{
			m_ElementType = elemType;
			m_IsInSetFunctor = inSetFunctor;
			m_AddElemsFunctor = addFunctor;
			m_RemoveElemsFunctor = removeFunctor;
			m_ElemsFunctor = elemsFunctor;
		}

		public override bool IsSetType => true;

		public override bool SetTypeIsOrderDependent => m_IsOrderDependent;

		public override bool SetTypeSupportsMultipleOccurrences => m_SupportsMultipleOccurrences;

		public override IType SetTypeElementType => m_ElementType;

		public override bool SetTypeElementIsInSet(object v, object elem)
		{
			return m_IsInSetFunctor(v, elem);
		}

		public override object SetTypeAddElements(object v, IList elems)
		{
			// Without its own add functor, adding goes through the combined operation with no
			// elements to remove.
			return (m_AddElemsFunctor != null) ? m_AddElemsFunctor(v, elems) : SetTypeAddRemoveElements(v, elems, null);
		}

		public override object SetTypeRemoveElements(object v, IList elems)
		{
			return (m_RemoveElemsFunctor != null) ? m_RemoveElemsFunctor(v, elems) : SetTypeAddRemoveElements(v, null, elems);
		}

		public override IEnumerable<object> SetTypeElements(object v)
		{
			return m_ElemsFunctor(v);
		}

		public override object SetTypeAddRemoveElements(object v, IList addElems, IList removeElems)
		{
			// Precedence is the explicit combined functor, then remove followed by add, then the
			// base. Removing first means an element in both lists ends up present: {a} with add
			// [b] and remove [b] gives {a}, then {a, b}.
			return (AddRemoveElemsFunctor != null) ? AddRemoveElemsFunctor(v, addElems, removeElems) : ((m_AddElemsFunctor != null && m_RemoveElemsFunctor != null) ? m_AddElemsFunctor(m_RemoveElemsFunctor(v, removeElems), addElems) : base.SetTypeAddRemoveElements(v, addElems, removeElems));
		}

		public override bool SetTypeCreate(ref object v, IList elems)
		{
			// Without a CreateFunctor this returns false and leaves v as it was.
			return CreateFunctor?.Invoke(ref v, elems) ?? false;
		}

		public Functor<string, object> GetDefaultStringToValue(Functor<object> creator, VoidFunctor<object, object> adder, params string[] separators)
		{
			// StringSplitOptions.None keeps empty pieces, so "a" + sep + sep + "b" yields "a", "",
			// "b", and the empty piece is still passed to the element type's parser.
			Functor<string, IEnumerable<string>> splitter = (string s) => from s1 in s.Split(separators, StringSplitOptions.None)
				select s1.Trim();
			return GetDefaultStringToValue(creator, adder, splitter);
		}

		public Functor<string, object> GetDefaultStringToValue(Functor<object> creator, VoidFunctor<object, object> adder, Functor<string, IEnumerable<string>> splitter)
		{
			// creator runs once per call, so each parse fills a fresh container, and the element
			// type is read when the functor runs, not when it is built.
			return delegate(string s)
			{
				IType type = SetTypeElementType;
				object obj = creator();
				// An empty set is written as empty text, which holds no element to parse.
				foreach (string item in (s.Trim().Length == 0) ? new string[0] : splitter(s))
				{
					object value = type.StringToValue(item);
					adder(obj, value);
				}
				return obj;
			};
		}

		public Functor<object, string> GetDefaultValueToString(string separator)
		{
			return delegate(object v)
			{
				// FromArbitraryValue may replace v with a converted value before its elements are
				// listed.
				if (!FromArbitraryValue(ref v))
				{
					return "Not a value";
				}
				IType type = SetTypeElementType;
				// With no element type, elements are written with ToString and nulls as "NULL".
				Functor<object, string> functor = ((type != null) ? new Functor<object, string>(type.ValueToString) : ((Functor<object, string>)((object v1) => (v1 == null) ? "NULL" : v1.ToString())));
				StringBuilder stringBuilder = new StringBuilder();
				bool isFirst = true;
				// A null set gives empty text, and the separator goes only between items, so two
				// elements give "x" + separator + "y".
				if (v != null)
				{
					foreach (object item in SetTypeElements(v))
					{
						if (isFirst)
						{
							isFirst = false;
						}
						else
						{
							stringBuilder.Append(separator);
						}
						stringBuilder.Append(functor(item));
					}
				}
				return stringBuilder.ToString();
			};
		}

		public Functor<object, T> GetDefaultConverter<T>() where T : class
		{
			// A null stays null and a T is returned as the same instance; anything else is turned
			// to text and parsed again, giving null if the result is not a T.
			return (object v) => (v == null) ? null : ((v as T) ?? (StringToValue(v.ToString()) as T));
		}
	}
}
