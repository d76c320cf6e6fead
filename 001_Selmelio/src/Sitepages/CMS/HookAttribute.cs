/*
 * Marks a method, at most once and not inherited by overrides, with a hook name and an async flag,
 * both fixed at construction.
 */
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Sitepages.CMS
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class HookAttribute : Attribute
    {
        public HookAttribute(string hook, bool isAsync)
        {
            Hook = hook;
            IsAsync = isAsync;
        }

        /// <summary>
        /// Leaves IsAsync false when only a hook name is given.
        /// </summary>
        public HookAttribute(string hook) : this(hook, false) { }

        public string Hook { get; }

        public bool IsAsync { get; }
    }
}
