using System;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// Represents a package relation.
    /// </summary>
    [ComVisible(false)]
    public class PackageRelation
    {
        private readonly Package destinationPackage;

        private bool isRequired;

        private bool isOptional;

        private bool isForbidden;

        private string useDependencyExpression = string.Empty;

        protected PackageRelation()
        { }

        /// <summary>
        /// Creates a new instance. 
        /// </summary>
        /// <param name="destinationPackage">The destination package.</param>
        protected internal PackageRelation(Package destinationPackage)
            : this(destinationPackage, true, false, false, null)
        { }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="destinationPackage">The destination package.</param>
        /// <param name="isRequiredParam">true, if destination package is required; false otherwise.</param>
        /// <param name="isOptionalParam">true, if destination package is optional; false otherwise.</param>
        /// <param name="isForbiddenParam">true, if destination package is forbidden; false otherwise.</param>
        /// <param name="useRelationTermParam">The dependency expression of the relation.</param>
        ///<exception cref="System.ArgumentNullException">If <paramref name="destinationPackage"/> is null.</exception>
        ///<exception cref="System.ArgumentException">If <paramref name="isRequiredParam"/> and <paramref name="isForbiddenParam"/> are true.</exception>
        ///<exception cref="System.ArgumentException">If <paramref name="isOptionalParam"/> and <paramref name="isForbiddenParam"/> are true.</exception>
        ///<exception cref="System.ArgumentException">If <paramref name="isForbiddenParam"/>, <paramref name="isOptionalParam"/> and <paramref name="isRequiredParam"/> are false.</exception>
        protected internal PackageRelation(Package destinationPackage, bool isRequiredParam, bool isOptionalParam,
                                           bool isForbiddenParam, string useRelationTermParam)
        {
            // check input
            if (null == destinationPackage)
                throw new ArgumentNullException("destinationPackage");
            // Non-short-circuit & is used; for booleans the result is the same as &&.
            if (isRequiredParam & isForbiddenParam)
                throw new ArgumentException("isRequired and isForbidden can't be set together.");
            if (isOptionalParam & isForbiddenParam)
                throw new ArgumentException("isOptional and isForbidden can't be set together.");
            // Every relation needs at least one flag, and forbidden excludes the other two, so the
            // only valid combinations are required, optional, required+optional, or forbidden
            // alone.
            if (!isForbiddenParam & !isOptionalParam & !isRequiredParam)
                throw new ArgumentException("At least one property must be set.");

            this.destinationPackage = destinationPackage;
            isRequired = isRequiredParam;
            isOptional = isOptionalParam;
            isForbidden = isForbiddenParam;
            UseDependencyExpression = useRelationTermParam;
        }

        /// <summary>
        /// Creates a new instance. 
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="destinationParam">The destination.</param>
        /// <param name="sourceParam">The source.</param>
        public PackageRelation(PackageRelation template, Package sourceParam, Package destinationParam)
        {
            destinationPackage = destinationParam;
            isRequired = template.IsRequired;
            isOptional = template.IsOptional;
            isForbidden = template.IsForbidden;
            UseDependencyExpression = template.UseDependencyExpression;
            // Flag checks are skipped. The relation registers itself as a child of
            // sourceParam, and the destination gets the matching parent relation.
            sourceParam.AddRelationToRelatedChilds(this);
            destinationParam.AddRelationToRelatedParents(sourceParam, isRequired, isOptional, isForbidden, UseDependencyExpression);
        }

        /// <summary>
        /// Gets the destination package.
        /// </summary>
        /// <value>The destination package.</value>
        public Package DestinationPackage
        {
            get { return destinationPackage; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is required.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is required; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// If isRequired is true and IsForbidden is true.
        /// If isRequired is false and isOptional is false.
        /// </exception>
        public bool IsRequired
        {
            get { return isRequired; }
            set
            {
                if (value && IsForbidden)
                    throw new ArgumentException("IsRequired and IsForbidden can't be set together.");
                // Clearing IsRequired needs IsOptional already set, so a relation can never end up
                // with all three flags false through the setters.
                if (!value && !IsOptional)
                    throw new ArgumentException("Can't remove IsRequired if IsOptional is not set.");
                isRequired = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is optional.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is optional; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// If IsForbidden is true and isOptional is true.
        /// If isOptional is false and isRequired is false.
        /// </exception>
        public bool IsOptional
        {
            get { return isOptional; }
            set
            {
                if (value && IsForbidden)
                    throw new ArgumentException("IsOptional and IsForbidden can't be set together.");

                // Clearing IsOptional works the same way and needs IsRequired already set.
                if (!value && !IsRequired)
                    throw new ArgumentException("Can't remove IsOptional if IsRequired is not set.");
                isOptional = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is forbidden.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is forbidden; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// If isRequired is true and isForbidden is true.
        /// If isOptional is true and IsForbidden is true.
        /// </exception>
        public bool IsForbidden
        {
            get { return isForbidden; }
            set
            {
                // Setting IsForbidden only checks for conflicts; turning it off is always allowed
                // and can leave a relation with no flag set.
                if (value && IsRequired)
                    throw new ArgumentException("IsRequired and IsForbidden can't be set together.");
                if (value && IsOptional)
                    throw new ArgumentException("IsOptional and IsForbidden can't be set together.");
                isForbidden = value;
            }
        }

        /// <summary>
        /// Gets or sets the dependency expression of the relation.
        /// </summary>
        public string UseDependencyExpression
        {
            get { return useDependencyExpression; }
            set { useDependencyExpression = value; }
        }

        /// <summary>
        /// Returns the name of the package the destinationPackage refers to.
        /// </summary>
        /// <returns>The name of the package the destinationPackage refers to.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("PackageRelation(");
            sb.Append(DestinationPackage.Name);
            sb.Append(")");

            return sb.ToString();
        }
    }
}
