/*
 * Binds a method found by reflection to the object it runs on, so the website can call it as a
 * hook. The constructor reads the method's HookAttribute once, and Type exposes the hook kind
 * taken from it. Invoke passes one bundle object as the only argument and awaits the call when the
 * method returns Task. Name and ParameterType are computed on first use for messages and argument
 * matching.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;

namespace Selmelio.Sitepages.CMS {
    public class Hook {

        public static Hook From(iWebsite website, object instance, MethodInfo method) {
            return new Hook(website, instance, method);
        }

        private iWebsite WEBSITE { get; }

        public Hook(iWebsite website, object instance, MethodInfo method) {
            WEBSITE = website;
            Instance = instance;
            Method = method;
            // The method must carry a HookAttribute, because Type reads from this value without a
            // null check.
            HookAttribute = Method.GetCustomAttributes(typeof(HookAttribute), false).FirstOrDefault() as HookAttribute;
        }

        public object Instance { get; }

        public MethodInfo Method { get; }

        public string Type { get { return HookAttribute.Hook; } }

        private HookAttribute HookAttribute { get; }

        /// <summary>
        /// Only a return type of exactly Task is awaited. Any other method runs to completion
        /// inside Invoke, and its return value is dropped.
        /// </summary>
        public async Task Invoke(object bundle) {
            if (Method.ReturnType == typeof(Task)) {
                await (Task)Method.Invoke(Instance, new[] { bundle });
            }
            else {
                Method.Invoke(Instance, new[] { bundle });
            }
        }

        private string _Name;
        /// <summary>
        /// Built on first read and kept. It identifies the hook in console messages, including
        /// those written by ParameterTypeGetter through ToString.
        /// </summary>
        public string Name {
            get {
                if (_Name == null) {
                    _Name = "instance=" + Instance.GetType().FullName + ", method=" + Method.Name + ", type=" + Type;
                }
                return _Name;
            }
        }

        private Type _ParameterType;
        public Type ParameterType {
            get {
                if (_ParameterType == null) {
                    _ParameterType = ParameterTypeGetter();
                }
                return _ParameterType;
            }
        }

        /// <summary>
        /// A hook method must take exactly one parameter, whose type is returned. Zero or several
        /// parameters log a console message and give null.
        /// </summary>
        private Type ParameterTypeGetter() {
            var parameters = Method.GetParameters();
            if (parameters.Length == 0) {
                WEBSITE.SERVICE.ConsoleMessage("parameters.Length == 0, hook=" + ToString());
                return null;
            }
            if (parameters.Length > 1) {
                WEBSITE.SERVICE.ConsoleMessage("parameters.Length > 1, hook=" + ToString());
                return null;
            }
            return parameters[0].ParameterType;
        }

        public override string ToString() {
            return "Hook Info: " + Name;
        }

    }

}
