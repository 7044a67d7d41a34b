using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Property class that encapsulates the Localization.Localize1 property
    /// </summary>
    [ComVisible(false)]
    public class LocalizeProperty : PropertyBase<object, object>
    {
        private string staticEnv;
        private string dynamicEnv;
        private string localizationProperty;
        /// <summary>
        /// Stores the additional arguments. For dynamic property.
        /// </summary>
        private IList addArgs;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizeProperty"/> class.
        /// </summary>
        /// <param name="staticEnv">The static env.</param>
        /// <param name="dynEnv">The dyn env.</param>
        /// <param name="localizationProp">The localization prop.</param>
        /// <param name="addArgs">The add args.</param>
        public LocalizeProperty(string staticEnv,string dynEnv, string localizationProp,IList addArgs)
        {
            this.staticEnv = staticEnv;
            dynamicEnv = dynEnv;
            localizationProperty = localizationProp;
            this.addArgs = addArgs;
        }

        /// <summary>
        /// Gets the getter function.
        /// </summary>
        public override IFunction<object, object> GetterFunction
        {
            get
            {
                // Each get returns a new wrapper around Apply, so callers cannot compare two
                // results by reference.
                return new SimpleFunction<Object, Object>(Apply);
            }
            set
            {
                // The function is fixed to Localize1, so replacing it is refused.
                throw new Exception("Setting GetterFunction not supported");
            }
        }
        private Object Apply(Object t)
        {
            return Localization.Localize1(t, this.staticEnv, this.dynamicEnv,
                this.localizationProperty, this.addArgs);
        }
        /// <summary>
        /// Releases all resources used by the <see cref="T:torneTec.Common.Foundation.BasicDataStructures.Property.LocalizeProperty"></see>.
        /// </summary>
        public override void Dispose()
        {
            // The base class is disposed first. The fields are cleared afterwards.
            base.Dispose();
            this.staticEnv = null;
            this.dynamicEnv = null;
            this.localizationProperty = null;
            this.addArgs = null;
        }
    }
}
