/*
 * iLog writes text, optionally with a percentage; iLogger adds important messages, exception
 * overloads and trace output.
 */
namespace Selmelio.Core;

public interface iLog
{
    iContext CONTEXT { get; }
    void Log(string text);
    void Log(string text, double percentage);
}

public interface iLogger : iLog
{

    void Important(string text);
    void Important(double pct, string text);
    void Important(string text, Exception ex);
    void Important(Exception ex);
    void Trace(string text);

}
