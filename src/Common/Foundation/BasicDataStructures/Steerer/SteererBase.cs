/*
 * Abstract steerer that implements the parentless overloads by supplying itself as the parent, so
 * a subclass only implements the four parent-taking log methods and the parent-taking QueryValue.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;


using torneTec.Common.Foundation.BasicDataStructureInterfaces;


namespace torneTec.Common.Foundation.BasicDataStructures.Steerer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class SteererBase: ISteerer
    {
        public abstract void Trace(ISteerer parentSteerer, string name, params Object[] args);

        public abstract void Info(ISteerer parentSteerer, string name, params Object[] args);

        public abstract void Warning(ISteerer parentSteerer, string name, params Object[] args);

        public abstract void Error(ISteerer parentSteerer, string name, params Object[] args);

        /// <summary>
        /// Each parentless overload forwards with this as the parent, so overriding the
        /// parent-taking method also covers these calls.
        /// </summary>
        public void Trace(string name, params Object[] args)
        {
            Trace(this, name, args);
        }

        public void Info(string name, params Object[] args)
        {
            Info(this, name, args);
        }

        public void Warning(string name, params Object[] args)
        {
            Warning(this, name, args);
        }

        public void Error(string name, params Object[] args)
        {
            Error(this, name, args);
        }

        /// <summary>
        /// The params array goes to QueryValue as its ICollection, so a call with no extra
        /// arguments hands the subclass an empty array rather than null.
        /// </summary>
        public Object Query(string name, params Object[] args)
        {
            return QueryValue(this, name, args);
        }

        public Object QueryValue(string name, ICollection args)
        {
            return QueryValue(this, name, args);
        }

        public abstract Object QueryValue(ISteerer parentSteerer, string name, ICollection args);
    }
}
