using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// This class simplifies the creation of a <see cref="DocumentedCommand"/>.
    /// It handles the necessary child nodes and attributes as well as all documentation aspects.
    /// It provides different option to handle the interpretation
    /// </summary>
    [ComVisible(false)]
    public sealed class DocumentedCommandBuilder
    {
        /// <summary>
        /// Textual representation of class namespace and possibly the information about the primary command name.
        /// </summary>
        private readonly string classNamespace = "DocumentedCommandBuilder";

        /// <summary>
        /// <see cref="DocumentedCommand"/> which is build iteratively.
        /// </summary>
        private readonly DocumentedCommand command = new DocumentedCommand(null);

        /// <summary>
        /// Action which is called for a certain attribute.
        /// </summary>
        private readonly IDictionary<string, Func<object, object, object>> attributeAction = new Dictionary<string, Func<object, object, object>>();

        /// <summary>
        /// Action which is called for a certain role.
        /// </summary>
        private readonly IDictionary<string, Func<object, object, object>> roleAction = new Dictionary<string, Func<object, object, object>>();

        /// <summary>
        /// Dictionary associating a parameter name with its type and a function creating its initial value.
        /// </summary>
        private readonly IDictionary<string, Tuple<Type, Func<object>>> parameterTypes = new Dictionary<string, Tuple<Type, Func<object>>>();

        /// <summary>
        /// Dictionary storing the mapping of parameter name to command name.
        /// </summary>
        private readonly IDictionary<string, string> parameterNameMapping = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary which associates a type with a function returning true for all acceptable returns.
        /// </summary>
        private readonly IDictionary<Type, Func<object, bool>> returnTypes = new Dictionary<Type, Func<object, bool>>();

        /// <summary>
        /// Variable caching the information whether an action was set for child nodes without role.
        /// </summary>
        private bool isChildNodeWithoutRoleActionSet;

        /// <summary>
        /// Constructor for non-extending <see cref="DocumentedCommand"/>s.
        /// </summary>
        public DocumentedCommandBuilder()
        {
            // The default handler returns null, so a command without CommandFunc only documents
            // its arguments and skips the return-type check.
            this.CommandFunc = context => null;
            // Every invocation of the built command is routed through
            // DocumentedCommandActionFunctor. That method interprets the XML into a fresh context
            // before calling CommandFunc.
            this.command.SetFullCommandFunctor(new Functor<SimpleInterpreter, XmlNode, object>(this.DocumentedCommandActionFunctor));
        }

        /// <summary>
        /// If <paramref name="commandName"/> does not contain a space, it is appended to the class namespace.
        /// In any case the constructor <see cref="DocumentedCommandBuilder()"/> is called first.
        /// </summary>
        /// <param name="commandName">Command name which is appended to the class namespace.</param>
        public DocumentedCommandBuilder(string commandName)
            : this()
        {
            // commandName must not be null, because Contains would throw. A name containing a
            // space leaves classNamespace unchanged.
            if (!commandName.Contains(" "))
            {
                // The command name is used for extending sub commands to report the full command
                this.classNamespace += $" ({commandName})";
            }
        }

        /// <summary>
        /// Handler for adding parameters.
        /// </summary>
        /// <typeparam name="T">Type of parameter to be added.</typeparam>
        /// <param name="name">Name of parameter to be added.</param>
        /// <param name="shortDescription">Short description of the parameter.</param>
        /// <param name="longDescription">Long description of the parameter.</param>
        /// <param name="isAttribute">Indicating whether the parameter is an attribute.</param>
        /// <param name="isRole">Indicating whether the parameter is a role.</param>
        /// <returns>A function returning the value of the parameter linked to <paramref name="name"/>.</returns>
        private Func<DocumentedCommandBuilderContext, T, T> Add<T>(string name, string shortDescription, string longDescription, bool isAttribute, bool isRole)
        {
            if (isAttribute)
            {
                this.CheckAttributeType<T>(name);
            }

            // Update the long description by enum values
            if (longDescription == null && typeof(T).IsEnum)
            {
                StringBuilder builder = new StringBuilder("Valid values of the Enum: ");
                bool isFirst = true;
                int count = 0;
                foreach (object t in Enum.GetValues(typeof(T)))
                {
                    count++;
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        builder.Append(", ");
                    }

                    builder.Append($"\"{t}\"");
                }

                // The value list replaces a missing long description only for enums with at most
                // ten members. For example, an enum with members A, B and C gives: Valid values of
                // the Enum: "A", "B", "C". Larger enums keep a null long description.
                if (count <= 10)
                {
                    longDescription = builder.ToString();
                }
            }

            this.command.AddGeneralArgument(typeof(T), name, shortDescription, longDescription, isAttribute, isRole, false, false);

            this.AddParameterType<T>(name, true);

            Func<object, object, object> action = (interpreted, helperValue) => this.ConvertValue<T>(interpreted);
            if (isAttribute)
            {
                // Dictionary.Add throws ArgumentException when the same attribute name is declared
                // twice on one builder.
                this.attributeAction.Add(name, action);
            }

            if (isRole)
            {
                // Dictionary.Add throws ArgumentException when the same role name is declared
                // twice on one builder.
                this.roleAction.Add(name, action);
            }

            // The returned accessor yields the caller's defaultValue only when the name never
            // appeared in the node. A value that appeared but could not be converted yields
            // default(T).
            return (context, defaultValue) => ContextGetValue<T>(context, name, defaultValue);
        }

        /// <summary>
        /// Inserts a generic role or attribute.
        /// In Detail: The value is interpreted with <see cref="Func{SimpleInterpreter, XmlNode, Object}"/> and the value is interpreted to type of <typeparamref name="T"/>, if possible. This is stored in the <see cref="DocumentedCommandBuilderContext"/>. Retrieving the data is performed by the returned function.
        /// The parameter is an attribute if <typeparamref name="T"/> can be converted from a string. It is always a role.
        /// </summary>
        /// <typeparam name="T">Must be one of the output types of <see cref="SimpleInterpreter.Interpret(string, bool)"/>.</typeparam>
        /// <param name="name">Name of the role or attribute.</param>
        /// <param name="shortDescription">A short description of the parameter.</param>
        /// <param name="longDescription">A more detailed description of the parameter.</param>
        /// <returns>A function returning the value of the parameter linked to <paramref name="name"/>.</returns>
        public Func<DocumentedCommandBuilderContext, T, T> AddParameter<T>(string name, string shortDescription, string longDescription = null)
        {
            // A type counts as an attribute only if it can be converted from a string or is
            // object. Parameters of other types can be given only as roles.
            return this.Add<T>(name, shortDescription, longDescription, IsAttributeType<T>(), true);
        }

        /// <summary>
        /// Inserts a generic role or attribute which may occur multiple times.
        /// In Detail: The value is interpreted with <see cref="Func{SimpleInterpreter, XmlNode, Object}"/> and the value is interpreted to type of <typeparamref name="T"/>, if possible. This is stored in the <see cref="DocumentedCommandBuilderContext"/>. Retrieving the data is performed by the returned function.
        /// The parameter is an attribute if <typeparamref name="T"/> can be converted from a string. It is always a role.
        /// </summary>
        /// <typeparam name="T">Must be one of the output types of <see cref="SimpleInterpreter.Interpret(string, bool)"/>.</typeparam>
        /// <param name="name">Name of the role or attribute.</param>
        /// <param name="shortDescription">A short description of the parameter.</param>
        /// <param name="longDescription">A more detailed descriptino of the parameter.</param>
        /// <returns>A function returning the value of the parameter linked to <paramref name="name"/>.</returns>
        public Func<DocumentedCommandBuilderContext, IEnumerable<T>> AddMultiParameter<T>(string name, string shortDescription, string longDescription = null)
        {
            return this.AddMulti<T>(name, shortDescription, longDescription, IsAttributeType<T>(), true);
        }

        /// <summary>
        /// Shortcut method for inserting an attribute.
        /// </summary>
        /// <typeparam name="T">Must be one of the output types of <see cref="SimpleInterpreter.Interpret(string, bool)"/>.</typeparam>
        /// <param name="name">Name of the attribute</param>
        /// <param name="shortDescription">Short description of the attribute.</param>
        /// <param name="longDescription">A more detailed description of the attribute.</param>
        /// <returns>A function returning the value of the parameter linked to <paramref name="name"/>.</returns>
        public Func<DocumentedCommandBuilderContext, T, T> AddAttribute<T>(string name, string shortDescription, string longDescription = null)
        {
            return this.Add<T>(name, shortDescription, longDescription, true, false);
        }

        /// <summary>
        /// Shortcut method for inserting a role.
        /// </summary>
        /// <typeparam name="T">Must be one of the output types of <see cref="SimpleInterpreter.Interpret(string, bool)"/>.</typeparam>
        /// <param name="name">Name of the role.</param>
        /// <param name="shortDescription">Short description of the role.</param>
        /// <param name="longDescription">A more detailed description of the role.</param>
        /// <returns>A function returning the value of the parameter linked to <paramref name="name"/>.</returns>
        public Func<DocumentedCommandBuilderContext, T, T> AddRole<T>(string name, string shortDescription, string longDescription = null)
        {
            return this.Add<T>(name, shortDescription, longDescription, false, true);
        }

        /// <summary>
        /// Shortcut method for inserting an argument which may be given as attribute or as role.
        /// </summary>
        /// <typeparam name="T">Must be one of the output types of <see cref="SimpleInterpreter.Interpret(string, bool)"/>.</typeparam>
        /// <param name="name">Name of the argument.</param>
        /// <param name="shortDescription">Short description of the argument.</param>
        /// <param name="longDescription">A more detailed description of the argument.</param>
        /// <returns>A function returning the value of the parameter linked to <paramref name="name"/>.</returns>
        public Func<DocumentedCommandBuilderContext, T, T> AddArgument<T>(string name, string shortDescription, string longDescription = null)
        {
            return this.Add<T>(name, shortDescription, longDescription, true, true);
        }

        /// <summary>
        /// Generic method for addition of multiple attributes and multiple roles.
        /// </summary>
        /// <typeparam name="T">Type of each element of list.</typeparam>
        /// <param name="name">Name of parameter list.</param>
        /// <param name="shortDescription">Short description of the list parameter.</param>
        /// <param name="longDescription">Long description of the list parameter.</param>
        /// <param name="isAttribute">Indicting whether the parameter is an attribute.</param>
        /// <param name="isRole">Indicating whether the parameter is a role.</param>
        /// <returns>A function returning the values of the parameter linked to <paramref name="name"/>.</returns>
        private Func<DocumentedCommandBuilderContext, IEnumerable<T>> AddMulti<T>(string name, string shortDescription, string longDescription, bool isAttribute, bool isRole)
        {
            if (isAttribute)
            {
                this.CheckAttributeType<T>(name);
            }

            // The last argument marks the entry as a list in the documentation.
            this.command.AddGeneralArgument(typeof(T), name, shortDescription, longDescription, isAttribute, isRole, false, true);

            this.AddParameterTypeMultiple<T>(name, true);

            if (isAttribute)
            {
                // The stored value for multi-parameters is always the List<T> created by
                // AddParameterTypeMultiple, which ConvertValueAndAddToList casts to and appends
                // to.
                this.attributeAction.Add(name, this.ConvertValueAndAddToList<T>);
            }

            if (isRole)
            {
                this.roleAction.Add(name, this.ConvertValueAndAddToList<T>);
            }

            // If the name never occurred, the result is an empty sequence rather than null.
            return context => ContextGetValue<IEnumerable<T>>(context, name, System.Linq.Enumerable.Empty<T>());
        }

        /// <summary>
        /// Functions as <see cref="AddRole"/> but multiple roles of the same name are allowed and thus, the return value is a list of elements instead of a single element.
        /// </summary>
        /// <typeparam name="T">Must be one of the output types of <see cref="SimpleInterpreter.Interpret(string, bool)"/>.</typeparam>
        /// <param name="name">Name of the role.</param>
        /// <param name="shortDescription">Short description of the role.</param>
        /// <param name="longDescription">A more detailed description of the role.</param>
        /// <returns>A function returning the value of the role linked to <paramref name="name"/>.</returns>
        public Func<DocumentedCommandBuilderContext, IEnumerable<T>> AddMultiRole<T>(string name, string shortDescription, string longDescription = null)
        {
            return this.AddMulti<T>(name, shortDescription, longDescription, false, true);
        }

        /// <summary>
        /// Functions as <see cref="AddArgument"/> but multiple arguments of the same name are allowed and thus, the return value is a list of elements instead of a single element.
        /// </summary>
        /// <typeparam name="T">Must be one of the output types of <see cref="SimpleInterpreter.Interpret(string, bool)"/>.</typeparam>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="shortDescription">Short description of the attribute.</param>
        /// <param name="longDescription">A more detailed description of the attribute.</param>
        /// <returns>A function returning the value of the attribute linked to <paramref name="name"/>.</returns>
        public Func<DocumentedCommandBuilderContext, IEnumerable<T>> AddMultiArgument<T>(string name, string shortDescription, string longDescription = null)
        {
            return this.AddMulti<T>(name, shortDescription, longDescription, true, true);
        }

        /// <summary>
        /// Generic method adding new parameters based on values from other parameters.
        /// </summary>
        /// <typeparam name="T">Type of incoming value.</typeparam>
        /// <typeparam name="TR">Type of evaluated value.</typeparam>
        /// <param name="name">Name of incoming value.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="shortDescription">Short description of the parameter.</param>
        /// <param name="longDescription">Long description of the parameter.</param>
        /// <param name="evaluateValueFunc">Function to compute new value.</param>
        /// <param name="isAttribute">Flag determining whether the parameter is an attribute.</param>
        /// <param name="isRole">Flag determining whether the parameter is a role.</param>
        /// <param name="isMulti">Flag determinting whether the parameter is a list.</param>
        /// <returns>A function returning the evaluated value linked to <paramref name="valueName"/>.</returns>
        public Func<DocumentedCommandBuilderContext, TR, TR> AddAction<T, TR>(string name, string valueName, string shortDescription, string longDescription, Func<T, TR, TR> evaluateValueFunc, bool isAttribute, bool isRole, bool isMulti)
        {
            if (isAttribute)
            {
                this.CheckAttributeType<T>(name);
            }

            if (valueName != name)
            {
                // Dictionary.Add throws if the same incoming name is mapped twice, so each name
                // may have at most one evaluated target.
                this.parameterNameMapping.Add(name, valueName);
            }

            // The type of the incoming value (T) is what gets documented, while the stored value
            // has type TR under valueName.
            this.command.AddGeneralArgument(typeof(T), name, shortDescription, longDescription, isAttribute, isRole, false, isMulti);

            this.AddParameterType<TR>(valueName, false);

            // helperValue is the value stored so far under valueName, cast to TR. On the first
            // occurrence it is default(TR), because AddAction registers valueName through
            // AddParameterType and not through the multi variant.
            Func<object, object, object> action = (interpreted, helperValue) => evaluateValueFunc(this.ConvertValue<T>(interpreted), (TR)helperValue);
            if (isAttribute)
            {
                this.attributeAction.Add(name, action);
            }

            if (isRole)
            {
                this.roleAction.Add(name, action);
            }

            return (context, defaultValue) => ContextGetValue<TR>(context, valueName, defaultValue);
        }

        /// <summary>
        /// Handler for evaluated values for new attributes based on old attributes or roles.
        /// </summary>
        /// <typeparam name="T">Incoming type</typeparam>
        /// <typeparam name="TR">Type of newly evaluated value.</typeparam>
        /// <param name="name">Name of incoming attribute.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="evaluateValueFunc">Function to compute newly evaluated value based on existing value.</param>
        /// <param name="shortDescription">Short description of evaluated attribute.</param>
        /// <param name="longDescription">Long description of evaluated attribute.</param>
        /// <returns>Function to retrieve value of evaluated value.</returns>
        public Func<DocumentedCommandBuilderContext, TR, TR> AddActionAttribute<T, TR>(string name, string valueName, Func<T, TR> evaluateValueFunc, string shortDescription, string longDescription = null)
        {
            Func<T, TR, TR> evalutateValueFuncWithHelperValue = (interpretedValue, helperValue) => evaluateValueFunc(interpretedValue);
            return this.AddAction(name, valueName, shortDescription, longDescription, evalutateValueFuncWithHelperValue, true, false, false);
        }

        /// <summary>
        /// Handler for evaluated values for new roles based on old roles or attributes.
        /// </summary>
        /// <typeparam name="T">Incoming type</typeparam>
        /// <typeparam name="TR">Type of newly evaluated value.</typeparam>
        /// <param name="name">Name of incoming role.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="evaluateValueFunc">Function to compute newly evaluated value based on existing value.</param>
        /// <param name="shortDescription">Short description of evaluated role.</param>
        /// <param name="longDescription">Long description of evaluated role.</param>
        /// <returns>Function to retrieve value of evaluated value. Additional may also be retrieved from the context provided as parameter. E.g. via <see cref="DocumentedCommandBuilderContext.IsValueSet(string)"/>.</returns>
        public Func<DocumentedCommandBuilderContext, TR, TR> AddActionRole<T, TR>(string name, string valueName, Func<T, TR> evaluateValueFunc, string shortDescription, string longDescription = null)
        {
            Func<T, TR, TR> evalutateValueFuncWithHelperValue = (interpretedValue, helperValue) => evaluateValueFunc(interpretedValue);
            return this.AddAction(name, valueName, shortDescription, longDescription, evalutateValueFuncWithHelperValue, false, true, false);
        }

        /// <summary>
        /// Handler for evaluated multi-values for new roles based on old roles or attributes.
        /// </summary>
        /// <typeparam name="T">Incoming type</typeparam>
        /// <typeparam name="TR">Type of newly evaluated value.</typeparam>
        /// <param name="name">Name of incoming role.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="evaluateValueFunc">Function to compute newly evaluated value based on existing value.</param>
        /// <param name="shortDescription">Short description of evaluated role.</param>
        /// <param name="longDescription">Long description of evaluated role.</param>
        /// <returns>Function to retrieve value of evaluated value. Additional may also be retrieved from the context provided as parameter. E.g. via <see cref="DocumentedCommandBuilderContext.IsValueSet(string)"/>.</returns>
        public Func<DocumentedCommandBuilderContext, TR> AddActionMultiRole<T, TR>(string name, string valueName, Func<T, TR, TR> evaluateValueFunc, string shortDescription, string longDescription = null)
        {
            Func<DocumentedCommandBuilderContext, TR, TR> action = this.AddAction(name, valueName, shortDescription, longDescription, evaluateValueFunc, false, true, true);
            // Without any occurrence the result is default(TR). Otherwise it is whatever
            // evaluateValueFunc returned for the last occurrence, which was given the previous
            // result.
            return context => action(context, default(TR));
        }

        /// <summary>
        /// Handler for evaluated multi-values for new roles based on old roles or attributes.
        /// </summary>
        /// <typeparam name="T">Incoming type</typeparam>
        /// <typeparam name="TR">Type of newly evaluated value.</typeparam>
        /// <param name="name">Name of incoming role.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="evaluateValueFunc">Function to compute newly evaluated value based on existing value.</param>
        /// <param name="shortDescription">Short description of evaluated role.</param>
        /// <param name="longDescription">Long description of evaluated role.</param>
        /// <returns>Function to retrieve value of evaluated value. Additional may also be retrieved from the context provided as parameter. E.g. via <see cref="DocumentedCommandBuilderContext.IsValueSet(string)"/>.</returns>
        public Func<DocumentedCommandBuilderContext, IEnumerable<TR>> AddActionMultiRole<T, TR>(string name, string valueName, Func<T, TR> evaluateValueFunc, string shortDescription, string longDescription = null)
        {
            // The stored value starts as default(TR), which is null for a collection, so the
            // collection is created lazily on the first occurrence. Three roles of this name
            // produce one collection holding three evaluated values.
            Func<T, ICollection<TR>, ICollection<TR>> convertToList = (interpretedValue, collection) =>
            {
                if (collection == null)
                {
                    collection = new Collection<TR>();
                }

                collection.Add(evaluateValueFunc(interpretedValue));
                return collection;
            };

            Func<DocumentedCommandBuilderContext, ICollection<TR>, ICollection<TR>> action = this.AddAction(name, valueName, shortDescription, longDescription, convertToList, false, true, true);
            // When no role of this name occurred, the caller receives an empty collection and
            // never null.
            return context => action(context, new Collection<TR>());
        }

        /// <summary>
        /// Handler for evaluated values for new arguments based on old attributes or roles.
        /// </summary>
        /// <typeparam name="T">Incoming type</typeparam>
        /// <typeparam name="TR">Type of newly evaluated value.</typeparam>
        /// <param name="name">Name of incoming attribute.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="evaluateValueFunc">Function to compute newly evaluated value based on existing value.</param>
        /// <param name="shortDescription">Short description of evaluated attribute.</param>
        /// <param name="longDescription">Long description of evaluated attribute.</param>
        /// <returns>Function to retrieve value of evaluated value.</returns>
        public Func<DocumentedCommandBuilderContext, TR> AddActionArgument<T, TR>(string name, string valueName, Func<T, TR> evaluateValueFunc, string shortDescription, string longDescription = null)
        {
            Func<T, TR, TR> evaluateValueFuncWithHelperValue = (interpretedValue, helperValue) => evaluateValueFunc(interpretedValue);
            Func<DocumentedCommandBuilderContext, TR, TR> action = this.AddAction(name, valueName, shortDescription, longDescription, evaluateValueFuncWithHelperValue, true, true, false);
            // A missing argument yields default(TR). A repeated one keeps only the value evaluated
            // from its last occurrence.
            return context => action(context, default(TR));
        }

        /// <summary>
        /// Handler for evaluated multi-values for new arguments based on old attributes or roles.
        /// </summary>
        /// <typeparam name="T">Incoming type</typeparam>
        /// <typeparam name="TR">Type of newly evaluated value.</typeparam>
        /// <param name="name">Name of incoming attribute.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="evaluateValueFunc">Function to compute newly evaluated value based on existing value.</param>
        /// <param name="shortDescription">Short description of evaluated attribute.</param>
        /// <param name="longDescription">Long description of evaluated attribute.</param>
        /// <returns>Function to retrieve value of evaluated value.</returns>
        public Func<DocumentedCommandBuilderContext, TR> AddActionMultiArgument<T, TR>(string name, string valueName, Func<T, TR, TR> evaluateValueFunc, string shortDescription, string longDescription = null)
        {
            Func<DocumentedCommandBuilderContext, TR, TR> action = this.AddAction(name, valueName, shortDescription, longDescription, evaluateValueFunc, true, true, true);
            // This returns default(TR) when the argument never occurred. Otherwise it returns the
            // accumulated result of evaluateValueFunc across all occurrences.
            return context => action(context, default(TR));
        }

        /// <summary>
        /// Handler for evaluated multi-values for new arguments based on old attributes or roles.
        /// </summary>
        /// <typeparam name="T">Incoming type</typeparam>
        /// <typeparam name="TR">Type of newly evaluated value.</typeparam>
        /// <param name="name">Name of incoming attribute.</param>
        /// <param name="valueName">Name of evaluated value.</param>
        /// <param name="evaluateValueFunc">Function to compute newly evaluated value based on existing value.</param>
        /// <param name="shortDescription">Short description of evaluated attribute.</param>
        /// <param name="longDescription">Long description of evaluated attribute.</param>
        /// <returns>Function to retrieve the evaluated values.</returns>
        public Func<DocumentedCommandBuilderContext, IEnumerable<TR>> AddActionMultiArgument<T, TR>(string name, string valueName, Func<T, TR> evaluateValueFunc, string shortDescription, string longDescription = null)
        {
            // This works like the multi-role overload: the collection is created on the first
            // occurrence, and each further occurrence appends one evaluated value.
            Func<T, ICollection<TR>, ICollection<TR>> convertToList = (interpretedValue, collection) =>
            {
                if (collection == null)
                {
                    collection = new Collection<TR>();
                }

                collection.Add(evaluateValueFunc(interpretedValue));
                return collection;
            };

            Func<DocumentedCommandBuilderContext, ICollection<TR>, ICollection<TR>> action = this.AddAction(name, valueName, shortDescription, longDescription, convertToList, true, true, true);
            // When no attribute or role of this name occurred, the result is an empty collection.
            return context => action(context, new Collection<TR>());
        }

        /// <summary>
        /// Returns the child nodes which are not roles returned.
        /// </summary>
        /// <param name="shortDescription">Short description of the child nodes without role.</param>
        /// <param name="longDescription">A longer description of the child nodes without role.</param>
        /// <returns>A function returning the child nodes without role.</returns>
        public Func<DocumentedCommandBuilderContext, IEnumerable<XmlNode>> GetChildNodesWithoutRole(string shortDescription, string longDescription = null)
        {
            // After the first call the flag stays set for the lifetime of the builder, and every
            // later invocation collects elements without a role.
            if (!this.isChildNodeWithoutRoleActionSet)
            {
                this.isChildNodeWithoutRoleActionSet = true;
            }

            // The collection is filled per invocation of the command, so it must be read from the
            // context passed to CommandFunc.
            return context => context.ChildNodesWithoutRole;
        }

        /// <summary>
        /// Sets the return types of a command.
        /// </summary>
        /// <typeparam name="T">Type of return.</typeparam>
        /// <param name="shortDescription">Short description of return.</param>
        /// <param name="longDescription">Long description of return.</param>
        public void SetReturn<T>(string shortDescription, string longDescription = null)
        {
            this.command.SetReturn<T>(shortDescription, longDescription);
            // Each type is registered once. Calling SetReturn twice with the same T replaces the
            // predicate, while different types each add one accepted alternative.
            this.returnTypes[typeof(T)] = o => o is T;
        }

        /// <summary>
        /// Adds one or multiple index tags to the documented command.
        /// These index tags are used for the automatical parameter table generation with the <see cref="SimpleInterpreterDocumentation"/> generator.
        /// </summary>
        /// <param name="tags">Index tags to be added.</param>
        public void AddIndex(params string[] tags)
        {
            this.command.AddIndex(tags);
        }

        /// <summary>
        /// Provides a local license based on the <paramref name="licenseStrings"/>.
        /// The message labelled "InformationMissing" is logged as info if the license is missing.
        /// </summary>
        /// <param name="licenseStrings">Strings identifying the license which is to be checked.</param>
        /// <returns>Returns true if the license is valid. Otherwise false.</returns>
        public Func<bool> AddLicenseRequest(params string[] licenseStrings)
        {
            // "InformationMissing" is the message label logged when the license is missing.
            return this.AddLicenseRequestCustomMessage("InformationMissing", licenseStrings);
        }

        /// <summary>
        /// Provides a local license based on the <paramref name="licenseStrings"/>.
        /// A custom message is logged if the license is missing.
        /// If <paramref name="messageLabel"/> is null the license is checked without an info message.
        /// </summary>
        /// <param name="messageLabel">Message label of the string which is to be logged if the license is missing.</param>
        /// <param name="licenseStrings">Strings identifying the license which is to be checked.</param>
        /// <returns>Returns true if the license is valid. Otherwise false.</returns>
        public Func<bool> AddLicenseRequestCustomMessage(string messageLabel, params string[] licenseStrings)
        {
            // The license strings are joined with "|" into one group key. For example, {"A", "B"}
            // becomes "A|B".
            StringBuilder builder = new StringBuilder();
            bool isFirst = true;
            bool isInitialized = false;
            foreach (var licenseString in licenseStrings)
            {
                isInitialized = true;
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    builder.Append("|");
                }

                builder.Append(licenseString);
            }

            string licenseManagerString = builder.ToString();
            if (!isInitialized)
            {
                // Passing no license strings gives a check that always reports the license as
                // missing, without logging.
                return () => false;
            }

            // The license is checked again on every call of the returned function, not once when
            // the builder is set up.
            return () =>
            {
                // The group is disposed through the VoidFunctor at the end of every check.
                using (IDisposable group = LManager.Group(new VoidFunctor<IDisposable>(d => d.Dispose()), new[] { licenseManagerString }))
                {
                    bool isGroupValid = LManager.ApplyComplex(group);
                    // A null messageLabel suppresses logging. The result is still returned.
                    if (!isGroupValid && messageLabel != null)
                    {
                        string license = LManager.Description(group).FirstOrDefault();
                        IMessageHandling messageHandling = MessageHandlingFactory.GetMessageHandlingInstance("AccessSupport");
                        // When no message handling instance is available, the missing license is
                        // not logged but false is still returned.
                        if (messageHandling != null)
                        {
                            messageHandling.Info(messageLabel, new Pair<string, object>[] { MessageHandlingHelper.Arg(messageHandling, "lstring", license) });
                        }
                    }

                    return isGroupValid;
                }
            };
        }

        /// <summary>
        /// Gets the <see cref="DocumentedCommand"/> which is built by this builder.
        /// </summary>
        public DocumentedCommand Command
        {
            get
            {
                return this.command;
            }
        }

        /// <summary>
        /// Sets the short description of the command.
        /// </summary>
        public string ShortDescription
        {
            // This property is write-only and forwards directly to the command.
            set => this.command.ShortDescription = value;
        }

        /// <summary>
        /// Sets the long description of the command.
        /// </summary>
        public string LongDescription
        {
            // This property is write-only and forwards directly to the command.
            set => this.command.LongDescription = value;
        }

        /// <summary>
        /// Function called when all possible parameters are interpreted.
        /// It can be used to perform the command.
        /// ExecutionFunc can be null if this is a pure documented command.
        /// </summary>
        /// <remarks>
        /// Internally this is called before the return value of the command is checked with <see cref="returnTypes"/>. Changing <see cref="returnTypes"/> will hence retrieve the updated version.
        /// </remarks>
        public Func<DocumentedCommandBuilderContext, object> CommandFunc
        {
            private get;
            set;
        }

        /// <summary>
        /// Utilization functionality structuring the execution of the provided command and implementing the correct handling for interpreted values.
        /// Called if the command is hit.
        /// </summary>
        /// <param name="simpleInterpreter"><see cref="SimpleInterpreter"/> in which node was hit.</param>
        /// <param name="incomingNode"><see cref="XmlNode"/> of hit node.</param>
        /// <returns>Value returned by the executed command. Typically null. Please consult docu of concrete command.</returns>
        private object DocumentedCommandActionFunctor(SimpleInterpreter simpleInterpreter, XmlNode incomingNode)
        {
            // A new context is created for every invocation, so no values leak between two
            // executions of the same command.
            DocumentedCommandBuilderContext context = new DocumentedCommandBuilderContext(simpleInterpreter, incomingNode);

            // A null node returns null without running CommandFunc.
            if (incomingNode == null)
            {
                return null;
            }

            // Interpret attributes
            if (incomingNode.Attributes != null)
            {
                foreach (XmlAttribute attribute in incomingNode.Attributes)
                {
                    // Only the local name is matched, so an attribute with a namespace prefix is
                    // looked up without the prefix. Attributes without a declared action are
                    // ignored.
                    string name = attribute.LocalName;
                    string value = attribute.Value;
                    this.ExecuteParameterAction(name, value, this.attributeAction, context);
                }
            }

            // Interpret child nodes.
            foreach (XmlNode childNode in incomingNode.ChildNodes)
            {
                string role = null;
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    role = simpleInterpreter.GetRoleAttribute(childNode);
                }

                // An element without a role attribute is not interpreted. It is kept only if
                // GetChildNodesWithoutRole was called, and otherwise it is dropped. Other nodes,
                // such as text or comments, have no role and are skipped.
                if (role == null && childNode.NodeType == XmlNodeType.Element)
                {
                    if (this.isChildNodeWithoutRoleActionSet)
                    {
                        context.ChildNodesWithoutRole.Add(childNode);
                    }
                }
                else if (role != null)
                {
                    // The child is interpreted before its role is looked up, so interpretation
                    // runs even for roles the command does not declare.
                    object value = simpleInterpreter.Interpret(childNode);
                    // A role the command does not declare leaves the context unchanged.
                    if (!this.ExecuteParameterAction(role, value, this.roleAction, context))
                    {
                        _ = $"The role {role} of a child node is not documented by the command. The child is ignored.";
                    }
                }
            }

            // We can assume that all values provided by consumer are set.
            object returned = this.CommandFunc?.Invoke(context);

            // A null result is returned without consulting returnTypes.
            if (returned == null)
            {
                return returned;
            }

            // Check whether the return matches the description.
            bool returnedExpectedValue = false;
            // One matching predicate is enough. The order of checks follows dictionary
            // enumeration.
            foreach (var returnType in this.returnTypes)
            {
                returnedExpectedValue = returnType.Value(returned);
                if (returnedExpectedValue)
                {
                    break;
                }
            }

            // This only applies when return types were declared and none matched. The returned
            // value is passed on unchanged in every case.
            if (!returnedExpectedValue && this.returnTypes.Count != 0)
            {
                StringBuilder builder = new StringBuilder();
                bool isFirst = true;
                foreach (var type in this.returnTypes.Keys)
                {
                    if (!isFirst)
                    {
                        builder.Append(" or ");
                    }

                    builder.Append(type);
                    isFirst = false;
                }
            }

            return returned;
        }

        /// <summary>
        /// Executes the action dependent on whether a role or attribute should be handled.
        /// </summary>
        /// <param name="name">Key used to identify the matching action in dictionaries.</param>
        /// <param name="value">Interpreted value.</param>
        /// <param name="actionDictionary">Dictionary holding action.</param>
        /// <param name="context">Context in which the assignment takes place.</param>
        /// <returns>True if action was found. Otherwise false.</returns>
        private bool ExecuteParameterAction(string name, object value, IDictionary<string, Func<object, object, object>> actionDictionary, DocumentedCommandBuilderContext context)
        {
            if (!actionDictionary.TryGetValue(name, out Func<object, object, object> action))
            {
                // Not a known action
                return false;
            }

            // Names registered with a separate valueName store their result under that valueName.
            // All other names store it under their own name.
            if (!this.parameterNameMapping.TryGetValue(name, out string parameterName))
            {
                // No mapping
                parameterName = name;
            }

            // The first occurrence of a parameter has no stored value yet, so it starts from the
            // factory registered in parameterTypes. That is default(T) for single values and a
            // fresh List<T> for multi-parameters. Later occurrences receive the value built so
            // far, and this is how multi-parameters accumulate.
            if (!context.TryGetValue(parameterName, out object helperValue))
            {
                // This is looked up under the mapped name. AddAction registers the type under
                // valueName, and only parameterNameMapping links the XML name to it, so both
                // lookups must use the same key.
                helperValue = this.parameterTypes[parameterName].Item2();
            }

            // The action always receives the current value for this name and returns the
            // replacement. Single-value actions ignore the old value, so a repeated attribute or
            // role simply overwrites the earlier one.
            helperValue = action(value, helperValue);

            context.SetValue(parameterName, helperValue);
            return true;
        }

        /// <summary>
        /// Generic method called before an attribute is created. It performs no checks.
        /// </summary>
        /// <typeparam name="T">Type of new attribute.</typeparam>
        /// <param name="name">Name of new attribute.</param>
        private void CheckAttributeType<T>(string name)
        {
            // Nothing to check any more.
        }

        /// <summary>
        /// Checks whether the type can be converted to string.
        /// This is, if it is considered an attribute and not as a role.
        /// </summary>
        /// <typeparam name="T">Type to be evaluated.</typeparam>
        /// <returns>True if it can be converted from string. Otherwise false.</returns>
        private static bool IsAttributeType<T>()
        {
            // The check for object is needed because the converter for object does not accept
            // strings, yet an object parameter should still accept a raw attribute string.
            return TypeDescriptor.GetConverter(typeof(T)).CanConvertFrom(typeof(string)) || (typeof(T) == typeof(object));
        }

        /// <summary>
        /// Adding the parameter type of a parameter.
        /// </summary>
        /// <typeparam name="T">Type of the parameter.</typeparam>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="checkUniqueName">True if the name should be checked for being new. Otherwise false.</param>
        private void AddParameterType<T>(string name, bool checkUniqueName)
        {
            this.AddParameterType1<T>(name, checkUniqueName, () => default(T));
        }

        /// <summary>
        /// Adding the parameter type of a parameter.
        /// </summary>
        /// <typeparam name="T">Type of the parameter.</typeparam>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="checkUniqueName">True if the name should be checked for being new. Otherwise false.</param>
        private void AddParameterTypeMultiple<T>(string name, bool checkUniqueName)
        {
            this.AddParameterType1<T>(name, checkUniqueName, () => new List<T>());
        }

        /// <summary>
        /// Adds the parameter type if no parameter of the same name exists yet.
        /// </summary>
        /// <typeparam name="T">Type of parameter.</typeparam>
        /// <param name="name">Name of parameter.</param>
        /// <param name="checkUniqueName">True if name should be checked for being unique. Otherwise false.</param>
        /// <param name="defaultValueFunc">Function to evaluate default value of type.</param>
        private void AddParameterType1<T>(string name, bool checkUniqueName, Func<object> defaultValueFunc)
        {
            // The first registration of a name wins and later ones are ignored, including ones
            // with a different type. Two AddAction calls sharing a valueName therefore share one
            // slot, typed and initialised by the first.
            if (this.parameterTypes.TryGetValue(name, out Tuple<Type, Func<object>> existing))
            {
                // We don't need to distinguish roles and attributes because an attribute can't be overwritten by a role and vice versa.
                // Validating the already defined value is ignored at the moment, because we don't know if it is an attribute or role.
                return;
            }

            this.parameterTypes.Add(name, Tuple.Create(typeof(T), defaultValueFunc));
        }

        /// <summary>
        /// Generic method for converting a value into its interpreted type.
        /// </summary>
        /// <typeparam name="T">Type to convert into.</typeparam>
        /// <param name="value">Value to be converted.</param>
        /// <returns>The converted value or the default of <typeparamref name="T"/> if it cannot be converted.</returns>
        private T ConvertValue<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            try
            {
                // The TypeConverter is tried first and a plain cast second. A string arriving for
                // a string parameter therefore still goes through the string converter, and a
                // value of a non-convertible type is passed through only when it already is a T.
                if (converter.CanConvertFrom(value.GetType()))
                {
                    return (T)converter.ConvertFrom(value);
                }

                if (value is T)
                {
                    return (T)value;
                }
            }
            catch (Exception)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Helper method converting a value into its interpreted type and adding it to the underlying list.
        /// </summary>
        /// <typeparam name="T">Type to be converted into.</typeparam>
        /// <param name="newValue">value to be converted.</param>
        /// <param name="oldValue">List in which the converted value is to be stored.</param>
        /// <returns>The list containing the converted value.</returns>
        private object ConvertValueAndAddToList<T>(object newValue, object oldValue)
        {
            // oldValue must be the List<T> from AddParameterTypeMultiple. Any other type makes
            // this cast throw.
            List<T> list = (List<T>)oldValue;
            list.Add(this.ConvertValue<T>(newValue));
            return list;
        }

        /// <summary>
        /// Utilization function of generic Add methods.
        /// Should not be called directly.
        /// </summary>
        /// <typeparam name="T">Type of the requested value.</typeparam>
        /// <param name="context">Context in which the parameter should be retrieved.</param>
        /// <param name="name">Name of the parameter to be returned.</param>
        /// <param name="defaultValue">Value to be returned if the value is not set.</param>
        /// <returns>Value of parameter from <paramref name="context"/> with name <paramref name="name"/>.</returns>
        private static T ContextGetValue<T>(DocumentedCommandBuilderContext context, string name, T defaultValue)
        {
            if (!context.TryGetValue(name, out object val))
            {
                return defaultValue;
            }
            else
            {
                // The stored object is cast to the type requested by the accessor. A name
                // registered with another type throws InvalidCastException here.
                return (T)val;
            }
        }
    }
}
