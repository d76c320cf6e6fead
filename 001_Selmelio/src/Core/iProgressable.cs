/*
 * Contract for long-running work that raises progress, completion and error events and exposes its
 * state.
 */
namespace Selmelio.Core;

public interface iProgressable
{
    event EventHandler<double> Progress;
    event EventHandler<bool> Completed;
    event EventHandler<Exception> Error;
    Boolean IsCompleted { get; }
    Boolean IsSuccessful { get; }
    Double PercentCompleted { get; }
}
