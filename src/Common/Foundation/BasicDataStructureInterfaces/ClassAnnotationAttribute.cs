/*
 * Marks a class with an id plus named values and lets two such attributes decide, through
 * Attribute.Match, whether they correspond. Named values are supplied as a flat key/value array;
 * match requirements are set separately. Two attributes match only if their ids are equal and each
 * side's match requirements are met by the other side's named values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// AllowMultiple lets one class carry several annotations with different ids or values.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple=true)]
    [ComVisible(false)]
    public class ClassAnnotationAttribute : Attribute
    {
        #region Fields

        private readonly string attrId;
        /// <summary>
        /// The values another attribute's match requirements are checked against.
        /// </summary>
        private Dictionary<string, object> namedArgs;
        
        /// <summary>
        /// Required name/value pairs; empty by default, so an attribute with no requirements places
        /// no condition on the other side.
        /// </summary>
        private List<Pair<string,object>>  matchArgs;

        #endregion

        #region Constructors
        public ClassAnnotationAttribute(string attrId)
        {
            this.attrId = attrId;
            namedArgs = new Dictionary<string, object>();
            matchArgs = new List<Pair<string, object>>();
        }
        #endregion

        #region Properties
        public string Id
        {
            get
            {
                return attrId;
            }
        }
        /// <summary>
        /// Exposed as a flat array, alternating name and value, which suits attribute usage where
        /// only array-typed named arguments are allowed.
        /// </summary>
        public object[] NamedArguments
        {
            get
            {
                // Flattens in the dictionary's enumeration order, so {a:1, b:2} reads back as
                // ["a",1,"b",2], with order not guaranteed.
                return namedArgs.SelectMany(p => new[] { p.Key, p.Value }).ToArray();
            }
            set
            {
                namedArgs.Clear();
                if (null == value)
                {
                    return;
                }
                // Reads pairs; the bound Length - 1 drops an odd trailing item. {"a",1,"b"} sets
                // only a=1; a pair whose key is not a string is skipped, and a repeated key keeps
                // its last value.
                for(int i = 0; i < value.Length - 1; i += 2)
                {
                    if (value[i] is string)
                    {
                        namedArgs[(string)value[i]] = value[i + 1];
                    }
                }
            }
        }

        #endregion


        #region Methods
        /// <summary>
        /// Replaces any earlier requirements rather than adding to them.
        /// </summary>
        public void SetMatchArguments(params Pair<string, object> [] matchInfo)
        {
            matchArgs = new List<Pair<string, object>>(matchInfo);
        }

        public override bool Match(object obj)
        {
            ClassAnnotationAttribute attrB = obj as ClassAnnotationAttribute;
            if (null == attrB)
            {
                return false;
            }

            if (attrB.attrId != attrId)
            {
                return false;
            }

            // Checked both ways, so the result is symmetric: A matches B exactly when B matches A.
            return Match(this, attrB) && Match(attrB, this);
        }

        /// <summary>
        /// Fails on the first required name that is missing from second's named values or whose
        /// value differs.
        /// </summary>
        static bool Match(ClassAnnotationAttribute first, ClassAnnotationAttribute second)
        {
            foreach(Pair<string, object> matchItem in first.matchArgs)
            {
                object secondValue;
                if (!second.namedArgs.TryGetValue(matchItem.First, out secondValue))
                {
                    return false;
                }
                // The static object.Equals, so two nulls are equal and boxed values compare by
                // value.
                if (!Equals(matchItem.Second, secondValue))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
