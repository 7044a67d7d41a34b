/*
 * Exercises the value-type layer through xUnit facts: simple, range, set, translation, flag-enum
 * and vector types are obtained from the service point or the generic helper factories. Each type
 * is then checked for parsing, validity, formatting and set edits. The constructor runs the basic
 * initialization before every fact, since all of them read shared type objects such as the int and
 * float types. One fact changes the shared float type's unit and restores it in a finally block,
 * so other facts see it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using Xunit;

namespace Foundation.Tests
{
    public class TypeTests
    {
        [Flags]
        public enum F { A = 1, B = 2, AB = 3, C = 4 }

        [Flags]
        public enum G : byte { X = 1, Y = 2 }

        /// <summary>
        /// Returns a fresh set type over the three fixed choices a, b and c, each shown by its own
        /// text. Two facts parse against this same choice list.
        /// </summary>
        static ISetType<string, string> Choices()
        {
            return ValueTypeHelperFoundation.Set.Create<string>(o => new[] { "a", "b", "c" }, s => s, null, 0, false);
        }

        public TypeTests()
        {
            // xUnit builds a new instance for each fact, so initialization runs before every test;
            // the type lookups below depend on it.
            Initialization.BasicInitialization();
        }

        [Fact]
        public void SimpleTypeParsesChecksFormatsConverts()
        {
            IType intType = ITypeServicePoint.intType;
            // TypeForType must return the very object held in the intType field, not an equal
            // copy.
            Assert.Same(intType, ITypeServicePoint.TypeForType(typeof(int)));
            Assert.Equal(42, intType.StringToValue("42"));
            Assert.True(intType.IsValue(42));
            // IsValue checks the runtime type, so the string "42" is rejected even though it would
            // parse.
            Assert.False(intType.IsValue("42"));
            object v;
            Assert.False(intType.TryStringToValue("x", out v));
            Assert.Equal("7", intType.ValueToString(7));
            object arbitrary = "13";
            // FromArbitraryValue converts in place through the ref argument and reports success;
            // the string 13 becomes the boxed int 13.
            Assert.True(intType.FromArbitraryValue(ref arbitrary));
            Assert.Equal(13, arbitrary);
        }

        [Fact]
        public void RangeBoundsInclusiveAndExclusive()
        {
            // Each bound is followed by its inclusive flag: 0 is included and 10 is excluded, so
            // the valid ints are 0 through 9, as the four checks probe at both edges.
            IType range = ITypeServicePoint.RestrictRangeType(ITypeServicePoint.intType, 0, true, 10, false);
            Assert.True(range.IsValue(0));
            Assert.True(range.IsValue(9));
            Assert.False(range.IsValue(10));
            Assert.False(range.IsValue(-1));
            // The flags are reversed here: 0 is excluded and 10 is included. RateIsValue gives 0.0
            // for a rejected value and a positive rating for an accepted one.
            IRangeType<object, int> generic = ValueTypeHelperFoundation.Range.Create<object, int>(o => 0, false, o => 10, true, "m");
            Assert.Equal(0.0, generic.RateIsValue(null, 0));
            Assert.True(generic.RateIsValue(null, 10) > 0);
            Assert.True(generic.RateIsValue(null, 5) > 0);
            Assert.Equal(0.0, generic.RateIsValue(null, 11));
            // Adapt turns the generic range into a non-generic IType that keeps the same exclusive
            // 0 and inclusive 10.
            IType adapted = ((IAdaptableType<object>)generic).Adapt();
            Assert.True(adapted.IsRangeType);
            Assert.False(adapted.IsValue(0));
            Assert.True(adapted.IsValue(10));
        }

        [Fact]
        public void SetTypeOfChoices()
        {
            ISetType<string, string> set = Choices();
            IEnumerable<string> v;
            // Formats a,c to text and parses it straight back; the result is a set with no fixed
            // order, hence the sort before comparing.
            Assert.True(set.TryStringToValue("x", set.ValueToString("x", new[] { "a", "c" }, null, null), out v, null, null));
            Assert.Equal(new[] { "a", "c" }, v.OrderBy(s => s).ToArray());
            v = set.AddElements("x", v, new[] { "b" });
            v = set.RemoveElements("x", v, new[] { "a" });
            Assert.Equal(new[] { "b", "c" }, v.OrderBy(s => s).ToArray());
            IEqualityComparer<IEnumerable<string>> comparer = set.EqualityComparer("x");
            // Set equality ignores duplicates and order, so a,a,b equals b,a, and the hash codes
            // must agree.
            Assert.True(comparer.Equals(new[] { "a", "a", "b" }, new[] { "b", "a" }));
            Assert.Equal(comparer.GetHashCode(new[] { "a", "a", "b" }), comparer.GetHashCode(new[] { "b", "a" }));
        }

        [Fact]
        public void ValueTypesRoundTripThroughText()
        {
            IType ints = SimpleSetType.Create1(ITypeServicePoint.intType);
            var set = new Set<object>();
            set.Add(1); set.Add(2);
            string text = ints.ValueToString(set);
            // The round trip is compared as text: the parsed set must format exactly as the
            // original did.
            Assert.Equal(text, ints.ValueToString(ints.StringToValue(text)));
            Assert.Equal("", ints.ValueToString(ints.StringToValue(ints.ValueToString(new Set<object>()))));
            IType words = SimpleTranslationType.Create(ITypeServicePoint.intType, new Dictionary<object, string[]> { { 1, new[] { "one", "eins" } }, { 2, new[] { "two" } } });
            Assert.Equal(1, words.StringToValue("eins"));
            object v;
            Assert.False(words.TryStringToValue("three", out v));
            IEnumerable<string> choices;
            // The single unknown choice zzz makes the whole text fail to parse, even though a is
            // valid.
            Assert.False(Choices().TryStringToValue("x", "a; zzz", out choices, null, null));
            IType flags = ITypeServicePoint.TypeForType(typeof(F));
            Assert.Equal("A", flags.ValueToString(F.A));
            object created = null;
            // created starts as null and receives the combined flag value A|C, which has no named
            // member but is still a valid value.
            Assert.True(flags.SetTypeCreate(ref created, new List<object> { F.A, F.C }));
            Assert.Equal(F.A | F.C, created);
            Assert.True(flags.IsValue(created));
            Assert.Equal(F.A, flags.SetTypeRemoveElements(created, new List<object> { F.C }));
            Assert.Equal("X,Y", ITypeServicePoint.TypeForType(typeof(G)).ValueToString(G.X | G.Y));
            IType bits = SimpleSetType.CreateUIntBasedSetType(ITypeServicePoint.RestrictType(ITypeServicePoint.intType, new object[] { 1, 2 }));
            // created is reused from the flag checks and replaced; the duplicate 1 collapses into
            // one element, formatted as 1.
            Assert.True(bits.SetTypeCreate(ref created, new List<object> { 1, 1 }));
            Assert.Equal("1", bits.ValueToString(created));
            Assert.Equal("1", bits.ValueToString(bits.SetTypeAddElements(0u, new List<object> { 1, 1 })));
            // Removing from a null set of the IEnumerable-based type yields an empty enumerable
            // rather than null.
            Assert.Empty((IEnumerable<int>)SimpleSetType.CreateIEnumerableBasedSetType<int>(ITypeServicePoint.intType).SetTypeRemoveElements(null, new List<object> { 1 }));
        }

        [Fact]
        public void FloatRegexTakesOptionalUnit()
        {
            // Every fact shares this float type, so the unit set here is cleared in finally.
            SimpleType floatType = (SimpleType)ITypeServicePoint.floatType;
            floatType.Unit = "kg";
            try
            {
                // Whole-match values are compared, showing that the regex takes the number with
                // its unit or the bare number without cutting either short.
                System.Text.RegularExpressions.Regex re = floatType.GetStringRepresentationRegex("Automation", null);
                Assert.Equal("1.5 kg", re.Match("1.5 kg").Value);
                Assert.Equal("2", re.Match("2").Value);
            }
            finally
            {
                floatType.Unit = null;
            }
        }

        [Fact]
        public void VectorTypeOfInts()
        {
            IType<object, int> element = ITypeServicePoint.intType.ToGeneric<object, int>();
            IVectorType<object, int> vector = ValueTypeHelperFoundation.Vector.Create<object, int>(element, o => 2);
            int min, max;
            vector.CountRange(null, out min, out max);
            Assert.Equal(2, max);
            string text = vector.ValueToString(null, new[] { 3, 4 }, null, null);
            IEnumerable<int> v;
            Assert.True(vector.TryStringToValue(null, text, out v, null, null));
            Assert.Equal(new[] { 3, 4 }, v.ToArray());
            Assert.True(vector.RateIsValue(null, new[] { 3, 4 }) > 0);
            // A one-element vector falls short of the fixed length 2, so its rating is 0.0.
            Assert.Equal(0.0, vector.RateIsValue(null, new[] { 3 }));
        }
    }
}
