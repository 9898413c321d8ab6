// Stand-in for Microsoft.WinAny.Interop.DynamicNativeLibrary, which loads a native Windows
// library from memory. No PE image loads on these machines, so every function it hands back
// answers the default of its return type: for the TD command function, 0, no running client
// took the link.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.WinAny.Interop
{
    public class DynamicNativeLibrary
    {
        /// <summary>
        /// The image is not loaded: no PE image loads here.
        /// </summary>
        public DynamicNativeLibrary(byte[] image)
        {
        }

        public Delegate GetDelegateForFunction(string functionName, Type delegateType)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression body = invoke.ReturnType == typeof(void)
                ? (Expression)Expression.Empty()
                : Expression.Default(invoke.ReturnType);
            return Expression.Lambda(delegateType, body, parameters).Compile();
        }
    }
}
