/*
 * Holds a package relation in a form for XML serialization, naming the destination package by its
 * name and writing each value as an XML attribute. It is filled either from a live PackageRelation
 * or from a destination with required and optional flags, where forbidden is always false. The
 * flag setters reject forbidden together with required or optional, checking against the values
 * already set.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace torneTec.SetupGen.PackageDB
{
    [ComVisible(false)]
    [SerializableAttribute]
    public class PackageRelationXml
    {
        string destination;

        bool isRequired;

        bool isOptional;

        bool isForbidden;

        string useDependencyExpression;

        bool isUseDependencyExpressionSpecified = false;

        /// <summary>
        /// Assignment order matters here: IsRequired and IsOptional are set before IsForbidden. A
        /// forbidden relation (required false, optional false) therefore passes, and a clash is
        /// caught by the IsForbidden setter. Example: required true, optional false and forbidden
        /// false set all three without error.
        /// </summary>
        public PackageRelationXml(PackageRelation packageRelation)
        {
            DestinationPackage = packageRelation.DestinationPackage.Name;
            IsRequired = packageRelation.IsRequired;
            IsOptional = packageRelation.IsOptional;
            IsForbidden = packageRelation.IsForbidden;
            UseDependencyExpression = packageRelation.UseDependencyExpression;
        }

        public PackageRelationXml(Package destinationParam, bool requiredParam, bool optionalParam, string useRelationTerm)
        {
            DestinationPackage = destinationParam.Name;
            IsRequired = requiredParam;
            IsOptional = optionalParam;
            IsForbidden = false;
            UseDependencyExpression = useRelationTerm;
        }

        protected PackageRelationXml()
        {
        }

        [XmlAttribute]
        public string DestinationPackage
        {
            get { return destination; }
            set { destination = value; }
        }


        /// <summary>
        /// Unlike PackageRelation, no setter here requires that at least one flag stays true, so
        /// all three may be false.
        /// </summary>
        [XmlAttribute]
        public bool IsRequired
        {
            get { return isRequired; }
            set
            {
                if (value && IsForbidden)
                    throw new ArgumentException("IsRequired and IsForbidden can't be set together.");
                isRequired = value;
            }
        }


        [XmlAttribute]
        public bool IsOptional
        {
            get { return isOptional; }
            set
            {
                if (value && IsForbidden)
                    throw new ArgumentException("IsOptional and IsForbidden can't be set together.");
                isOptional = value;
            }
        }


        [XmlAttribute]
        public bool IsForbidden
        {
            get { return isForbidden; }
            set
            {
                if (value && IsRequired)
                    throw new ArgumentException("IsRequired and IsForbidden can't be set together.");
                if (value && IsOptional)
                    throw new ArgumentException("IsOptional and IsForbidden can't be set together.");
                isForbidden = value;
            }
        }

        [XmlAttribute]
        public string UseDependencyExpression
        {
            get { return useDependencyExpression; }
            set
            {
                if (value == null)
                {
                    useDependencyExpression = null;
                }
                else
                {
                    useDependencyExpression = value;
                }
            }
        }

        /// <summary>
        /// Follows the XmlSerializer Specified pattern. The getter is true only when
        /// UseDependencyExpression is non-null, so a null expression leaves the attribute out of
        /// the output. The getter depends on nothing but that null test.
        /// </summary>
        [XmlIgnore]
        public bool UseDependencyExpressionSpecified
        {
            get
            {
                if (UseDependencyExpression == null)
                {
                    return false;
                }
                return true;
            }
            set { isUseDependencyExpressionSpecified = value; }
        }
    }
}
