// Stand-in for Rhino Mocks, which no registry here serves: only MockRepository.GenerateMock<T>() and
// mock.Expect(x => x.Member).Return(value), as the tests call them, built on Castle DynamicProxy.
// An expectation gives its value for one matching call; a call with no expectation left returns the
// type's default.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;

namespace Rhino.Mocks
{
    public class MockRepository
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public static T GenerateMock<T>() where T : class
        {
            // Only interfaces can be mocked here, since the proxy is built without a target; Rhino
            // Mocks' GenerateMock also mocks classes through their virtual members.
            return Generator.CreateInterfaceProxyWithoutTarget<T>(new MockInterceptor());
        }
    }

    public class MethodOptions<R>
    {
        private readonly Expectation _expectation;

        internal MethodOptions(Expectation expectation)
        {
            _expectation = expectation;
        }

        public void Return(R value)
        {
            _expectation.Value = value;
        }
    }

    public static class RhinoMocksExtensions
    {
        public static MethodOptions<R> Expect<T, R>(this T mock, Func<T, R> action) where T : class
        {
            var interceptor = (MockInterceptor)((IProxyTargetAccessor)mock).GetInterceptors()[0];
            interceptor.Recording = true;
            action(mock);
            return new MethodOptions<R>(interceptor.Expectations.Last());
        }
    }

    internal class Expectation
    {
        public MethodInfo Method;
        public object[] Arguments;
        public object Value;
    }

    internal class MockInterceptor : IInterceptor
    {
        public readonly List<Expectation> Expectations = new List<Expectation>();
        public bool Recording;

        public void Intercept(IInvocation invocation)
        {
            if (Recording)
            {
                Recording = false;
                Expectations.Add(new Expectation { Method = invocation.Method, Arguments = invocation.Arguments });
            }
            else
            {
                var expectation = Expectations.FirstOrDefault(e => e.Method == invocation.Method
                                                                   && e.Arguments.SequenceEqual(invocation.Arguments));
                if (expectation != null)
                {
                    Expectations.Remove(expectation);
                    invocation.ReturnValue = expectation.Value;
                    return;
                }
            }
            var type = invocation.Method.ReturnType;
            invocation.ReturnValue = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
