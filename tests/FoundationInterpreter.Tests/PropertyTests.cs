/*
 * Exercises the property types: getters keyed by an element, Changed events when inputs change,
 * cache invalidation, asynchronous caching, reference-counted disposal, DataTable-backed
 * properties, PropertyManager category forests, runtime-built property objects, and a few set-,
 * forest- and licence-driven pieces. Source builds a SimpleProperty that reads a shared dictionary
 * on every call. Tests change the dictionary, then call Changed to raise the source's event by
 * hand. Dependent properties react to that event, not to the dictionary write, as
 * CacheIsInvalidatedOnChange shows by still reading the old value in between.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.CodeGeneration;
using torneTec.Common.Foundation.FundamentalTypes;
using Xunit;

namespace FoundationInterpreter.Tests
{
    public class PropertyTests
    {
        /// <summary>
        /// The getter reads d[t] when called, so a missing key throws KeyNotFoundException. onRead
        /// runs before each read, which lets tests count reads or add delay.
        /// </summary>
        private static SimpleProperty<int, int> Source(Dictionary<int, int> d, Action onRead = null)
        {
            var p = new SimpleProperty<int, int>();
            p.SetGetterFunction(t => { onRead?.Invoke(); return d[t]; });
            return p;
        }

        /// <summary>
        /// Only works for properties derived from PropertyBase. It raises Changed with null
        /// arguments, and the dependents here treat that as a change of their input.
        /// </summary>
        private static void Changed<T, R>(IProperty<T, R> p)
        {
            ((PropertyBase<T, R>)p).RaiseEvent((PropertyChangedEventArgs<T, R>)null);
        }

        [Fact]
        public void PropertiesComputeAndRaiseChangedWhenInputsChange()
        {
            // Key 1 maps to 0 and key 2 to 20. The expected strings below are traced from these
            // values.
            var d = new Dictionary<int, int> { { 1, 0 }, { 2, 20 } };
            var src = Source(d);
            var concat = new ConcatProperties<int, int, string>();
            concat.SetInnerProperty(src);
            concat.SetOuterFunction(m => "#" + m);
            var tuple = new NTupleProperty<int, int, NTuple<int>>(new IProperty<int, int>[] { src, src });
            var format = new FormatProperty<int, int, string>("v={0}");
            format.AddProperty(src);
            var set = new Set<int>();
            // Node 1 is the only top node. Its single child is 2, which has no children.
            var forest = new FunctorBasedForest<int>(() => new[] { 1 }) { ChildNodesFunctor = t => t == 1 ? new[] { 2 } : new int[0] };
            // Every property is converted to IProperty<int, object>, so one dictionary, one
            // handler loop and one value function cover all eight.
            var props = new Dictionary<string, IProperty<int, object>>
            {
                { "decorated", PropertyCreator.ConvertProperty(new DecoratorProperty<int, int>(src)) },
                { "cache", PropertyCreator.ConvertProperty(CacheProperty<int, int>.Create(src)) },
                { "dispatch", PropertyCreator.ConvertProperty(new DispatchProperty<int, int>(t => src)) },
                { "concat", PropertyCreator.ConvertProperty(concat) },
                { "tuple", PropertyCreator.ConvertProperty(tuple) },
                { "format", PropertyCreator.ConvertProperty(format) },
                { "inSet", PropertyCreator.ConvertProperty(new SetBasedProperty<int, string>(set, "in", "out")) },
                { "inherit", PropertyCreator.ConvertProperty(new InheritProperty<int, int, int>(src, (t, m) => m != 0, forest, (t, m) => m, (t, m) => -1, null)) },
            };
            var raised = new List<string>();
            foreach (var p in props)
            {
                // The key is copied to a local so each handler records its own property's name.
                string name = p.Key;
                p.Value.Changed += (s, e) => raised.Add(name);
            }
            // Reads a property at t through its converted getter and formats the result with
            // Convert.ToString.
            Func<string, int, string> value = (name, t) => Convert.ToString(props[name].GetterFunction.Apply(t));

            // At key 1: cache stores 0, concat gives "#0", format gives "v=0", and inSet gives
            // "out" for the empty set. inherit's own value 0 fails m != 0, so the 20 it returns is
            // node 2's value, reached through the forest.
            Assert.Equal(new[] { "20", "0", "20", "#0", "20,20", "v=0", "out", "20" },
                new[] { value("decorated", 2), value("cache", 1), value("dispatch", 2), value("concat", 1),
                    string.Join(",", ((NTuple<int>)props["tuple"].GetterFunction.Apply(2)).ValueList), value("format", 1), value("inSet", 1), value("inherit", 1) });

            // The write alone is silent. Changed(src) announces it, and adding 1 inside a
            // transaction gives the set-based property a change of its own.
            d[1] = 11;
            Changed(src);
            set.BeginTransaction(false);
            set.Add(1);
            set.EndTransaction();
            // Distinct allows a property to raise more than once. Every one of the eight must have
            // raised at least once.
            Assert.Equal(props.Keys.OrderBy(k => k), raised.Distinct().OrderBy(k => k));
            // The cache now gives 11, so it was invalidated. inherit gives 11 because its own
            // value passes the non-zero test.
            Assert.Equal(new[] { "11", "#11", "v=11", "in", "11" },
                new[] { value("cache", 1), value("concat", 1), value("format", 1), value("inSet", 1), value("inherit", 1) });
        }

        [Fact]
        public void PropertiesPropertyWithoutCacheSubscribesItsForestAndPropertyOnce()
        {
            var forest = new FunctorBasedForest<int>(() => new[] { 1 }) { ChildNodesFunctor = t => t == 1 ? new[] { 2 } : new int[0] };
            var src = Source(new Dictionary<int, int> { { 2, 20 } });
            // Built with a forest functor and a property functor and no cache. Every entity maps
            // to the same forest and source.
            var prop = PropertyCreator.GetPropertiesProperty2<int, int, int>(null, t => t, null, null, t => forest, t => src, null, null, null);
            int raised = 0;
            prop.Changed += (s, e) => raised++;
            // The first read sets up the subscriptions that the events below travel through.
            Assert.Single(prop.GetterFunction.Apply(1));
            forest.ChangedWrapper.RaiseEvent(forest, null);
            Changed(src);
            // once is the event count a single set of subscriptions yields for the two raises.
            int once = raised;
            prop.GetterFunction.Apply(1);
            prop.GetterFunction.Apply(1);
            raised = 0;
            forest.ChangedWrapper.RaiseEvent(forest, null);
            Changed(src);
            // An unchanged count shows that the two extra reads added no duplicate subscriptions.
            Assert.Equal(once, raised);
        }

        [Fact]
        public void AsyncCacheGivesPreliminaryThenComputedValue()
        {
            var d = new Dictionary<int, int> { { 1, 10 } };
            // Each source read sleeps 200 ms. Until a result is ready, the preliminary functor
            // supplies -1.
            var acp = new AsyncCacheProperty<int, int>(Source(d, () => System.Threading.Thread.Sleep(200)), t => -1, null);
            // The first read returns the preliminary -1 at once instead of blocking for the
            // computed 10.
            Assert.Equal(-1, acp.GetterFunction.Apply(1));
            var sw = Stopwatch.StartNew();
            // Polls until no result is outstanding, capped at 5 s, so a stuck computation fails
            // the next assert rather than hanging the test.
            while (acp.OutstandingResults > 0 && sw.ElapsedMilliseconds < 5000)
            {
                System.Threading.Thread.Sleep(10);
            }
            Assert.Equal(10, acp.GetterFunction.Apply(1));
        }

        [Fact]
        public void CacheIsInvalidatedOnChange()
        {
            // Trace: the first Apply reads the source (reads=1) and the second is served from the
            // cache. The write to 2 goes unnoticed until Changed. The next Apply then reads again,
            // giving 2 and reads=2.
            var d = new Dictionary<int, int> { { 1, 1 } };
            int reads = 0;
            var src = Source(d, () => reads++);
            var cache = CacheProperty<int, int>.Create(src);
            Assert.Equal(1, cache.GetterFunction.Apply(1));
            Assert.Equal(1, cache.GetterFunction.Apply(1));
            Assert.Equal(1, reads);
            d[1] = 2;
            Assert.Equal(1, cache.GetterFunction.Apply(1));
            Changed(src);
            Assert.Equal(2, cache.GetterFunction.Apply(1));
            Assert.Equal(2, reads);
        }

        [Fact]
        public void PropertyBasedReadSetHoldsTheElementsWithTheValue()
        {
            // Membership means the property value equals 20: key 2 has 20 and is in, while key 1
            // has 0 and is out.
            var set = new torneTec.Common.Foundation.BasicDataStructures.ReadSet.PropertyBasedReadSet<int, int>(Source(new Dictionary<int, int> { { 1, 0 }, { 2, 20 } }), 20);
            Assert.True(set.IsIn(2));
            Assert.False(set.IsIn(1));
        }

        [Fact]
        public void PropertyHeldByAnotherIsDisposedWithTheLastReference()
        {
            var src = Source(new Dictionary<int, int>());
            bool disposed = false;
            src.DisposeEvent += (s, e) => disposed = true;
            // The cache holds a reference to src, so disposing the cache does not dispose src. One
            // more decrement releases the remaining reference and raises DisposeEvent.
            var cache = new CacheProperty<int, int>(src);
            cache.Dispose();
            Assert.False(disposed);
            DisposableBase.DecrementRefCounter(src);
            Assert.True(disposed);
        }

        [Fact]
        public void DataColumnPropertyReadsWritesAndReportsChanges()
        {
            var table = new DataTable();
            var column = table.Columns.Add("N", typeof(int));
            DataRow row = table.Rows.Add(5);
            var p = new DataColumnProperty<DataRow, int>(column);
            int changes = 0;
            p.Changed += (s, e) => changes++;
            Assert.Equal(5, p.GetterFunction.Apply(row));
            // The setter returns true, writes 6 into the row and raises Changed at least once.
            Assert.True(p.SetterFunction.Apply(new Pair<DataRow, int>(row, 6)));
            Assert.Equal(6, (int)row["N"]);
            Assert.True(changes > 0);

            // The table joins a DataSet because CountingAdapter.Update reads the changes from the
            // DataSet it receives.
            new DataSet().Tables.Add(table);
            var adapter = new CountingAdapter();
            p.SetCommitDataSetImmediately(adapter);
            p.SetterFunction.Apply(new Pair<DataRow, int>(row, 7));
            // In commit-immediately mode, ending the write transaction calls Update once with the
            // one modified row. The row is Unchanged afterwards, so its changes were accepted.
            p.EndWriteTransaction(p.BeginWriteTransaction());
            Assert.Equal(1, adapter.Modified);
            Assert.Equal(DataRowState.Unchanged, row.RowState);
        }

        /// <summary>
        /// Records the number of changed rows in the first table, or 0 when GetChanges returns
        /// null.
        /// </summary>
        private class CountingAdapter : System.Data.Common.DataAdapter
        {
            public int Modified;
            public override int Update(DataSet ds) => Modified = ds.GetChanges()?.Tables[0].Rows.Count ?? 0;
        }

        [Fact]
        public void PropertyManagerBuildsCategoryForestPerEntity()
        {
            // Entities are classified by runtime type, so "abc" maps to typeof(string) and 1 to
            // typeof(int).
            var pm = new PropertyManager<object>(o => o.GetType(), null);
            var length = new SimpleProperty<object, object>();
            length.SetGetterFunction(o => ((string)o).Length);
            pm.AddCategory("General");
            pm.SetPropertyCategory(length, "General");
            pm.SetTypeProperty(length, typeof(string), "Main");

            // Apply builds the forest for context "Main": categories as top nodes and their
            // properties as children.
            IForest<IProperty<object, object>> forest = pm.Apply("Main", "abc");
            var category = Assert.Single(forest.TopNodes);
            Assert.Equal(new[] { length }, forest.Children(category));
            Assert.Equal(new[] { length }, pm.GetRelevantProperties("Main", "abc"));
            // int has no property registered in "Main", so the list is empty.
            Assert.Empty(pm.GetRelevantProperties("Main", 1));
        }

        [Fact]
        public void PropertyManagerFollowsSuperTypesAndClears()
        {
            // The type functor is the identity, so the strings passed to Apply serve as type
            // names.
            var pm = new PropertyManager<object>(o => o, null);
            var length = new SimpleProperty<object, object>();
            var other = new SimpleProperty<object, object>();
            pm.AddCategory("General");
            pm.AddCategory("Moved");
            pm.SetPropertyCategory(length, "General");
            pm.SetPropertyCategory(other, "General");
            pm.SetTypeProperty(length, "Base", "Main");
            pm.SetTypeProperty(other, "Other", "Main");
            // These two calls make Sub and Base supertypes of each other, and Apply below still
            // returns a forest.
            pm.AddSuperType("Sub", "Base");
            pm.AddSuperType("Base", "Sub");
            // The returned proxy puts length under "Moved" for Base only, and the proxy is then
            // registered for Base in "Main".
            var proxy = pm.SetPropertyCategoryForType(length, "Moved", "Base");
            pm.SetTypeProperty(proxy, "Base", "Main");

            // Sub reaches Base's properties through the supertype link. Only the proxy appears,
            // under "Moved". other, registered for the unrelated type "Other", is absent.
            IForest<IProperty<object, object>> forest = pm.Apply("Main", "Sub");
            var category = Assert.Single(forest.TopNodes);
            Assert.Equal("Moved", category.AdditionalInformation("Caption"));
            Assert.Equal(new[] { proxy }, forest.Children(category));

            int dynamicReads = 0;
            var dynamic = new SimpleProperty<object, IEnumerable<Pair<string, IProperty<object, object>>>>();
            dynamic.SetGetterFunction(o => { dynamicReads++; return null; });
            pm.AddDynamicPropertiesProperty("Main", null, dynamic);
            // ClearPropertyManager runs through the manager's own interpreter. Afterwards, Apply
            // never reads the dynamic property and Base is no longer registered.
            pm.GetDefaultInterpreter().InterpretXMLString("<ClearPropertyManager/>");
            pm.Apply("Main", "Sub");
            Assert.Equal(0, dynamicReads);
            Assert.False(pm.IsRegisteredType("Base"));
        }

        [Fact]
        public void PropertyObjectFactoryBuildsTypeOverGettersAndSetters()
        {
            IPropertyObjectFactory factory = PropertyObjectFactory.Create();
            factory.SupportPropertyNotifyChanged = true;
            IPropertyBuilder builder = factory.CreateBuilder("H2Person" + Guid.NewGuid().ToString("N"));
            builder.AddGetterSetterProperty("Name", typeof(string));
            string stored = "a";
            // Getter and setter close over the local stored, so writes through the generated type
            // land in it.
            builder.Properties["Name"] = new PropertyValue(o => stored, (o, v) => stored = (string)v);
            builder.AddGetterSetterProperty("When", typeof(DateTime));
            DateTime when = DateTime.MinValue;
            builder.Properties["When"] = new PropertyValue(o => when, (o, v) => when = (DateTime)v);
            IPropertyObject obj = builder.CreateInstance();

            var changed = new List<string>();
            ((INotifyPropertyChanged)obj).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var pi = obj.GetType().GetProperty("Name");
            Assert.Equal("a", pi.GetValue(obj, null));
            pi.SetValue(obj, "b", null);
            Assert.Equal("b", stored);
            var whenProperty = obj.GetType().GetProperty("When");
            whenProperty.SetValue(obj, new DateTime(2020, 1, 2), null);
            // Setting the same value twice yields a single "When" entry, so changed holds "Name"
            // and "When" once each.
            whenProperty.SetValue(obj, new DateTime(2020, 1, 2), null);
            Assert.Equal(new DateTime(2020, 1, 2), when);
            Assert.Equal(new[] { "Name", "When" }, changed);
            // The builder and the instance share one Properties object.
            Assert.Same(builder.Properties, obj.Properties);
        }

        [Fact]
        public void SetForestAndLicenceBasedPropertiesAndActionsFollowTheirInputs()
        {
            var set = new Set<int>();
            var inSet = new ExtendedSetBasedProperty<int, int, string>(t => t, set, "in", "out");
            int raised = 0;
            inSet.Changed += (s, e) => raised++;
            set.BeginTransaction(false);
            set.Add(1);
            set.EndTransaction();
            Assert.True(raised > 0);

            var action = new torneTec.Common.Foundation.BasicDataStructures.Action.SimpleAction("Run", "Tests") { DoOpFunctor = env => null };
            // The functor is static, so it is reset in finally. With it answering false, CanDoOp
            // is false although DoOpFunctor is set.
            torneTec.Common.Foundation.BasicDataStructures.Action.SimpleAction.LicenseCurrentlyAvailableFunctor = (a, env) => false;
            try
            {
                Assert.False(action.CanDoOp(null));
            }
            finally
            {
                torneTec.Common.Foundation.BasicDataStructures.Action.SimpleAction.LicenseCurrentlyAvailableFunctor = null;
            }

            var sI = InterpreterTests.Create(new List<string>());
            torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.PropertyCommands.AddCommands<object, object>(sI, n => n);
            // The forest has top node "a" with children "b" and "c". The script reads it through
            // the Variable named forest.
            sI.CreateVariable("forest", new FunctorBasedForest<object>(() => new object[] { "a" }) { ChildNodesFunctor = t => (string)t == "a" ? new object[] { "b", "c" } : new object[0] });
            // FromEnumerableFunctor='First' picks the first child, so "a" maps to "b".
            var first = (IProperty<object, object>)sI.InterpretXMLString("<CreateForestProperty FromEnumerableFunctor='First'><Variable Role='Forest' VariableName='forest'/></CreateForestProperty>");
            Assert.Equal("b", first.GetterFunction.Apply("a"));
        }
    }
}
