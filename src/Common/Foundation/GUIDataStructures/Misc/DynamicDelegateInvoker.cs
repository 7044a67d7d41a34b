/*
 * Starts each target of a multicast delegate asynchronously through its delegate type's
 * `BeginInvoke`, without knowing the signature at compile time. For each delegate type,
 * `DelegateWrapper<T>` emits thunks of the form `(target, object[])` with `DynamicMethod`. Each
 * thunk checks the argument count, unpacks and casts the arguments, calls the real method, and
 * writes back by-ref values. `BeginInvoke` appends the completion callback and a state array of
 * delegate and handler. `AsyncCallCompleted` reads that state back and passes the matching
 * `EndInvoke` call, the result and the handler to `EndInvoker`.
 */
using System;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using System.Reflection;
  using System.Reflection.Emit;
  using System.Runtime.InteropServices;
  using torneTec.Common.Foundation.BasicDataStructureInterfaces;
  using torneTec.Common.Foundation.Misc;

  [ComVisible(false)]
  public static partial class DynamicDelegateInvoker {
    /// <summary>
    /// Each invocation-list entry is started separately, so each target gets its own async call and
    /// its own completion callback. Here the handler is null and `TException` is fixed to
    /// `Exception`. A `del` that is not a delegate does nothing.
    /// </summary>
    public static void BeginInvoke<TDelegate>(TDelegate del, params object[] args) where TDelegate : class {
      Delegate multicastDelegate = del as Delegate;
      if(multicastDelegate != null) {
        foreach(Delegate syncDelegate in multicastDelegate.GetInvocationList()) {
          TDelegate invokeDelegate = syncDelegate as TDelegate;
          if(invokeDelegate != null) {
            DelegateWrapper<TDelegate>.Instance.BeginInvoke(invokeDelegate, args, AsyncCallCompleted<TDelegate, Exception>, new object[] { invokeDelegate, null });
          }
        }
      }
    }

    /// <summary>
    /// Same as the overload above, but the handler and the exception type are carried to
    /// `EndInvoker` through the state array and the generic arguments.
    /// </summary>
    public static void BeginInvoke<TDelegate, TException>(TDelegate del, VoidFunctor<InvokeExceptionInfo<TDelegate>> expHandler, params object[] args) where TDelegate : class where TException : Exception {
      Delegate multicastDelegate = del as Delegate;
      if(multicastDelegate != null) {
        foreach(Delegate syncDelegate in multicastDelegate.GetInvocationList()) {
          TDelegate invokeDelegate = syncDelegate as TDelegate;
          if(invokeDelegate != null) {
            DelegateWrapper<TDelegate>.Instance.BeginInvoke(invokeDelegate, args, AsyncCallCompleted<TDelegate, TException>, new object[] { invokeDelegate, expHandler });
          }
        }
      }
    }

    private static void AsyncCallCompleted<TDelegate, TException>(IAsyncResult asyncResult) where TDelegate : class where TException : Exception {
      // The state is the two-element array built by both `BeginInvoke` overloads: the single
      // target delegate, then the handler or null.
      object[] cb = asyncResult.AsyncState as object[];
      TDelegate del = cb[0] as TDelegate;

      VoidFunctor<InvokeExceptionInfo<TDelegate>> expHandler = null;
      if(cb.Length == 2) {
        expHandler = cb[1] as VoidFunctor<InvokeExceptionInfo<TDelegate>>;
      }

      if(del != null) {
        // The lambda gives `EndInvoker` a way to call the delegate's `EndInvoke` for this result,
        // which completes the async call.
        EndInvoker<TDelegate, TException>(del, delegate(IAsyncResult asyncRes) { DelegateWrapper<TDelegate>.Instance.EndInvoke(del, asyncRes); return; }, asyncResult, expHandler);
      }
    }

    /// <summary>
    /// Each closed `T` gets one shared `Instance`, built on first use. `T` must be a delegate type,
    /// because its `BeginInvoke`, `EndInvoke` and `Invoke` methods are looked up by name.
    /// </summary>
    private class DelegateWrapper<T> {
      public void BeginInvoke(T del, object[] args, AsyncCallback asyncCallback, object @object) {
        // `BeginInvoke` takes the delegate's own parameters followed by callback and state. For a
        // delegate `(int, string)`, two args become an array of length 4, with the callback at
        // index 2 and the state at index 3.
        object[] parameters = new object[args.Length + 2];
        Array.Copy(args, 0, parameters, 0, args.Length);
        parameters[parameters.Length - 2] = asyncCallback;
        parameters[parameters.Length - 1] = @object;
        beginInvoke(del, parameters);
      }

      public void EndInvoke(T del, IAsyncResult asyncResult) {
        // The emitted thunk compares this one-element array against `EndInvoke`'s parameter count.
        endInvoke(del, new object[] { asyncResult });
      }

      public object Invoke(T del, object[] args) {
        // A synchronous call through the thunk. It returns the boxed result, or null for a void
        // delegate.
        return invoke(del, args);
      }

      public static readonly DelegateWrapper<T> Instance = new DelegateWrapper<T>();

      /// <summary>
      /// The common shape of every emitted thunk: target as `object`, arguments as `object[]`,
      /// result as `object`.
      /// </summary>
      delegate object DelegateInvokeHandler(object target, object[] parameters);

      private DelegateInvokeHandler beginInvoke;
      private DelegateInvokeHandler endInvoke;
      private DelegateInvokeHandler invoke;

      private DelegateWrapper() {
        beginInvoke = CreateDelegate(typeof(T).GetMethod("BeginInvoke"));
        endInvoke = CreateDelegate(typeof(T).GetMethod("EndInvoke"));
        invoke = CreateDelegate(typeof(T).GetMethod("Invoke"));
      }

      private static DelegateInvokeHandler CreateDelegate(MethodInfo methodInfo) {
        // The dynamic method is associated with `DelegateWrapper<T>`, and `skipVisibility` set to
        // true lets its IL skip visibility checks.
        DynamicMethod dynamicMethod = new DynamicMethod(methodInfo.Name + "Wrapper", typeof(object), new Type[] { typeof(object), typeof(object[]) }, typeof(DelegateWrapper<T>), true);
        ILGenerator il = dynamicMethod.GetILGenerator();
        Label label = il.DefineLabel();
        ParameterInfo[] parameters = methodInfo.GetParameters();
        int length = parameters.Length;
        // Compares `parameters.Length` with the method's parameter count. On a mismatch it throws
        // an `ArgumentException` before any argument is read.
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldlen);
        il.Emit(OpCodes.Conv_I4);
        EmitFastInt(il, length);
        il.Emit(OpCodes.Beq_S, label);
        il.Emit(OpCodes.Ldstr, "Insufficient number of arguments");
        il.Emit(OpCodes.Newobj, typeof(ArgumentException).GetConstructor(new Type[] { typeof(string) }));
        il.Emit(OpCodes.Throw);
        il.MarkLabel(label);
        // By-ref parameters are reduced to their element type, so a plain local can hold the value
        // and its address can be passed later.
        Type[] paramTypes = new Type[parameters.Length];
        for(int i = 0; i < paramTypes.Length; ++i) {
          if(parameters[i].ParameterType.IsByRef) {
            paramTypes[i] = parameters[i].ParameterType.GetElementType();
          } else {
            paramTypes[i] = parameters[i].ParameterType;
          }
        }
        LocalBuilder[] locals = new LocalBuilder[paramTypes.Length];
        for(int i = 0; i < locals.Length; i++) {
          // The `true` argument declares the local as pinned.
          locals[i] = il.DeclareLocal(paramTypes[i], true);
        }
        // Each array element is unboxed for value types, where a null element throws, or cast for
        // reference types, where a wrong type throws `InvalidCastException`. It is then stored in
        // its local.
        for(int i = 0; i < paramTypes.Length; i++) {
          il.Emit(OpCodes.Ldarg_1);
          EmitFastInt(il, i);
          il.Emit(OpCodes.Ldelem_Ref);
          Type elementType = paramTypes[i];
          if(elementType.IsValueType) {
            il.Emit(OpCodes.Unbox_Any, elementType);
          } else {
            il.Emit(OpCodes.Castclass, elementType);
          }
          il.Emit(OpCodes.Stloc, locals[i]);
        }
        // The target object is pushed without a cast to `T`, followed by each local, or its
        // address for by-ref parameters.
        il.Emit(OpCodes.Ldarg_0);
        for(int i = 0; i < paramTypes.Length; i++) {
          if(parameters[i].ParameterType.IsByRef) {
            il.Emit(OpCodes.Ldloca_S, locals[i]);
          } else {
            il.Emit(OpCodes.Ldloc, locals[i]);
          }
        }
        il.EmitCall(OpCodes.Call, methodInfo, null);
        // Normalizes the return value to `object`: void becomes null, value types are boxed, and
        // references pass unchanged.
        Type returnType = methodInfo.ReturnType;
        if(returnType == typeof(void)) {
          il.Emit(OpCodes.Ldnull);
        } else if(returnType.IsValueType) {
          il.Emit(OpCodes.Box, returnType);
        }
        // After the call, by-ref locals are copied back into the same argument array, boxed where
        // needed, so the caller can read out and ref results from it.
        for(int i = 0; i < paramTypes.Length; i++) {
          if(parameters[i].ParameterType.IsByRef) {
            il.Emit(OpCodes.Ldarg_1);
            EmitFastInt(il, i);
            il.Emit(OpCodes.Ldloc, locals[i]);
            if(locals[i].LocalType.IsValueType) {
              il.Emit(OpCodes.Box, locals[i].LocalType);
            }
            il.Emit(OpCodes.Stelem_Ref);
          }
        }
        il.Emit(OpCodes.Ret);
        return (DelegateInvokeHandler)dynamicMethod.CreateDelegate(typeof(DelegateInvokeHandler));
      }

      /// <summary>
      /// Emits the shortest constant-load form. For example, 3 becomes `Ldc_I4_3`, 100 fits in a
      /// signed byte and uses `Ldc_I4_S`, and 200 needs the four-byte `Ldc_I4`.
      /// </summary>
      private static void EmitFastInt(ILGenerator ilGenerator, int value) {
        switch(value) {
          case -1:
            ilGenerator.Emit(OpCodes.Ldc_I4_M1);
            return;
          case 0:
            ilGenerator.Emit(OpCodes.Ldc_I4_0);
            return;
          case 1:
            ilGenerator.Emit(OpCodes.Ldc_I4_1);
            return;
          case 2:
            ilGenerator.Emit(OpCodes.Ldc_I4_2);
            return;
          case 3:
            ilGenerator.Emit(OpCodes.Ldc_I4_3);
            return;
          case 4:
            ilGenerator.Emit(OpCodes.Ldc_I4_4);
            return;
          case 5:
            ilGenerator.Emit(OpCodes.Ldc_I4_5);
            return;
          case 6:
            ilGenerator.Emit(OpCodes.Ldc_I4_6);
            return;
          case 7:
            ilGenerator.Emit(OpCodes.Ldc_I4_7);
            return;
          case 8:
            ilGenerator.Emit(OpCodes.Ldc_I4_8);
            return;
        }
        if(value > -129 && value < 128) {
          ilGenerator.Emit(OpCodes.Ldc_I4_S, (sbyte)value);
        } else {
          ilGenerator.Emit(OpCodes.Ldc_I4, value);
        }
      }
    }
  }
}
