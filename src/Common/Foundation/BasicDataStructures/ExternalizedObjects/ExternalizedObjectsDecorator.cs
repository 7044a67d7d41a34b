/*
 * Adapts a property service for objects of type R so that it can be used for objects of type T.
 * Each override casts the incoming T to R through object, then forwards the call with the same
 * name and extra argument list to the wrapped service and returns its result unchanged. Property
 * calls work for any T value that can be cast to R. Child and equality calls work only when T and
 * R are the same type, because their arguments and results are sequences or comparers of the
 * element type; for other types they throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ExternalizedObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExternalizedObjectsDecorator<T,R> : ExternalizedObjectsBase<T>
    {
        #region Private fields
        /// <summary>
        /// Set once by the constructor; every override forwards its call to this service.
        /// </summary>
        private IExternalizedObjects<R> decorated;
        #endregion

        #region Private methods
        /// <summary>
        /// Boxing through object makes the generic cast legal; a T value that is not an R throws
        /// InvalidCastException, and a null reference stays null when R is a reference type.
        /// </summary>
        private R Convert(T t)
        {
            return (R)(object)t;
        }
        #endregion

        #region Public methods
        public ExternalizedObjectsDecorator(IExternalizedObjects<R> decorated)
        {
            this.decorated = decorated;
        }
        #endregion
        #region Implementation of ExternalizedObjectsBase
        public override object GetPropertyValue1(T obj, string propName, System.Collections.IList addArgs)
        {
            return
                decorated.GetPropertyValue1(this.Convert(obj), propName, addArgs);
        }
        public override bool SetPropertyValue1(T obj, string propName, object value, System.Collections.IList addArgs)
        {
            return
                decorated.SetPropertyValue1(this.Convert(obj), propName, value, addArgs);
        }
        public override IType GetPropertyType1(T obj, string propName, System.Collections.IList addArgs)
        {
            return
                decorated.GetPropertyType1(this.Convert(obj), propName, addArgs);
        }
        public override bool SetPropertyType1(T obj, string propName, IType type, System.Collections.IList addArgs)
        {
            return
                decorated.SetPropertyType1(this.Convert(obj), propName, type, addArgs);
        }
        public override Bool3 GetPropertyIsSettable1(T obj, string propName, System.Collections.IList addArgs)
        {
            return
                decorated.GetPropertyIsSettable1(this.Convert(obj), propName, addArgs );
        }

         public override IEnumerable<T> GetChildren1(T obj, string hierName, System.Collections.IList addArgs)
        {
            // The type check is needed because an IEnumerable<R> cannot in general be cast to
            // IEnumerable<T>; when T equals R, the double cast through object only relabels the
            // same sequence.
            if (typeof(T) == typeof(R))
            {
                return (IEnumerable<T>)(object)
                    decorated.GetChildren1(Convert(obj), hierName, addArgs);
            }
            else
            {
                throw new NotImplementedException();
            }
        }
        public override bool SetChildren1(T obj, string hierName, IEnumerable<T> children, System.Collections.IList addArgs)
        {
            // Same rule in the other direction: the T children are passed on as IEnumerable<R>,
            // which is valid only when the two types match.
            if (typeof(T) == typeof(R))
            {
                return 
                    decorated.SetChildren1(Convert(obj), hierName, (IEnumerable<R>)(object)children, addArgs);
            }
            else
            {
                throw new NotImplementedException();
            }
        }
        public override IEqualityComparer<T> GetEqualityComparer1(string equalName, System.Collections.IList addArgs)
        {
            // A comparer for R is returned as a comparer for T only when the two types are
            // identical; with T = string and R = object, for example, this branch is skipped and
            // the call throws.
            if (typeof(T) == typeof(R))
            {
                return 
                    (IEqualityComparer<T>)(object)decorated.GetEqualityComparer1(equalName, addArgs);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        #endregion
    }
}
