// Stand-in for LibSassHost: SassCompiler.Compile, CompilationOptions, CompilationResult,
// OutputStyle and IFileManager, as the site calls them. It is not a Sass engine: it inlines
// @import-ed files, drops // comments, puts the values of $variables in place and, for the
// compressed style, drops /* */ comments and needless white space. Nesting, mixins and
// functions reach the output as they are written.
using System.Text;
using System.Text.RegularExpressions;

namespace LibSassHost
{
    public enum OutputStyle
    {
        Nested = 0,
        Expanded = 1,
        Compact = 2,
        Compressed = 3
    }

    public class CompilationOptions
    {
        /// <summary>
        /// This stub never reads SourceMap, so no source map is produced; LibSassHost generates one
        /// when it is true.
        /// </summary>
        public bool SourceMap { get; set; }
        public OutputStyle OutputStyle { get; set; } = OutputStyle.Nested;
    }

    /// <summary>
    /// This stub's result has no SourceMap member, unlike LibSassHost's CompilationResult, which
    /// carries the generated map.
    /// </summary>
    public class CompilationResult
    {
        public CompilationResult(string compiledContent, IList<string> includedFilePaths)
        {
            CompiledContent = compiledContent;
            IncludedFilePaths = includedFilePaths;
        }

        public string CompiledContent { get; }
        public IList<string> IncludedFilePaths { get; }
    }

    /// <summary>
    /// Where imported files are read from.
    /// </summary>
    public interface IFileManager
    {
        bool SupportsConversionToAbsolutePath { get; }
        string GetCurrentDirectory();
        bool FileExists(string path);
        bool IsAbsolutePath(string path);
        string ToAbsolutePath(string path);
        string ReadFile(string path);
    }

    public class SassCompilationException : Exception
    {
        public SassCompilationException(string message) : base(message)
        {
        }
    }

    public static class SassCompiler
    {
        public static IFileManager FileManager { get; set; }

        private static readonly Regex ImportPattern = new Regex(@"@import\s+([^;]+);", RegexOptions.Compiled);
        private static readonly Regex VariableDeclarationPattern = new Regex(@"(?<![\w-])\$([\w-]+)\s*:\s*([^;{}]+?)\s*(!default)?\s*;", RegexOptions.Compiled);
        private static readonly Regex VariableUsePattern = new Regex(@"\$([\w-]+)", RegexOptions.Compiled);

        public static CompilationResult Compile(string content, CompilationOptions options = null)
        {
            options ??= new CompilationOptions();
            var included = new List<string>();
            var text = Inline(content ?? string.Empty, included, 0);
            text = RemoveLineComments(text);
            text = ReplaceVariables(text);
            CheckBraces(text);
            // Only Compressed changes the output here; Nested, Expanded and Compact all give the
            // same text, whereas LibSassHost lays out each of these styles differently.
            if (options.OutputStyle == OutputStyle.Compressed)
            {
                text = Compress(text);
            }
            return new CompilationResult(text.Trim(), included);
        }

        /// <summary>
        /// Replaces each @import of a Sass file with the file's text. Imports of plain CSS (a .css
        /// file, a url or an address) stay as they are.
        /// </summary>
        private static string Inline(string text, List<string> included, int depth)
        {
            if (depth > 32)
            {
                throw new SassCompilationException("Imports nest too deep.");
            }
            return ImportPattern.Replace(text, match =>
            {
                var result = new StringBuilder();
                foreach (var part in match.Groups[1].Value.Split(','))
                {
                    var name = part.Trim().Trim('"', '\'');
                    if (name.StartsWith("url(") || name.EndsWith(".css") || name.Contains("://"))
                    {
                        result.Append("@import " + part.Trim() + ";");
                        continue;
                    }
                    var path = Find(name);
                    if (path == null)
                    {
                        throw new SassCompilationException("File to import not found or unreadable: " + name);
                    }
                    included.Add(path);
                    result.AppendLine(Inline(FileManager.ReadFile(path), included, depth + 1));
                }
                return result.ToString();
            });
        }

        private static string Find(string name)
        {
            if (FileManager == null)
            {
                return null;
            }
            var directory = name.Contains('/') ? name.Substring(0, name.LastIndexOf('/') + 1) : string.Empty;
            var file = name.Substring(directory.Length);
            var candidates = new List<string> { name, name + ".scss", directory + "_" + file + ".scss", directory + "_" + file, name + ".sass" };
            if (!name.StartsWith("/"))
            {
                var current = FileManager.GetCurrentDirectory()?.Replace('\\', '/').TrimEnd('/');
                if (!string.IsNullOrEmpty(current))
                {
                    candidates.AddRange(candidates.ToArray().Select(c => current + "/" + c));
                }
            }
            return candidates.FirstOrDefault(c => FileManager.FileExists(c));
        }

        /// <summary>
        /// Drops // comments, but not the // of an address inside a string or url().
        /// </summary>
        private static string RemoveLineComments(string text)
        {
            var result = new StringBuilder(text.Length);
            char quote = '\0';
            var inBlockComment = false;
            var parentheses = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                var next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (inBlockComment)
                {
                    result.Append(c);
                    if (c == '*' && next == '/')
                    {
                        result.Append(next);
                        i++;
                        inBlockComment = false;
                    }
                    continue;
                }
                if (quote != '\0')
                {
                    result.Append(c);
                    if (c == '\\' && next != '\0')
                    {
                        result.Append(next);
                        i++;
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '(')
                {
                    parentheses++;
                }
                else if (c == ')' && parentheses > 0)
                {
                    parentheses--;
                }
                else if (c == '/' && next == '*')
                {
                    inBlockComment = true;
                }
                else if (c == '/' && next == '/' && parentheses == 0)
                {
                    while (i < text.Length && text[i] != '\n')
                    {
                        i++;
                    }
                    result.Append('\n');
                    continue;
                }
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Takes out the variable declarations, in order, and writes each value where its
        /// variable is used. A "!default" value counts only when the variable has none yet.
        /// </summary>
        private static string ReplaceVariables(string text)
        {
            var variables = new Dictionary<string, string>();
            var result = new StringBuilder();
            var position = 0;
            foreach (Match match in VariableDeclarationPattern.Matches(text))
            {
                result.Append(Substitute(text.Substring(position, match.Index - position), variables));
                var name = match.Groups[1].Value;
                var value = Substitute(match.Groups[2].Value, variables);
                if (!match.Groups[3].Success || !variables.ContainsKey(name))
                {
                    variables[name] = value;
                }
                position = match.Index + match.Length;
            }
            result.Append(Substitute(text.Substring(position), variables));
            return result.ToString();
        }

        private static string Substitute(string text, Dictionary<string, string> variables)
        {
            return VariableUsePattern.Replace(text, match =>
            {
                if (!variables.TryGetValue(match.Groups[1].Value, out var value))
                {
                    throw new SassCompilationException("Undefined variable: \"$" + match.Groups[1].Value + "\".");
                }
                return value;
            });
        }

        private static void CheckBraces(string text)
        {
            var depth = 0;
            foreach (var c in text)
            {
                if (c == '{') depth++;
                if (c == '}') depth--;
                if (depth < 0)
                {
                    throw new SassCompilationException("Invalid CSS: unexpected \"}\".");
                }
            }
            if (depth != 0)
            {
                throw new SassCompilationException("Invalid CSS: expected \"}\".");
            }
        }

        private static string Compress(string text)
        {
            text = Regex.Replace(text, @"/\*(?!!)[\s\S]*?\*/", string.Empty);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"\s*([{};,>])\s*", "$1");
            text = Regex.Replace(text, @":\s+", ":");
            return text.Replace(";}", "}");
        }
    }
}
