/*
 * Runs a delegate inside a freshly created application domain and returns its result to the
 * caller. Each Execute overload first checks the result type, then creates a domain that shares
 * the current application base. It creates a RemoteInvoker inside that domain, gets back a proxy,
 * and calls the delegate through the proxy so the delegate runs in the new domain. The domain is
 * unloaded in a finally block whether the call returns or throws, so each call gets its own
 * domain.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Policy;
using System.Security;

namespace Jam
{
    /// <summary>
    /// 隔离域帮助类，用于创建隔离域并执行方法
    /// </summary>
    public static class AppDomainExecutor
    {
        public static TResult Execute<TResult>(Func<TResult> pFunction)
        {
            // The check runs before any domain is created, so a rejected result type throws
            // ArgumentException without the cost of creating a domain.
            CheckType(typeof(TResult));

            // A new GUID on each call keeps domain names distinct across repeated or concurrent
            // calls.
            string lDomainName = "Domain:" + Guid.NewGuid();
            // Using the same application base lets the new domain resolve this assembly, which it
            // needs in order to create RemoteInvoker.
            AppDomainSetup lAppDomainSetup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase
            };

            AppDomain lAppDomain = AppDomain.CreateDomain(lDomainName, null, lAppDomainSetup);

            try
            {
                // Calling through the proxy marshals the delegate into the new domain, runs it
                // there, and marshals the result back by value.
                return ((RemoteInvoker)lAppDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(RemoteInvoker).FullName)).InvokeFunc(pFunction);
            }
            finally
            {
                // Unloading happens only after the call has finished. The type check above keeps
                // that result usable here.
                AppDomain.Unload(lAppDomain);
            }
        }

        public static TResult Execute<T1, TResult>(T1 pParam1, Func<T1, TResult> pFunction)
        {
            CheckType(typeof(TResult));

            string lDomainName = "Domain:" + Guid.NewGuid();
            AppDomainSetup lAppDomainSetup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase
            };

            AppDomain lAppDomain = AppDomain.CreateDomain(lDomainName, null, lAppDomainSetup);

            try
            {
                // The argument crosses the domain boundary along with the delegate, in the same
                // way as in the parameterless overload.
                return ((RemoteInvoker)lAppDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(RemoteInvoker).FullName)).InvokeWithArg(pParam1, pFunction);
            }
            finally
            {
                AppDomain.Unload(lAppDomain);
            }
        }

        public static TResult Execute<T1, T2, TResult>(T1 pParam1, T2 pParam2, Func<T1, T2, TResult> pFunction)
        {
            CheckType(typeof(TResult));

            string lDomainName = "Domain:" + Guid.NewGuid();
            AppDomainSetup lAppDomainSetup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase
            };

            AppDomain lAppDomain = AppDomain.CreateDomain(lDomainName, null, lAppDomainSetup);

            try
            {
                return ((RemoteInvoker)lAppDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(RemoteInvoker).FullName)).InvokeWithTwoArgs(pParam1, pParam2, pFunction);
            }
            finally
            {
                AppDomain.Unload(lAppDomain);
            }
        }

        private static void CheckType(Type pObj)
        {
            // IsSubclassOf is strict, so MarshalByRefObject itself passes this check; any derived
            // type would return as a proxy into a domain that is about to be unloaded.
            if(pObj.IsSubclassOf(typeof(MarshalByRefObject)))
                throw new ArgumentException("请使用非引用返回类型", "pFunction");

            // For example, string passes both checks, while a class that lacks the Serializable
            // attribute throws here.
            if (!pObj.IsSerializable)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "返回类型 {0} 必须能够序列化", pObj.Name), "pFunction");
        }

        /// <summary>
        /// Deriving from MarshalByRefObject makes CreateInstanceAndUnwrap return a proxy, so these
        /// methods execute in the domain where the instance was created.
        /// </summary>
        private class RemoteInvoker : MarshalByRefObject
        {
            internal T InvokeFunc<T>(Func<T> pFunction)
            {
                return pFunction();
            }

            internal TResult InvokeWithArg<T1, TResult>(T1 pParam1, Func<T1, TResult> pFunction)
            {
                return pFunction(pParam1);
            }

            internal TResult InvokeWithTwoArgs<T1, T2, TResult>(T1 pParam1, T2 pParam2, Func<T1, T2, TResult> pFunction)
            {
                return pFunction(pParam1, pParam2);
            }
        }
    }
}
