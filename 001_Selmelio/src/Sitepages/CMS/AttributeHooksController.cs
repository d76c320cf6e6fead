/*
 * Keeps, per action name, a list of callbacks tied to a request attribute and runs them for a
 * request. Callbacks come from delegates passed to Add or AddAsync, or from Attach, which reflects
 * over a hooks instance and registers each declared method that carries exactly TAttribute.
 * Methods returning Task become AsyncCallback, and all other methods are wrapped in a synchronous
 * Callback. Invoke looks up the request's Action, takes a snapshot of that list, and awaits each
 * callback in ascending attribute Priority, passing the request as a one-element array. Every
 * registration writes into the shared Hooks dictionary, so a callback only runs for requests
 * invoked after it was added.
 */
namespace Selmelio.Sitepages.CMS
{
    using Selmelio.Core;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    public abstract class AttributeHooksController<TAttribute, TRequest>
        : iRequestCallbacks
                where TAttribute : class, iWebsiteRequestAttribute
                where TRequest : class, iAttributeHook
    {
        /// <summary>
        /// Exact attribute type, used both to find hook methods in Attach and to filter their
        /// attributes.
        /// </summary>
        readonly Type Attribute = typeof(TAttribute);

        /// <summary>
        /// Maps an attribute Action to its callbacks in registration order; the priority sort
        /// happens only at invocation.
        /// </summary>
        protected ConcurrentDictionary<string, List<ICallback>> Hooks { get; } = new ConcurrentDictionary<string, List<ICallback>>();

        /// <summary>
        /// Returns a copy of the list, so callbacks added while a request runs do not change the
        /// loop in progress. It returns false with a null array when the action has no entry.
        /// </summary>
        protected virtual bool Get(TRequest req, out ICallback[] actions)
        {
            if (!Hooks.TryGetValue(req.Action, out var list))
            {
                actions = null;
                return false;
            }
            actions = list.ToArray();
            return true;
        }

        /// <summary>
        /// A null attribute is ignored: nothing is registered and no error is raised.
        /// </summary>
        public void Add(TAttribute attribute, Action<TRequest[]> hook)
        {
            if (attribute == null)
            {
                return;
            }
            Add(CreateInstance(attribute, hook));
        }

        /// <summary>
        /// Goes straight to AsyncRuntimeCallback, so overriding CreateInstance or
        /// CreateAsyncInstance does not affect hooks added here.
        /// </summary>
        public void AddAsync(TAttribute attribute, Func<TRequest[], Task> hook)
        {
            if (attribute == null)
            {
                return;
            }
            Add(new AsyncRuntimeCallback(attribute, hook));
        }

        /// <summary>
        /// Factory points that let a derived controller substitute its own ICallback, for delegates
        /// and for Task-returning reflected methods.
        /// </summary>
        protected virtual ICallback CreateInstance(TAttribute attribute, Action<TRequest[]> hook)
        {
            return new Callback(attribute, hook);
        }

        protected virtual ICallback CreateAsyncInstance(TAttribute attribute, iWebsiteHooks instance, MethodInfo methodInfo)
        {
            return new AsyncCallback(attribute, instance, methodInfo);
        }

        /// <summary>
        /// Common shape of every registered hook: the attribute supplies Action for grouping and
        /// Priority for ordering.
        /// </summary>
        public interface ICallback
        {
            TAttribute Attribute { get; }

            Task Invoke(TRequest[] req);
        }

        public class Callback : ICallback
        {
            public Callback(TAttribute attribute, Action<TRequest[]> hook)
            {
                Attribute = attribute;
                _Invoke = hook;
            }

            public TAttribute Attribute { get; }

            private Action<TRequest[]> _Invoke { get; }

            /// <summary>
            /// Runs the delegate synchronously and logs any exception instead of rethrowing, so it
            /// always returns an already completed task.
            /// </summary>
            public Task Invoke(TRequest[] req)
            {
                try
                {
                    _Invoke(req);
                }
                catch (Exception ex)
                {
                    ConsoleLogger.Important(this, "Error in Callback. ex=" + ex.ToString());
                }
                return Task.CompletedTask;
            }
        }

        public class AsyncCallback : ICallback
        {
            public AsyncCallback(TAttribute attribute, iWebsiteHooks instance, MethodInfo methodInfo)
            {
                Attribute = attribute;
                Instance = instance;
                MethodInfo = methodInfo;
            }

            public TAttribute Attribute { get; }

            private iWebsiteHooks Instance { get; }

            private MethodInfo MethodInfo { get; }

            /// <summary>
            /// The request array itself is the argument list, so a one-element bundle fills the
            /// method's single parameter. Only exceptions thrown while starting the call are caught
            /// here; a fault inside the returned task surfaces where it is awaited.
            /// </summary>
            public Task Invoke(TRequest[] req)
            {
                try
                {
                    return (Task)MethodInfo.Invoke(Instance, req);
                }
                catch (ThreadAbortException)
                {
                    // do not care.
                }
                catch (Exception ex)
                {
                    ConsoleLogger.Important(this, "Error in Callback. ex=" + ex.ToString());
                }
                return Task.CompletedTask;
            }
        }

        public class AsyncRuntimeCallback : ICallback
        {
            public AsyncRuntimeCallback(TAttribute attribute, Func<TRequest[], Task> invoke)
            {
                Attribute = attribute;
                _Invoke = invoke;
            }

            public TAttribute Attribute { get; }

            private Func<TRequest[], Task> _Invoke { get; }

            /// <summary>
            /// Same handling as AsyncCallback but for a delegate: synchronous throws are logged,
            /// and a faulted returned task is left to the caller's await.
            /// </summary>
            public Task Invoke(TRequest[] req)
            {
                try
                {
                    return _Invoke(req);
                }
                catch (ThreadAbortException)
                {
                    // do not care.
                }
                catch (Exception ex)
                {
                    ConsoleLogger.Important(this, "Error in Callback. ex=" + ex.ToString());
                }
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Returns the number of callbacks found, not the number that succeeded; errors are logged
        /// and the loop continues. With no entry for req.Action, the result carries an error
        /// message instead of a count.
        /// </summary>
        public async virtual Task<AsyncResult<int>> Invoke(TRequest req)
        {
            var bundle = new TRequest[] { req };
            if (!Get(req, out var actions))
            {
                return new AsyncResult<int>("no hooks available for [" + req.Action + "]");
            }
            var count = actions.Length;
            // Lower Priority runs first; OrderBy is stable, so equal priorities keep registration
            // order.
            foreach (var action in actions.OrderBy(i => i.Attribute.Priority))
            {
                try
                {
                    await action.Invoke(bundle);
                }
                catch (ThreadAbortException)
                {
                    // do not care.
                }
                catch (Exception ex)
                {
                    ConsoleLogger.Important(req.WEBSITE, typeof(TRequest), "Error in Callback. ex=" + ex.ToString());
                }
            }
            return new AsyncResult<int>(count);
        }

        public void Attach(IEnumerable<iWebsiteHooks> hooks)
        {
            foreach (var item in hooks)
            {
                Attach(item);
            }
        }

        /// <summary>
        /// Only methods declared on the instance's own class are scanned (DeclaredOnly), so hook
        /// methods inherited from a base class are not registered; private methods are included.
        /// </summary>
        public void Attach(iWebsiteHooks instance)
        {
            var type = instance.GetType();
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.IsDefined(Attribute, false));
            foreach (var methodInfo in methods)
            {
                Attach(instance, methodInfo);
            }
        }

        private void Attach(iWebsiteHooks instance, MethodInfo methodInfo)
        {
            // Compares the exact runtime type, so an attribute that subclasses TAttribute passes
            // the IsDefined check above yet yields nothing here. Each matching attribute registers
            // its own callback, so one method can serve several actions.
            var atts = methodInfo.GetCustomAttributes().Where(a => a.GetType() == Attribute).ToArray();

            foreach (var att in atts)
            {
                Add(instance, methodInfo, att as TAttribute);
            }
        }

        private void Add(iWebsiteHooks instance, MethodInfo methodInfo, TAttribute att)
        {
            // Only an exact Task return type goes async. Task<T> or void methods are wrapped as
            // synchronous callbacks, and their return value is dropped.
            if (methodInfo.ReturnType == typeof(Task))
            {
                Add(CreateAsyncInstance(att, instance, methodInfo));
                return;
            }

            // The wrapper ignores HttpException and ThreadAbortException. Any other exception is
            // logged with the method name, and if the first request is an iWebsiteRequest, a
            // generic error message is set on it.
            Add(att, req =>
            {
                try
                {
                    methodInfo.Invoke(instance, req);
                }
                catch (HttpException)
                {
                    // do not care.
                }
                catch (ThreadAbortException)
                {
                    // do not care.
                }
                catch (Exception ex)
                {
                    ConsoleLogger.Important(instance.WEBSITE, instance.GetType(), "Error in RequestAttributeHook. method=" + methodInfo.Name + ", ex=" + ex.ToString());
                    if (req.Length > 0)
                    {
                        if (req[0] is iWebsiteRequest webRequest)
                        {
                            webRequest.SetErrorMessage("<pre>An error occurred while processing the request.</pre>");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Appends to the existing list for the action, or creates a new one-item list; either way
        /// the list keeps insertion order.
        /// </summary>
        protected void Add(ICallback callback)
        {
            if (Hooks.TryGetValue(callback.Attribute.Action, out var list))
            {
                list.Add(callback);
                return;
            }
            Hooks.TryAdd(callback.Attribute.Action, new List<ICallback>() { callback });
        }

        /// <summary>
        /// Writes one line per action, sorted by key, with its callback count, for example "edit:
        /// 3".
        /// </summary>
        public void LogAll(iWebsite website)
        {
            foreach (var item in Hooks.OrderBy(i => i.Key).ToArray())
            {
                ConsoleLogger.Important(website, typeof(TAttribute), $"{item.Key}: {item.Value.Count}");
            }
        }
    }
}
