/*
 * Kinds of source code: JavaScript, stylesheet, a mix, or unknown.
 */
namespace Selmelio.Libraries.AjaxMin;

public enum CodeType
{
    Unknown,
    JavaScript,
    StyleSheet,
    Mix,
}
