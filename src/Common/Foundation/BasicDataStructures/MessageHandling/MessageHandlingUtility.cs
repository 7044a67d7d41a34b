using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.MessageHandling
{
    /**
 * @short Implementaion of {@link IFunctor} by concatenating a sequence of templates
 * 
 * This class is intended to handle message templates from XML configuration files in a uniform way.
 */
    internal class MessageTemplate : IFunctor<IFunction<string, object>, object>
    {
        /**
         * Parsing strings that contain fixed parts and place holders to a set of {@link IFunctor} that can produce
         * the same result by calling {@link IFunction#apply} on all result via a {@link IMessageCollector}.
         * <ul>
         * <li>The parameter sT contains the string template 
         * <li>The parameter adder somewhere collects all {@link IFunctor messageParts}
         * <li>All fixed parts must be instances of {@link IFunctor#apply <IFunctor{IFunction{String,Object},Object>).apply} and
         * must result in a {@link String}. These parts ar put together
         * to a {@link String} by string concatenation. A fixex part just returns a Sting. 
         * <li>All place holders have to occour in pairs, surounded with the port delimiter ('%'). The enclosed
         * text is handle like an idendifier and can be use to obtain an arbitray object via {@link IFunction#apply}
         * (e.g. usually by a {@link IMessageCollector}. The {@link IFunctor} part produced for a place 
         * holder just returns the obtained objets return by IFunction.apply</li>
         * </ul>
         * @param sT the string template
         * @param adder somewhere to collect all {@link IFunctor}s that have to be applied
         */
        public static void ParseStringTemplate(string sT, VoidFunctor<Functor<IFunction<string, object>, object>> adder)
        {
            int i = 0;
            int j = 0;
            // j is the start of the text not yet consumed; each loop consumes one literal run plus
            // one %...% pair. Example: "a%x%b" gives parts "a", lookup of x, then "b" after the
            // loop.
            while ((i = sT.IndexOf('%', j)) >= 0)
            {
                // Skips an empty literal when a '%' directly follows the previous placeholder.
                if (j != i)
                {
                    string s = sT.Substring(j, i - j);
                    // s is declared inside the loop body, so each lambda captures its own copy
                    // rather than the last value.
                    adder(f => s);
                }
                int k = sT.IndexOf('%', i + 1);
                // A lone '%' with no closing partner is rejected; i is passed along so the error
                // can point at it.
                if (k < 0)
                {
                    throw new ExceptionBase("String template has unbalanced '%'", null, sT, i);
                }
                else if (k == i + 1)
                {
                    adder(f => "%");
                }
                else
                {
                    string s = sT.Substring(i + 1, k - i - 1);
                    // The name between the delimiters is looked up per call, so one parsed
                    // template can be applied to many argument sets.
                    adder(f => f.Apply(s)); //f.Apply() result might be null
                }
                j = k + 1;
            }
            // Trailing text after the last placeholder; an empty template produces no parts and
            // yields an empty string.
            if (j < sT.Length)
            {
                string rest = sT.Substring(j);
                adder(f => rest);
            }
        }
        /**
         * Convenience method that calls {@link #parseStringTemplate(String, VoidFunctor)} with an adder method and returns
         * the result as an IFunctor
         * @param sT the string template
         */
        public static IFunctor<IFunction<string, object>, object> ParseStringTemplate(string sT)
        {
            List<Functor<IFunction<string, object>, object>> result = new List<Functor<IFunction<string, object>, object>>();
            ParseStringTemplate(sT, result.Add);
            return new MessageTemplate(result);
        }

        /// <summary>
        /// Builds a template from the optional Text attribute followed by each interpreted child,
        /// in document order.
        /// </summary>
        static public object InterpretMessageTemplate(XmlNode node, SimpleInterpreter.SimpleInterpreter sI)
        {
            List<Functor<IFunction<string, object>, object>> result = new List<Functor<IFunction<string, object>, object>>();
            string s = sI.GetStringAttribute(node, "Text", null);
            if (s != null)
            {
                // add any text in template
                ParseStringTemplate(s, result.Add);
            }
            // Children are matched in order: a delegate is used as is, an IFunctor via its Apply,
            // and any other value becomes a constant part.
            foreach (Object child in sI.GetInterpretAllChildren(node))
            {
                Functor<IFunction<string, object>, object> child0 = child as Functor<IFunction<string, object>, object>;
                if (child0 != null)
                {
                    result.Add(child0);
                }
                else
                {
                    IFunctor<IFunction<string, object>, object> child1 = child as IFunctor<IFunction<string, object>, object>;
                    if (child1 != null)
                    {
                        result.Add(child1.Apply);
                    }
                    else
                    {
                        // child is the foreach variable, so each lambda captures its own element.
                        result.Add(x => child);
                    }
                }
            }
            return new MessageTemplate(result);
        }

        /// <summary>
        /// Interprets a format attribute that is applied to the value of each named argument given by the children
        /// </summary>
        /// <param name="node"></param>
        /// <param name="sI"></param>
        /// <returns>A functor that for a particular set of named arguments concatenates the formatted values</returns>
        static public object InterpretFormatArgTemplate(XmlNode node, SimpleInterpreter.SimpleInterpreter sI)
        {
            // Format is required; each child's string form names an argument whose value is
            // formatted with it.
            string format = sI.GetStringAttribute(node, "Format", null);
            if (format == null)
            {
                throw new ExceptionBase("Not Format provided", null, node);
            }
            object[] children = sI.GetInterpretAllChildren(node);

            // Children are interpreted once here; the returned functor only does lookups and
            // formatting per call.
            return new Functor<IFunction<string, object>, object>(args =>
            {
                StringBuilder sB = new StringBuilder();

                for (int i = 0; i < children.Length; i++)
                {
                    // The format receives a single argument, so it may reference only {0}. With
                    // format "[{0}]" and children a, b it produces "[1][2]" when a=1 and b=2.
                    sB.AppendFormat(format, args.Apply(children[i].ToString()));

                }

                return sB.ToString();
            });
        }
        private IEnumerable<Functor<IFunction<string, object>, object>> messageParts;

        public MessageTemplate(IEnumerable<Functor<IFunction<string, object>, object>> eN)
        {
            messageParts = eN;
        }
        /// <summary>
        /// A null part result is appended as nothing, because StringBuilder.Append ignores null.
        /// </summary>
        public object Apply(IFunction<string, object> args)
        {
            StringBuilder sB = new StringBuilder();
            foreach (var mP in messageParts)
            {
                sB.Append(mP(args));

            }
            return sB.ToString();
        }
    }
    /**
     * @short implementation of IMessageHandling
     * 
     * Methods do not do very much but handle the forwarding of the corresponding calles to the magentic
     * [labelded]Configuration.
     */
    [ComVisible(false)]
    public class SimpleMessageHandling : MessageHandlingBase
    {
        /// <summary>
        /// Fixed namespace that is prepended to every forwarded call, so several handlers can share
        /// one namespaced handler under separate namespaces.
        /// </summary>
        string labelNamespace;
        SimpleNamespacedMessageHandling simpleNamespacedMessageHandling;
        public SimpleMessageHandling(string labelNamespace, SimpleNamespacedMessageHandling sNMH)
        {
            this.labelNamespace = labelNamespace;
            simpleNamespacedMessageHandling = sNMH;
        }

        public override void CreateContext1(string label, IList<Pair<string, object>> namedArgs)
        {
            simpleNamespacedMessageHandling.CreateContext1(labelNamespace, label, namedArgs);
        }

        public override IMessageContext PeekContext1(string label, IList<Pair<string, object>> namedArgs)
        {
            return simpleNamespacedMessageHandling.PeekContext1(labelNamespace, label, namedArgs);
        }

        public override void PopContext1(string label, IList<Pair<string, object>> namedArgs)
        {
            simpleNamespacedMessageHandling.PopContext1(labelNamespace, label, namedArgs);
        }

        public override void PushContext1(string label, IMessageContext context, IList<Pair<string, object>> namedArgs)
        {
            simpleNamespacedMessageHandling.PushContext1(labelNamespace, label, context, namedArgs);
        }

        public override IMessageContextStack GetCurrentMessageContextStack(string label)
        {
            return simpleNamespacedMessageHandling.GetMessageContextStack(labelNamespace, label);
        }

        public override void SetMessageContextStack(string label, IMessageContextStack msgCxtStack)
        {
            simpleNamespacedMessageHandling.SetMessageContextStack(labelNamespace, label, msgCxtStack);
        }

        public override void Info1(string label, IList<Pair<string, object>> namedArgs)
        {
            simpleNamespacedMessageHandling.Info1(labelNamespace, label, namedArgs);
        }

        public override void Trace1(string label, IList<Pair<string, object>> namedArgs)
        {
            simpleNamespacedMessageHandling.Trace1(labelNamespace, label, namedArgs);
        }

        public override void InitializeThread1(string label, IList<Pair<string, object>> namedArgs)
        {
            simpleNamespacedMessageHandling.InitializeThread1(labelNamespace, label, namedArgs);
        }
    }
}
