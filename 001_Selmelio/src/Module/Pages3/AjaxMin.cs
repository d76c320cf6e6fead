/*
 * Keeps the settings for a JavaScript minifier on a stored item, shows them in an editor, gives
 * them defaults on creation and runs a compile with them. Each setting is read and written through
 * Data under a fixed string key, and enum settings are stored as ints and cast back on read.
 * Compiler gathers the request's file and resource compilables, then the code-based ones, into an
 * AjaxMinMinifier built from this instance and the request. If minifying succeeds, it rewrites
 * module paths in the source map. Configure copies the stored settings onto a CodeSettings object.
 */
using Selmelio.Core;
using Selmelio.Libraries.AjaxMin;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Microsoft.Ajax.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Selmelio.Module.Pages3
{
    public class AjaxMin : JavascriptCompiler
    {
        /// <summary>
        /// Its entries are joined with semicolons at the start of the error text that Compiler
        /// returns when Minify fails.
        /// </summary>
        private List<string> ErrorMessages = new List<string>();

        public AjaxMin(DatastoreItem datastoreItem) : base(datastoreItem)
        {
        }

        #region CODE SETTINGS

        /// <summary>
        /// Every setting below uses the same key string as its field in AddTo, which is how the
        /// editor and these properties share one stored value; renaming a key on one side only
        /// splits them apart.
        /// </summary>
        public bool RemoveUnneededCode
        {
            get => Data.Get<bool>("removeunneededcode");
            set => Data.Update("removeunneededcode",value);
        }

        public bool PreserveImportantComments
        {
            get => Data.Get<bool>("preserveimportantcomments");
            set => Data.Update("preserveimportantcomments", value);
        }

        public LocalRenaming LocalRenaming
        {
            // The stored int is cast straight to the enum with no range check, so a stored number
            // outside the enum still yields a value of that type.
            get => (LocalRenaming) Data.Get<int>("localrenaming");
            set => Data.Update("localrenaming",value);
        }

        public EvalTreatment EvalTreatment
        {
            get => (EvalTreatment) Data.Get<int>("evaltreatment");
            set => Data.Update("evaltreatment", value);
        }

        public OutputMode OutputMode
        {
            get => (OutputMode) Data.Get<int>("outputmode");
            set => Data.Update("outputmode", value);
        }

        public bool PreserveFunctionNames
        {
            get => Data.Get<bool>("preservefunctionnames");
            set => Data.Update("preservefunctionnames", value);
        }

        public bool MinifyCode
        {
            get => Data.Get<bool>("minifycode");
            set => Data.Update("minifycode", value);
        }

        public bool ReorderScopeDeclarations
        {
            get => Data.Get<bool>("reorderscopedeclarations");
            set => Data.Update("reorderscopedeclarations", value);
        }

        public ScriptVersion ScriptVersion
        {
            get => (ScriptVersion) Data.Get<int>("scriptversion");
            set => Data.Update("scriptversion", value);
        }

        public bool StrictMode
        {
            get => Data.Get<bool>("strictmode");
            set => Data.Update("strictmode", value);
        }

        #endregion
        #region Common Settings

        public int IndentSize
        {
            get => Data.Get<int>("indentsize");
            set => Data.Update("indentsize", value);
        }

        public BlockStart BlocksStartOnSameLine
        {
            get => (BlockStart)Data.Get<int>("blocksstartonsameline");
            set => Data.Update<BlockStart>("blocksstartonsameline", value);
        }

        public JavaScriptFormat Format
        {
            get => (JavaScriptFormat) Data.Get<int>("javascriptformat");
            set => Data.Update("javascriptformat",value);
        }
        #endregion

        #region JavaScript Settings

        public bool RemoveFunctionExpressionNames
        {
            get => Data.Get<bool>("removefunctionexpressionnames");
            set => Data.Update("removefunctionexpressionnames", value);
        }

        #endregion

        /// <summary>
        /// The stored flag is the inverse of this property, so a stored true for
        /// "dontaddlinebreaks" means no newline separators in Compiler. OnCreate sets no value for
        /// this key.
        /// </summary>
        public bool AddLineBreaks => !DontAddLineBreaks;

        private bool DontAddLineBreaks
        {
            get => Data.Get<bool>("dontaddlinebreaks");
            set => Data.Update("dontaddlinebreaks", value);
        }

        /// <summary>
        /// Adds one editor field for each stored key, all under this item's Spid and Id. A new
        /// setting needs both a property and a matching field here. The last toggle is bound to the
        /// inverted "dontaddlinebreaks" key, with its own pair of labels.
        /// </summary>
        public override void AddTo(ArgyleFox.Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id
                , new ToggleField("removeunneededcode", "Remove Unneeded Code")
                , new ToggleField("preserveimportantcomments", "Preserve Important Comments")
                , new EnumField("localrenaming", "Local Renaming", typeof(LocalRenaming))
                , new EnumField("evaltreatment", "Eval Treatment", typeof(EvalTreatment))
                , new EnumField("outputmode", "Output Mode", typeof(OutputMode))
                , new ToggleField("preservefunctionnames", "Preserve Function Names")
                , new ToggleField("minifycode", "Minify Code")
                , new ToggleField("reorderscopedeclarations", "Reorder Scope Declarations")
                , new EnumField("scriptversion", "Script Version", typeof(ScriptVersion))
                , new ToggleField("strictmode", "Strict Mode")
                
                , new NumberField("indentsize", "IndentSize")
                , new EnumField("blocksstartonsameline", "Blocks Start On Same Line", typeof(BlockStart))
                , new EnumField("javascriptformat", "Format", typeof(JavaScriptFormat))

                , new ToggleField("removefunctionexpressionnames", "Remove Function Expression Names")
                
                , new ToggleField("dontaddlinebreaks", "Add Line Breaks","No","Yes")
                );
        }
        /// <summary>
        /// These defaults aim at the smallest output: all local names crunched, code reordered,
        /// unneeded code removed, single-line output with indent 0, and ECMAScript 6 in strict mode
        /// with eval made safe.
        /// </summary>
        public override void OnCreate()
        {
            RemoveUnneededCode = true;
            PreserveImportantComments = false;
            LocalRenaming = LocalRenaming.CrunchAll;
            EvalTreatment = EvalTreatment.MakeAllSafe;
            OutputMode = OutputMode.SingleLine;
            PreserveFunctionNames = false;
            MinifyCode = true;
            ReorderScopeDeclarations = true;
            ScriptVersion = ScriptVersion.EcmaScript6;
            StrictMode = true;
            IndentSize = 0;
            BlocksStartOnSameLine = BlockStart.SameLine;
            Format = JavaScriptFormat.Normal;
            RemoveFunctionExpressionNames = true;
        }

        /// <summary>
        /// Copies each stored setting onto the given CodeSettings except the line-break flag, which
        /// Compiler applies itself by appending newlines to every source.
        /// </summary>
        internal void Configure(CodeSettings s)
        {
            s.RemoveUnneededCode = RemoveUnneededCode;
            s.PreserveImportantComments = PreserveImportantComments;
            s.LocalRenaming = LocalRenaming;
            s.EvalTreatment = EvalTreatment;
            s.OutputMode = OutputMode;
            s.PreserveFunctionNames = PreserveFunctionNames;
            s.MinifyCode = MinifyCode;
            s.ReorderScopeDeclarations = ReorderScopeDeclarations;
            s.ScriptVersion = ScriptVersion;
            s.StrictMode = StrictMode;

            s.IndentSize = IndentSize;
            s.BlocksStartOnSameLine = BlocksStartOnSameLine;
            s.Format = Format;
            s.RemoveFunctionExpressionNames = RemoveFunctionExpressionNames;

        }

        /// <summary>
        /// Builds the separator s, then adds sources in this order: resources by Url, local files
        /// by LocalUrl, then code-based compilables by key. For example, with AddLineBreaks on, a
        /// source "a()" is added as "a()" plus Environment.NewLine, so the next source starts on
        /// its own line. With it off, s is empty and the sources are added unchanged.
        /// </summary>
        public override bool Compiler(JavascriptCompileRequest req,out string errorMessage)
        {
            var s = string.Empty;
            if (AddLineBreaks)
            {
                s = Environment.NewLine;
            }
            var min = new AjaxMinMinifier(this,req);
            foreach (var c in req.JavascriptBuilder.Compileables())
            {
                // Resources are registered through AddResource under their Url. A non-resource
                // with no LocalUrl has no path to add it under, so it is skipped.
                if (c.IsResource)
                {
                    min.AddResource(c.Url,c.Contents + s);
                    continue;
                }
                if (c.LocalUrl.IsEmpty())
                {
                    continue;
                }

                min.Add(c.LocalUrl,c.Contents + s);
            }

            // Code-based compilables are added after every file compilable, using each entry's key
            // as its name.
            foreach (var c in GetCodeBasedCompilables(req))
            {
                min.Add(c.Key, c.Value + s);
            }

            
            // On failure, the destination value from Minify is appended after a newline to the
            // joined error messages, and the map file is left as it is.
            if (!min.Minify(out var destination))
            {
                errorMessage = string.Join(";", ErrorMessages) + "\n" + destination;
                return false;
            }

            ModifyMapFile(req);
            errorMessage = default;
            return true;
        }

        /// <summary>
        /// The map path is the target path plus ".map", so "site.js" gives "site.js.map". If that
        /// file is missing, nothing happens. The rewrite only matches paths that directly follow a
        /// double quote. For example, "/functions/modules/a.js" in quotes becomes
        /// "/remote/?action=resource-js&amp;url=/functions/modules/a.js", so source-map lookups go
        /// through the remote resource action.
        /// </summary>
        private void ModifyMapFile(JavascriptCompileRequest req)
        {
            var path = req.TargetPath + ".map";
            var mapFile = new FileInfo(WEBSITE.FILESYSTEM.castLocalFile(path));
            if (!mapFile.Exists)
            {
                return;
            }

            var contents = mapFile.Read().ToString().DoReplace("\"/functions/modules/", "\"/remote/?action=resource-js&url=/functions/modules/");
            mapFile.Write(contents);


        }
    }
}
