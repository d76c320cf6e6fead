// Stand-in for the Microsoft Ajax Minifier (Microsoft.Ajax.Utilities), which no package serves
// for .NET. It keeps the members the callers use, with the minifier's names and enum numbers
// (stored settings are kept as numbers), and hands the minifying and the source maps to NUglify,
// which grew out of it and reads the same "///#SOURCE" markers that name the files of a bundle.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Ajax.Utilities
{
    public enum LocalRenaming
    {
        KeepAll = 0,
        KeepLocalizationVars = 1,
        CrunchAll = 2,
    }

    public enum EvalTreatment
    {
        Ignore = 0,
        MakeImmediateSafe = 1,
        MakeAllSafe = 2,
    }

    public enum OutputMode
    {
        SingleLine = 0,
        MultipleLines = 1,
        None = 2,
    }

    public enum ScriptVersion
    {
        None = 0,
        EcmaScript5 = 1,
        EcmaScript6 = 2,
    }

    public enum BlockStart
    {
        NewLine = 0,
        SameLine = 1,
        UseSource = 2,
    }

    public enum JavaScriptFormat
    {
        Normal = 0,
        JSON = 1,
    }

    /// <summary>
    /// The options of a JavaScript minification.
    /// </summary>
    public class CodeSettings
    {
        public bool RemoveUnneededCode { get; set; } = true;
        public bool PreserveImportantComments { get; set; } = true;
        public LocalRenaming LocalRenaming { get; set; } = LocalRenaming.CrunchAll;
        public EvalTreatment EvalTreatment { get; set; } = EvalTreatment.Ignore;
        public OutputMode OutputMode { get; set; } = OutputMode.SingleLine;
        public bool PreserveFunctionNames { get; set; }
        public bool MinifyCode { get; set; } = true;
        public bool ReorderScopeDeclarations { get; set; } = true;
        public ScriptVersion ScriptVersion { get; set; } = ScriptVersion.None;
        public bool StrictMode { get; set; }
        public int IndentSize { get; set; } = 4;
        public BlockStart BlocksStartOnSameLine { get; set; } = BlockStart.NewLine;
        public JavaScriptFormat Format { get; set; } = JavaScriptFormat.Normal;
        public bool RemoveFunctionExpressionNames { get; set; } = true;

        /// <summary>
        /// Receives the source map of the minification, when set.
        /// </summary>
        public V3SourceMap SymbolsMap { get; set; }

        internal NUglify.JavaScript.CodeSettings ToNUglify() => new NUglify.JavaScript.CodeSettings
        {
            RemoveUnneededCode = RemoveUnneededCode,
            PreserveImportantComments = PreserveImportantComments,
            LocalRenaming = (NUglify.JavaScript.LocalRenaming)(int)LocalRenaming,
            EvalTreatment = (NUglify.JavaScript.EvalTreatment)(int)EvalTreatment,
            OutputMode = (NUglify.OutputMode)(int)OutputMode,
            PreserveFunctionNames = PreserveFunctionNames,
            MinifyCode = MinifyCode,
            ReorderScopeDeclarations = ReorderScopeDeclarations,
            ScriptVersion = (NUglify.JavaScript.ScriptVersion)(int)ScriptVersion,
            StrictMode = StrictMode,
            Indent = new string(' ', IndentSize < 0 ? 0 : IndentSize),
            BlocksStartOnSameLine = (NUglify.BlockStart)(int)BlocksStartOnSameLine,
            Format = (NUglify.JavaScript.JavaScriptFormat)(int)Format,
            RemoveFunctionExpressionNames = RemoveFunctionExpressionNames,
            SymbolsMap = SymbolsMap?.Map,
        };
    }

    /// <summary>
    /// A message of the minifier about the source, with the file and place it concerns.
    /// </summary>
    public class ContextError
    {
        internal ContextError(NUglify.UglifyError error)
        {
            IsError = error.IsError;
            Text = error.ToString();
        }

        public bool IsError { get; }
        private string Text { get; }

        public override string ToString() => Text;
    }

    /// <summary>
    /// Minifies source text with the given settings; the messages of the last run are kept in
    /// <see cref="ErrorList"/>.
    /// </summary>
    public class Minifier
    {
        public List<ContextError> ErrorList { get; } = new List<ContextError>();

        public string MinifyJavaScript(string source, CodeSettings codeSettings)
        {
            ErrorList.Clear();

            var result = NUglify.Uglify.Js(source, codeSettings.ToNUglify());
            ErrorList.AddRange(result.Errors.Select(e => new ContextError(e)));

            return result.Code ?? string.Empty;
        }
    }

    /// <summary>
    /// Writes a version 3 source map of one minified output to a text writer.
    /// </summary>
    public class V3SourceMap : System.IDisposable
    {
        public V3SourceMap(TextWriter writer)
        {
            Map = new NUglify.JavaScript.V3SourceMap(writer);
        }

        internal NUglify.JavaScript.V3SourceMap Map { get; }

        /// <summary>
        /// When true, the paths in the map are made relative to the map's own path.
        /// </summary>
        public bool MakePathsRelative
        {
            get => Map.MakePathsRelative;
            set => Map.MakePathsRelative = value;
        }

        public void StartPackage(string sourcePath, string mapPath) => Map.StartPackage(sourcePath, mapPath);

        public void EndPackage() => Map.EndPackage();

        public void Dispose() => Map.Dispose();
    }
}
