/*
 * Keeps the registered Javascript compilers as singleton datastore items and routes compile
 * requests to the default one. GetDefault prefers an item flagged default and otherwise promotes
 * the first item, so a default is chosen on first use. Compile wraps the builder and target in a
 * JavascriptCompileRequest and fails with a message when no compiler exists.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    public class JavascriptCompilers : OfItemsAbstractSingletons<JavascriptCompiler, JavascriptCompiler.BaseModel>
    {
        internal JavascriptCompilers(API api) : base(api.WEBSITE, "pages3-javascript-compilers")
        {

        }
        /// <summary>
        /// Static and safe for concurrent adds, shared by every instance in the process.
        /// </summary>
        public static ConcurrentBag<Func<string>> Compilables { get; } = new ConcurrentBag<Func<string>>();

        public bool GetDefault(out JavascriptCompiler item)
        {
            item = All.Values.FirstOrDefault(i => i.IsDefault);
            if (item != null)
                return true;

            item = All.Values.FirstOrDefault();
            if( item != null )
            {
                item.SetAsDefault();
                return true;
            }


            return false;

        }
        public override JavascriptCompiler Create(Type type)
        => Create(new JavascriptCompiler.BaseModel(type));

        public bool Compile(JavascriptBuilder javascriptBuilder, string targetUrl, out string errorMessage)
        {
            var request = new JavascriptCompileRequest(javascriptBuilder, targetUrl);
            if( !GetDefault(out var item) )
            {
                errorMessage = $"No compiler available.";
                return false;
            }

            return item.Compile(request, out errorMessage);
        }


    }
}
