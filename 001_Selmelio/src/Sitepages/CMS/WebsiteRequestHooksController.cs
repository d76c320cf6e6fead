/*
 * Runs website request hooks in registration order rather than by priority, and reports an error
 * message if any callback's awaited task fails.
 */
namespace Selmelio.Sitepages.CMS
{
    using Selmelio.Core;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class WebsiteRequestHooksController : AttributeHooksController<WebsiteRequestAttribute, WebsiteRequest>
    {
        /// <summary>
        /// No hooks gives a successful count of 0 rather than an error. Count is raised before each
        /// call, so it counts attempts. When any call fails, the last error message is returned in
        /// place of the count.
        /// </summary>
        public override async Task<AsyncResult<int>> Invoke(WebsiteRequest req)
        {
            var bundle = new WebsiteRequest[] { req };
            var count = 0;
            string errorMessage = null;
            if (!Get(req, out var actions))
            {
                return new AsyncResult<int>(count);
            }
            var result = true;
            foreach (var uri in actions)
            {
                count++;
                try
                {
                    await uri.Invoke(bundle);
                }
                catch (ThreadAbortException)
                {
                    // do not care.
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    req.WEBSITE.Exceptions.Add(ex);
                    ConsoleLogger.Important(req.WEBSITE, typeof(WebsiteRequest), "Error in Callback. ex=" + ex.ToString());
                    result = false;
                }
            }
            if (!result)
            {
                return new AsyncResult<int>(errorMessage);
            }
            return new AsyncResult<int>(count);
        }
    }
}
