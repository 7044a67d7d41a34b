/*
 * Generates code for a block's ports by attaching per-port read and write code generators to a
 * code writer. The constructor registers GetWritePortCode and GetReadPortCode as the writer's
 * callbacks, and those methods find the port, by name or by object, and use the generators stored
 * for it. GetCodeWriter or PrepareOutPort fill the name table and, for out-ports with no generator
 * of their own, create a pair through PrepareReadWriteFunctor; the C++ setup declares a local
 * variable for each such port. Reading an in-port with no generator falls back to its
 * predecessor's reader, so an in-port reads the variable of the out-port feeding it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.CodeWriter
{
    ///<summary>
    /// This can be used to do the porting from ports to variables for example!
    /// 
    /// It needs a block which is able to provide its ports
    /// For every port it needs
    ///      a) Read code functor ( that function gets the port and the expected type and returns the corresponding code)
    ///      b) write code functor (that code gets the port and the value and returns the corresponding code)
    /// 
    /// In categorie of Types this used for the objType of object-based IODescription  interfaces as asked for in IFunctorBasedCodeWriter
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PortCodeGenerator<B, P>
    {
        //For porting local variables, see the "define" expression

        Functor<B, IEnumerable<P>> attachedPortsFunctor;

        /// <summary>
        /// Selects which ports GetCodeWriter prepares; only out-ports get their own storage.
        /// </summary>
        Functor<P, bool> isOutPortFunctor;

        // gets the type of the port as a string
        Functor<P, string> portTypeFunctor;

        //Gets the predecessor of a port
        Functor<P, P> predecessorFunctor;

        /// <summary>
        /// Supplies a reader for a port that has no stored entry; reads fall back to it, and it may
        /// return null.
        /// </summary>
        Functor<P, Functor<P, string, string>> getReadCodeFunctorFunctor;
        ExtendedDictionary<P, Functor<P, string, string>> readCodeFunctorDict;
       
        /// <summary>
        /// Supplies a writer for a port on a lookup miss, and its result also decides whether a
        /// port still needs storage prepared.
        /// </summary>
        Functor<P, Functor<P, string, string>> getWriteCodeFunctorFunctor;
        ExtendedDictionary<P, Functor<P, string, string>> writeCodeFunctorDict;

        /// <summary>
        /// Called with the writer, port and port name; returns the write generator first and the
        /// read generator second.
        /// </summary>
        Functor<ICodeWriter, P, string, Pair<Functor<P, string, string>, Functor<P, string, string>>> prepareReadWriteFunctors;
        Functor<P, string> portNameFunctor;
        /// <summary>
        /// Rebuilt on every GetCodeWriter call, so lookups by name only cover the last block
        /// prepared.
        /// </summary>
        ExtendedDictionary<string, P> namePortDict;
        ICodeWriter relevantCodeWriter;

        #region CPP statics
        public static string GetCPPDefineLocalVariable(string type, string varName)
        {
            return type + " " + varName + ";\n";
        }
        public static string GetCPPWriteToVariable(string varName, string v)
        {
            return varName + " = " + v + ";\n";
        }
        /// <summary>
        /// For example, a variable v of type int read as double gives "(double)v", while read as
        /// int it gives plain "v".
        /// </summary>
        public static string GetCPPReadVariable(string varName, string type, string expectedType)
        {
            if (expectedType == type)
                return varName;

            return "(" + expectedType + ")" + varName;
        }
        #endregion

        #region Utility

        /// <summary>
        /// A string argument is taken as a port name and looked up in the table GetCodeWriter
        /// fills; anything else must already be a P.
        /// </summary>
        private P GetPort(Type objType, object obj)
        {
            P port;
            if (objType == typeof(string))
            {
                string name = (string)obj;
                port = namePortDict[name];
            }
            else
                port = (P)obj;

            return port;
        }
        private Functor<P, string, string> GetReadCodeFunctor(P port)
        {
            if (GetReadCodeFunctorFunctor != null)
                return GetReadCodeFunctorFunctor.Invoke(port);

            return null;
        }
        private Functor<P, string, string> GetWriteCodeFunctor(P port)
        {
            if (GetWriteCodeFunctorFunctor != null)
                return GetWriteCodeFunctorFunctor.Invoke(port);
            return null;
        }
        private string GetPortName(P port)
        {
            if (PortNameFunctor != null)
                return PortNameFunctor.Invoke(port);
            return string.Empty;
        }
        private string GetPortType(P port)
        {
            return portTypeFunctor.Invoke(port);
        }
        #endregion

        #region Main interface methods
        public Functor<P, P> PredecessorFunctor { get { return predecessorFunctor; } set { predecessorFunctor = value; } }
        public Functor<P, Functor<P, string, string>> GetReadCodeFunctorFunctor { get { return getReadCodeFunctorFunctor; } set { getReadCodeFunctorFunctor = value; } }
        public Functor<P, Functor<P, string, string>> GetWriteCodeFunctorFunctor { get { return getWriteCodeFunctorFunctor; } set { getWriteCodeFunctorFunctor = value; } }
        public Functor<ICodeWriter, P, string, Pair<Functor<P, string, string>, Functor<P, string, string>>> PrepareReadWriteFunctor { get { return prepareReadWriteFunctors; } set { prepareReadWriteFunctors = value; } }

        /// <summary>
        /// Sets up storage as C++ locals: each prepared port gets a uniquely named variable
        /// declared right away through the writer, and the returned writer and reader both capture
        /// that variable name and the port's type.
        /// </summary>
        public void InitializePrepareReadWriteFunctorForCPPLocalVariables()
        {
            PrepareReadWriteFunctor = new Functor<ICodeWriter,P,string,Pair<Functor<P, string, string>, Functor<P, string, string>>>(
                delegate(ICodeWriter cW, P port, string name)
                {
                    string localVariable = cW.GetUniqueName(name, "LocalVariable");
                    string type = GetPortType(port);

                    // The declaration is written while the port is being prepared, so it comes
                    // before any code that writes or reads the variable.
                    cW.WriteCode(GetCPPDefineLocalVariable(type, localVariable));

                    Functor<P, string, string> writeFunctor = new Functor<P, string, string>(
                            delegate(P port1, string value1)
                            {
                                return GetCPPWriteToVariable(localVariable, value1);
                            }
                        );
                    Functor<P, string, string> readFunctor = new Functor<P, string, string>(
                        delegate(P port1, string expectedType)
                        {
                            return GetCPPReadVariable(localVariable, type, expectedType);
                        }
                    );

                    return FTuple.Get(writeFunctor, readFunctor);
                }
            );
        }

        public Functor<P, string> PortNameFunctor { get { return portNameFunctor; } set { portNameFunctor = value; } }

        #endregion
        #region Constructor
        /// <summary>
        /// Takes the ports from the network and uses the first outer predecessor of a port as the
        /// port it reads from.
        /// </summary>
        public PortCodeGenerator(FunctorBasedCodeWriter cW, IDataflowNetwork<B, P> dFN, Functor<P, bool> isOutPortFunctor, Functor<P, string> portTypeFunctor, Functor<P, string> portNameFunctor)
            :this(cW, dFN.GetPorts, isOutPortFunctor, portTypeFunctor, portNameFunctor, new Functor<P,P>(
                delegate(P port)
                {
                    return dFN.GetOuterPredecessors(port).AccessIndex(0);
                }
            ), dFN.PortEqualityComparer)
        {

        }
        public PortCodeGenerator(FunctorBasedCodeWriter cW, Functor<B, IEnumerable<P>> attachedPortsFunctor, Functor<P, bool> isOutPortFunctor, Functor<P, string> portTypeFunctor, Functor<P, string> portNameFunctor, Functor<P, P> predecessorFunctor, IEqualityComparer<P> eC)
        {
            relevantCodeWriter = cW;

            // From here on the writer routes port reads and writes back into this instance.
            cW.GetWritePortCodeFunctor = new Functor<Type, object, string, string>(GetWritePortCode);
            cW.GetReadPortCodeFunctor = new Functor<Type, object, string, string>(GetReadPortCode);

            this.attachedPortsFunctor = attachedPortsFunctor;
            this.isOutPortFunctor = isOutPortFunctor;
            this.portTypeFunctor = portTypeFunctor;
            this.portNameFunctor = portNameFunctor;
            this.predecessorFunctor = predecessorFunctor;

            this.namePortDict = new ExtendedDictionary<string, P>();
            // Both tables use the given comparer, so ports that are equal under it share one
            // entry.
            this.readCodeFunctorDict = new ExtendedDictionary<P, Functor<P, string, string>>(eC, null);
            // On a lookup miss the read functor comes from GetReadCodeFunctorFunctor. If that
            // property is not set, a miss gives null.
            readCodeFunctorDict.SetDefaultFunction(
                    new Functor<P, Functor<P, string, string>>(
                    delegate(P port1)
                    {
                        return GetReadCodeFunctor(port1);
                    }
                ));
            
            this.writeCodeFunctorDict = new ExtendedDictionary<P, Functor<P, string, string>>(eC, null);
            // For writes, a miss calls GetWriteCodeFunctorFunctor, which must be set first.
            writeCodeFunctorDict.SetDefaultFunction(
                    new Functor<P, Functor<P, string, string>>(
                    delegate(P port1)
                    {
                       return GetWriteCodeFunctorFunctor.Invoke(port1);
                    }
                ));
        }
        #endregion

        #region Main routines

        /// <summary>
        /// Steps run per port: record its name, then for an out-port with no writer from
        /// GetWriteCodeFunctorFunctor, build a pair with PrepareReadWriteFunctor, which must be
        /// set. The C++ setup thus writes one declaration per such out-port before the block's
        /// code. The writer returned is the one given to the constructor.
        /// </summary>
        public ICodeWriter GetCodeWriter(B block)
        {
            namePortDict = new ExtendedDictionary<string, P>();
            // We could also define inside out ports
            foreach (P port in attachedPortsFunctor.Invoke(block))
            {
                string name = portNameFunctor.Invoke(port);
                namePortDict[name] = port;

                // If we do local variables...
                if(isOutPortFunctor.Invoke(port))
                if (GetWriteCodeFunctor(port) == null)
                {
                    // This calls the field directly, so a PrepareReadWriteFunctor assigned later
                    // takes effect here too.
                    Pair<Functor<P, string, string>, Functor<P, string, string>> pair = prepareReadWriteFunctors.Invoke(relevantCodeWriter, port, name);
                    writeCodeFunctorDict[port] = pair.First;
                    readCodeFunctorDict[port] = pair.Second;
                }

            }


            return relevantCodeWriter;
        }

        /// <summary>
        /// Prepares one port on demand, like a single step of GetCodeWriter, but with the given
        /// writer and GetPortName, which yields an empty name when PortNameFunctor is unset.
        /// </summary>
        public void PrepareOutPort(ICodeWriter cW, P port)
        {
            if (GetWriteCodeFunctor(port) != null)
                return;

            Pair<Functor<P, string, string>, Functor<P, string, string>> pair = PrepareReadWriteFunctor.Invoke(cW, port, GetPortName(port));
            writeCodeFunctorDict[port] = pair.First;
            readCodeFunctorDict[port] = pair.Second;
        }

        /// <summary>
        /// The writer comes from the stored pair or, failing that, from GetWriteCodeFunctorFunctor.
        /// </summary>
        public string GetWritePortCode(Type objType, object obj, string v)
        {
            P port = GetPort(objType, obj);

            return writeCodeFunctorDict[port].Invoke(port, v);
        }

        /// <summary>
        /// The reading port's own type is passed as the expected type even when the read falls back
        /// to a predecessor. For example, a double in-port fed by an int out-port stored in local
        /// variable L reads as "(double)L".
        /// </summary>
        public string GetReadPortCode(Type objType, object obj, string contextId)
        {
            P port = GetPort(objType, obj);
            string type = portTypeFunctor.Invoke(port);
            
            Functor<P, string, string> readCodeFunctor = readCodeFunctorDict[port];
            if (readCodeFunctor != null)
                return readCodeFunctor.Invoke(port, type);
            else
            {
                // Used when neither a stored reader nor GetReadCodeFunctorFunctor gives one, which
                // is the normal case for in-ports.
                P port1 = predecessorFunctor.Invoke(port);
                readCodeFunctor = readCodeFunctorDict[port1];
                return readCodeFunctor.Invoke(port1, type);
            }

        }
        #endregion
    }
}
