/*
 * Hooks agent jobs into run tracking. Register attaches an interceptor to every component that
 * implements IAgentJob. Each asynchronous ExecuteAsync call is then handed to the job's RunAsync,
 * with the real call wrapped as a delegate. All other calls proceed unchanged.
 */
using System;
using System.Threading.Tasks;
using Abp.Dependency;
using Castle.Core;
using Castle.DynamicProxy;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Runs an agent job's ExecuteAsync through the job's recorded run (IAgentJob.RunAsync).
    /// </summary>
    public class AgentJobInterceptor : AbpInterceptorBase, ITransientDependency
    {
        public static void Register(IIocManager iocManager)
        {
            iocManager.Register<AbpAsyncDeterminationInterceptor<AgentJobInterceptor>>(DependencyLifeStyle.Transient);
            iocManager.IocContainer.Kernel.ComponentRegistered += (key, handler) =>
            {
                // The handler sees only components registered after it subscribes, so Register
                // must run before any agent job is registered.
                if (typeof(IAgentJob).IsAssignableFrom(handler.ComponentModel.Implementation))
                {
                    handler.ComponentModel.Interceptors.Add(new InterceptorReference(typeof(AbpAsyncDeterminationInterceptor<AgentJobInterceptor>)));
                }
            };
        }

        public override void InterceptSynchronous(IInvocation invocation)
        {
            invocation.Proceed();
        }

        protected override async Task InternalInterceptAsynchronous(IInvocation invocation)
        {
            // Capturing the proceed info lets the real call run later, from inside RunAsync, after
            // this method has already started awaiting.
            var proceedInfo = invocation.CaptureProceedInfo();
            Func<Task> execute = () =>
            {
                proceedInfo.Invoke();
                // After the invoke, ReturnValue is the Task returned by the job's own method.
                return (Task)invocation.ReturnValue;
            };

            // The method is matched by name, and its first argument is passed on as the job args.
            if (invocation.Method.Name == "ExecuteAsync" && invocation.InvocationTarget is IAgentJob job)
            {
                await job.RunAsync(invocation.Arguments[0], execute);
            }
            else
            {
                await execute();
            }
        }

        /// <summary>
        /// Methods returning Task&lt;TResult&gt; are never tracked.
        /// </summary>
        protected override async Task<TResult> InternalInterceptAsynchronous<TResult>(IInvocation invocation)
        {
            var proceedInfo = invocation.CaptureProceedInfo();
            proceedInfo.Invoke();
            return await (Task<TResult>)invocation.ReturnValue;
        }
    }
}
