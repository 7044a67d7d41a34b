using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Holds the comparer factory for IGenericObject equality.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class GenericObjectServicePoint
    {
        /// <summary>
        /// Makes an IQualityComparer from a property name and a collection of additional args.
        /// </summary>
        public static IEqualityComparer<T> GetEqualityComparer<T>(string equalName, System.Collections.IList addArgs)
        {
            // Each call makes a new comparer; the name and arguments are stored by reference.
            return new MyEqualityComparer<T>(equalName, addArgs);
        }
        
        private class MyEqualityComparer<T> : EqualityComparer<T>
        {
            private string m_EqualName;
            private System.Collections.IList m_AddArgs;
            
            public MyEqualityComparer(string equalName, System.Collections.IList addArgs)
            {
                m_EqualName = equalName;
                m_AddArgs = addArgs;
            }

            public override bool Equals(T x, T y)
            {
                IGenericObject a = x as IGenericObject;
                IGenericObject b = y as IGenericObject;
                // Falls back to default object equality if either side is not an IGenericObject.
                if (a == null || b == null)
                    return object.Equals(x, y);
                // Compared by value with object.Equals on the equality objects.
                return object.Equals(a.GetEqualityObject1(m_EqualName, m_AddArgs), b.GetEqualityObject1(m_EqualName, m_AddArgs));
            }

            public override int GetHashCode(T obj)
            {
                // Every null maps to the constant 11.
                if (obj == null)
                    return 11;

                IGenericObject a = obj as IGenericObject;
                // Objects that are not IGenericObject fall back to their own hash code.
                if (a == null)
                    return obj.GetHashCode();
                else
                    return a.GetEqualityObject1(m_EqualName, m_AddArgs).GetHashCode();
            }
        }
    }

    /// <summary>
    /// Event to indicate changnes to a generic object
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class GenericObjectChangedEventArgs
    {
        /// <summary>
        /// Properties that have changed
        /// </summary>
        public abstract IFunction<string, bool> PropertyChanged { get; }

        /// <summary>
        /// Hierarchical properties that have changed
        /// </summary>
        public abstract IFunction<string, bool> HierarchyChanged { get; }
    }
}
