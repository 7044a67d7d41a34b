using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Reflects General MSI problems
    /// </summary>
    [Serializable]
    public class MsiException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MsiException"/> class.
        /// </summary>
        public MsiException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public MsiException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public MsiException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected MsiException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reflects missing and bad access of MSI services like registry, services or file system
    /// </summary>
    [Serializable]
    public class MsiAccessException : MsiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MsiAccessException"/> class.
        /// </summary>
        public MsiAccessException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiAccessException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public MsiAccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiAccessException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public MsiAccessException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiAccessException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected MsiAccessException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reflects a missing Table
    /// </summary>
    [Serializable]
    public class MsiTableNotFoundException : MsiAccessException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MsiTableNotFoundException"/> class.
        /// </summary>
        public MsiTableNotFoundException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiTableNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public MsiTableNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiTableNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public MsiTableNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiTableNotFoundException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected MsiTableNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reflects Exceptions during installation with MSI
    /// </summary>
    [Serializable]
    public class MsiInstallException : MsiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MsiInstallException"/> class.
        /// </summary>
        public MsiInstallException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiInstallException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public MsiInstallException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiInstallException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public MsiInstallException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiInstallException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected MsiInstallException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
