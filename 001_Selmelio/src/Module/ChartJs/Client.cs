/*
 * Wraps one server-sent-events connection. Send writes and flushes a message, Wait holds the
 * request open, and Stop marks the client dead, so later sends are skipped and pruning drops it.
 */
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;

namespace Selmelio.Module.ChartJs
{

  public class Client
  {
    internal HttpContext HttpContext { get; private set; }
    private iWebsite WEBSITE { get; }
    internal Client(iWebsite website, HttpContext httpContext)
    {
      WEBSITE = website;
      HttpContext = httpContext;
    }
    internal bool IsStopped { get; private set; }
    public void Send(string message)
    {
      if (IsStopped)
        return;

      // Any failed write stops the client; only exceptions other than null references and HTTP
      // exceptions are logged.
      try
      {
        HttpContext.Response.Write(message);
        HttpContext.Response.Flush();
      }
      catch (NullReferenceException)
      {
        Stop();
      }
      catch (System.Web.HttpException)
      {
        Stop();
      }
      catch (Exception ex)
      {
        ConsoleLogger.Important(WEBSITE, GetType(), ex.ToString());
        Stop();
      }
    }
    internal void Set(HttpContext httpContext)
    {
      HttpContext = httpContext;
    }

    internal void Wait()
    {
      // Polls every 10 seconds until the client is stopped or a minute has passed, so a connection
      // lasts at most about 70 seconds. A Stop at 25 seconds is noticed at the 30-second check.
      var now = DateTime.Now;
      while (!IsStopped && now.AddMinutes(1) > DateTime.Now)
        System.Threading.Thread.Sleep(10000);

      HttpContext.Response.Close();
    }
    internal void Stop() => IsStopped = true;
  }
}
