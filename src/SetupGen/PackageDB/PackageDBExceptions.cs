using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// This exception is thrown, if any adding operation would lead to a package loop inside a package tree.
    /// </summary>
    /// <remarks>By definition, a package with component type 'package' is no loop. After having reached on package of this type while traversing the
    /// package tree, the traversal will stop. So the Successors list of a package of type package should contain another package
    /// of type package. Although we would want to avoid the nesting of package of type 'package'.</remarks>
    [Serializable]
    [ComVisible(false)]
    public class NoLoopAllowedException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoLoopAllowedException"/> class.
        /// </summary>
        public NoLoopAllowedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoLoopAllowedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public NoLoopAllowedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoLoopAllowedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public NoLoopAllowedException(string message, Exception ex) : base(message, ex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoLoopAllowedException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected NoLoopAllowedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// This exception is thrown, if a package should be added, which is owned by an other tree
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class PackageAssociatedWithOtherPackageTreeException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAssociatedWithOtherPackageTreeException"/> class.
        /// </summary>
        public PackageAssociatedWithOtherPackageTreeException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAssociatedWithOtherPackageTreeException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PackageAssociatedWithOtherPackageTreeException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAssociatedWithOtherPackageTreeException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public PackageAssociatedWithOtherPackageTreeException(string message, Exception ex) : base(message, ex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAssociatedWithOtherPackageTreeException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected PackageAssociatedWithOtherPackageTreeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// This exception is thrown, if a package with the same name and same version already/still exists in this Setup Package Database (or active Package tree).
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class PackageAlreadyExistsException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAlreadyExistsException"/> class.
        /// </summary>
        public PackageAlreadyExistsException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PackageAlreadyExistsException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public PackageAlreadyExistsException(string message, Exception ex) : base(message, ex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected PackageAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown if a relation between two packages with the same ID already exists. This means, a package A can only have one package B as
    /// a child and vice versa.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class RelationAlreadyExistsException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RelationAlreadyExistsException"/> class.
        /// </summary>
        public RelationAlreadyExistsException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelationAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public RelationAlreadyExistsException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelationAlreadyExistsException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public RelationAlreadyExistsException(string message, Exception ex) : base(message, ex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelationAlreadyExistsException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected RelationAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
