/*
 * Marks a class as emitting a named hook with a bundle type. A class may carry several of these,
 * and subclasses don't inherit them.
 */
namespace Selmelio.Sitepages.CMS 
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class HookEmitterAttribute : Attribute
    {
        public HookEmitterAttribute(string hook, Type bundleType)
        {
            Hook = hook;
            Type = bundleType;
        }

        public HookEmitterAttribute(string hook, Type bundleType, bool isDeprecated)
        {
            Hook = hook;
            Type = bundleType;
            IsDeprecated = isDeprecated;
        }
        public string Hook { get; }
        public Type Type { get; }
        /// <summary>
        /// Left false by the two-argument constructor.
        /// </summary>
        public bool IsDeprecated { get; }
	}
}
