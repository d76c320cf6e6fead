using System;

namespace Selmelio.Module.Attributes
{
    /// <summary>
    /// Names the contract a class fulfils, such as a plugin view or one of its tabs. It is a
    /// marker for readers and tools; nothing reads it at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ImplAttribute : Attribute
    {
        public ImplAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    } // ImplAttribute
}
