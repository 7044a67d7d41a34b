using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [ComVisible(false)]
    public static class Assertion
    {
        #region Static Members
        private static VoidFunctor <string, string, IList<Pair<string, object>>> s_AssertFunctor;
        private static VoidFunctor <string, string, IList<Pair<string, object>>> s_DebugOutFunctor;
        #endregion 

        #region Public Methods
        public static Pair<string, object> Arg(string name, object value)
        {
            return FTuple.Get(name, value);
        }
        #endregion 

        #region Public Properties
        public static VoidFunctor <string, string, IList<Pair<string, object>>> AssertFunctor
        {
            get
            {
                return s_AssertFunctor;
            }
            set
            {
                s_AssertFunctor = value;
            }
        }
        #endregion 

        #region Public Methods
        [Conditional("DEBUG")]
        public static void Assert(string module, bool b, string desc, params Pair<string, object>[] addArgs)
        {
#if DEBUG
            if (!b)
            {
                VoidFunctor <string, string, IList<Pair<string, object>>> assertFunctor = AssertFunctor;
                if (assertFunctor == null)
                {
                    return;
                }
                assertFunctor(module, desc, addArgs);
            }
#endif
        }

        [Conditional("DEBUG")]
        public static void Assert1(string module, bool b, string desc, IList <Pair<string, object>> addArgs)
        {
            if (!b)
            {
                VoidFunctor <string, string, IList<Pair<string, object>>> assertFunctor = AssertFunctor;
                if (assertFunctor == null)
                {
                    return;
                }
                assertFunctor(module, desc, addArgs);
            }
        }

        public static void Verify(string module, bool b, string desc, params Pair<string, object>[] addArgs)
        {
            Verify1(module, b, desc, addArgs);
        }

        public static void Verify1(string module, bool b, string desc, IList <Pair<string, object>> addArgs)
        {
            if (!b)
            {
                VoidFunctor <string, string, IList<Pair<string, object>>> assertFunctor = AssertFunctor;
                if (assertFunctor == null)
                {
                    return;
                }
                assertFunctor(module, desc, addArgs);
            }
        }

        #endregion 

        #region Public Properties
        public static VoidFunctor <string, string, IList<Pair<string, object>>> DebugOutFunctor
        {
            get
            {
                return s_DebugOutFunctor;
            }
            set
            {
                s_DebugOutFunctor = value;
            }
        }
        #endregion 

        #region Public Methods

        [Conditional("DEBUG")]
        public static void DebugOut(string module, string desc, params Pair<string, object>[] addArgs)
        {
#if DEBUG
            if (DebugOutFunctor != null)
            {
                DebugOutFunctor(module, desc, addArgs);
            }
#endif
        }

        [Conditional("DEBUG")]
        public static void DebugOut1(string module, string desc, IList <Pair<string, object>> addArgs)
        {
            VoidFunctor <string, string, IList<Pair<string, object>>> debugOutFunctor = DebugOutFunctor;
            if (debugOutFunctor != null)
            {
                debugOutFunctor(module, desc, addArgs);
            }
        }
        #endregion 
    }
}
