/*
 * Holds editor mode strings for code fields, mostly MIME-type names for each language.
 */
namespace Selmelio.Module.SolriVan.FieldTypes.Code;

public static class Modes
{
    /// <summary>
    /// Mixed is a null constant rather than a string, so code reading a mode can receive null.
    /// </summary>
    public const string Mixed      = null;
    public const string CSharp     = "text/x-csharp";
    public const string Scss       = "text/x-scss";
    public const string Java       = "text/x-java";
    public const string Scala      = "text/x-scala";
    public const string Kotlin     = "text/x-kotlin";
    public const string ObjectiveC = "text/x-objectivec";
    public const string Squirrel   = "text/x-squirrel";
    public const string Css        = "text/css";
    public const string Less       = "text/x-less";
    public const string Gss        = "text/x-gss";
    /// <summary>
    /// Javascript and EcmaScript are separate constants with different values.
    /// </summary>
    public const string Javascript = "text/javascript";
    public const string EcmaScript = "text/ecmascript";
    /// <summary>
    /// Json has the same value as ContentTypes.Json in the core API namespace.
    /// </summary>
    public const string Json       = "application/json";
    public const string TypeScript = "text/typescript";
    public const string Xml        = "text/xml";
    public const string Html       = "text/html";
    public const string DockerFile = "text/x-dockerfile";
    public const string Powershell = "application/x-powershell";
}
