using System;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using torneTec.Common.Foundation.BasicDataStructureInterfaces;
  using torneTec.Common.Foundation.Misc;

  public static partial class DynamicDelegateInvoker {
    /// <summary>
    /// Completes an asynchronous call through end. An exception of type TException thrown by the
    /// call is handed to handler together with the delegate; without a handler it is dropped.
    /// </summary>
    private static void EndInvoker<TDelegate, TException>(TDelegate del, VoidFunctor<IAsyncResult> end, IAsyncResult asyncResult, VoidFunctor<InvokeExceptionInfo<TDelegate>> handler) where TDelegate : class where TException : Exception {
      try {
        end(asyncResult);
      } catch(TException ex) {
        if(handler != null) {
          handler(new InvokeExceptionInfo<TDelegate>(del, ex));
        }
      }
    }
  }
}
