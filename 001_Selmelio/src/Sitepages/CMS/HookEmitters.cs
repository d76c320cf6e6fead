/*
 * Keeps a registry that maps hook names to HookEmitterAttribute declarations and checks each
 * Hook's parameter type against its declared emitter type. The registry is built lazily on the
 * first read of All, by scanning the assemblies a subclass supplies for types that carry the
 * attribute. After that, Declare and DeclareFrom can add entries, but an existing key is never
 * replaced. IsValid reads the registry and writes its findings through a logger that the
 * application's service creates on first use.
 */
using Selmelio.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// Subclasses choose which assemblies are scanned; TApplication provides the service used to
    /// obtain the logger.
    /// </summary>
    public abstract class HookEmitters<TApplication> : iHookEmitters where TApplication : class, iWebsite
    {
        public abstract IEnumerable<Assembly> AssembliesGetter();

        /// <summary>
        /// Deferred so that assembly scanning happens at the first read of All rather than inside
        /// the constructor.
        /// </summary>
        private Lazy<ConcurrentDictionary<string, HookEmitterAttribute>> _All;

        public TApplication Application { get; }


        public HookEmitters(TApplication application)
        {
            this.Application = application;
            this._Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => this.Application.SERVICE.GetLogger(this));
            // Neither lazy value is computed here; the first use of Logger or All triggers its
            // factory.
            this._All = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, HookEmitterAttribute>>(this.AllGetter);
        }


        public ConcurrentDictionary<string, HookEmitterAttribute> All
        {
            get
            {
                return this._All.Value;
            }
        }



        /// <summary>
        /// If the key already exists, the entry is left as is, so a hook keeps the first
        /// declaration that reached the registry, including any found by the initial scan.
        /// </summary>
        public void Declare(string hook, HookEmitterAttribute attribute)
        {
            if (this.All.ContainsKey(hook)) return;

            this.All.Set(hook, attribute);
        }


        public void Declare(string hook, Type type)
        {
            if (this.All.ContainsKey(hook)) return;
            
            this.All.Set(hook, new HookEmitterAttribute(hook, type));
        }



        /// <summary>
        /// Declares every hook found on one assembly's types, which need not be among
        /// AssembliesGetter. Each entry is rebuilt from the found attribute's Hook and Type rather
        /// than storing that attribute object itself.
        /// </summary>
        public void DeclareFrom(Assembly assembly)
        {
            var attribute_Type = typeof(HookEmitterAttribute);

            try
            {
                // With inherit set to false, only attributes placed directly on a type count; a
                // type whose attribute sits on its base class is not matched.
                var matches = from type in assembly.GetTypes()
                              where type.IsDefined(attribute_Type, false)
                              select type;

                foreach (var match in matches)
                {
                    var attributes = match.GetCustomAttributes(attribute_Type, false);

                    // Going through Declare reads All, so the initial scan runs first if it has
                    // not already happened.
                    foreach (HookEmitterAttribute hookEmitterAttribute in attributes) this.Declare(hookEmitterAttribute.Hook, hookEmitterAttribute.Type);
                }
            }
            catch (Exception ex)
            {
            }

        }


        /// <summary>
        /// Builds the initial registry. When the same hook appears more than once, the first entry
        /// is kept: a repeat with the same Type is skipped silently, and a repeat with a different
        /// Type is skipped with a warning.
        /// </summary>
        private ConcurrentDictionary<string, HookEmitterAttribute> AllGetter()
        {
            var attribute_Type = typeof(HookEmitterAttribute);

            var result = new ConcurrentDictionary<string, HookEmitterAttribute>();

            foreach (var assembly in this.AssembliesGetter())
            {
                try
                {
                    var matches = from type in assembly.GetTypes()
                                  where type.IsDefined(attribute_Type, false) 
                                  select type;

                    foreach (var match in matches)
                    {
                        var attributes = match.GetCustomAttributes(typeof(HookEmitterAttribute), false);

                        foreach (HookEmitterAttribute hookEmitterAttribute in attributes)
                        { 
                            // For example, if assembly A declares hook "x" on Foo and assembly B
                            // later declares "x" on Bar, the entry stays Foo and the warning names
                            // Foo, Bar and the type that carried the second attribute.
                            if (result.ContainsKey(hookEmitterAttribute.Hook))
                            {
                                var alreadyAdded = result.Get(hookEmitterAttribute.Hook);

                                if (alreadyAdded.Type == hookEmitterAttribute.Type) continue;
                                    
                                Logger.Important("WARNING: Conflicting hook emitters found for hook=" + hookEmitterAttribute.Hook 
                                    + ", type1: " + alreadyAdded.Type.FullName 
                                    + ", type2: " + hookEmitterAttribute.Type.FullName
                                    + ", intype=" + match.FullName);
                                continue;
                            }
                                
                            result.Set(hookEmitterAttribute.Hook, hookEmitterAttribute);
                        }
                    }
                }
                catch(Exception ex)
                {
                }
            }

                return result;
        }


        #region Logger

        private Lazy<ConsoleLogger> _Logger;

        private ConsoleLogger Logger
        {
            get
            {
                return this._Logger.Value;
            }
        }
        #endregion Logger


        /// <summary>
        /// A hook with an empty Type fails. A hook whose Type is not registered is logged but
        /// passes. A deprecated hook is logged and still checked. A registered hook passes only if
        /// its parameter type matches the declared type.
        /// </summary>
        public bool IsValid(Hook hook)
        {
            if (hook.Type.IsEmpty())
            {
                Logger.Important("Hook is empty.  hook=" + hook.ToString());
                return false;
            }

            if (hook.ParameterType == null)
            {
                Logger.Important("Could not get parameter type.  hook=" + hook.ToString());
            }

            if (!All.ContainsKey(hook.Type)) 
            {
                Logger.Important("Hook Emitter has not been declared.  hook=" + hook.Name + ", in=" + hook.ToString());

                return true;
            }

            var def = All.Get(hook.Type);

            if(def.IsDeprecated)
            {
                Logger.Important("Hook Emitter has been deprecated.  hook=" + hook.Name + ", in=" + hook.ToString());
            }

            // The missing parameter type was only logged above; for a registered hook it causes
            // failure here.
            if (hook.ParameterType == null) return false;

            // Types are compared by FullName rather than by Type identity; failing that,
            // HasInterface on the declared type decides.
            if (hook.ParameterType.FullName == def.Type.FullName) return true;

            if (def.Type.HasInterface(hook.ParameterType)) return true;

            Logger.Important("Invalid hook.  shouldBe=" + def.Type.FullName + ", is=" + hook.ParameterType.FullName + ", hook=" + hook.ToString());

            return false;
        }





    }

}
