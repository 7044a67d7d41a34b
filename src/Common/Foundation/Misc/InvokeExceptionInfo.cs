/*
 * Immutable pair of a TDelegate value and an Exception. Both are fixed in the constructor and
 * exposed read-only, and neither is checked for null.
 */
using Microsoft.CodeAnalysis;
using System;

namespace torneTec.Common.Foundation.Misc
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class InvokeExceptionInfo<TDelegate>
    {
        #region members / fields

        readonly TDelegate source;
        readonly Exception exception;

        #endregion

        #region constructors

        public InvokeExceptionInfo(TDelegate source, Exception ex)
        {
            this.source = source;
            exception = ex;
        }

        #endregion

        #region properties

        public TDelegate Source
        {
            get
            {
                return source;
            }
        }

        public Exception Exception
        {
            get
            {
                return exception;
            }
        }

        #endregion

    }    
}
