/*
 * Contract for reporting problems at two levels, warnings and fatalities, from exceptions, text or
 * dictionaries.
 */
namespace Selmelio.Core;

public interface iErrorHandler
{

    void Warning(Exception ex);
    void Warning(String text, Exception ex);
    void Warning(iDict dict, Exception ex);
    void Warning(String text);
    void Warnings(String text, DICT dict);

    void Fatality(Exception ex);
    void Fatality(String text, Exception ex);
    void Fatality(String text);

}
