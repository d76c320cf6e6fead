using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Marks a hook method as the handler of one back-office action. The method takes the
    /// ArgyleFoxRequest of the call and runs only for a signed-in session.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public class ArgyleFoxRequestAttribute : Attribute, iWebsiteRequestAttribute
    {
        public string Action { get; }
        public WebsiteRequest.Priorities Priority { get; }

        public ArgyleFoxRequestAttribute(string action) : this(action, WebsiteRequest.Priorities.Normal)
        {
        }

        public ArgyleFoxRequestAttribute(string action, WebsiteRequest.Priorities priority)
        {
            Action = action;
            Priority = priority;
        }
    }

    /// <summary>
    /// The back-office handlers, keyed by action name. Handlers are attached from the website hooks
    /// by WireUp, and plugin view actions add themselves at run time.
    /// </summary>
    public class ArgyleFoxRequestHooksController : AttributeHooksController<ArgyleFoxRequestAttribute, ArgyleFoxRequest>
    {
        /// <summary>
        /// True when at least one handler is bound to the action.
        /// </summary>
        public bool Contains(string action)
        {
            if (action.IsEmpty())
                return false;

            return Hooks.TryGetValue(action, out var list) && list.Count > 0;
        }

        /// <summary>
        /// Attaches the back-office handlers of every website hooks instance, and lets the website
        /// requests that no website handler serves ("/remote/?action=...") run as back-office
        /// requests.
        /// </summary>
        public void WireUp()
        {
            WebsiteAssemblyExtensions.WireUp(this);

            WebsiteRequest.AuthorizedRequestHandler = new ArgyleFoxRequest.RemoteRequestHandler();
        }
    }

    /// <summary>
    /// A request made by the back office. It carries the signed-in session, found by the sid of
    /// the request (the bearer token or the "sid" value of the query string).
    /// </summary>
    public class ArgyleFoxRequest : WebsiteRequest
    {
        public static new ArgyleFoxRequestHooksController Hooks { get; } = new ArgyleFoxRequestHooksController();

        public ArgyleFoxRequest(HttpContext httpContext, iWebsite website) : base(httpContext, website)
        {
            _Session = ApplicationExtensions.GetLazy(SessionGetter);
        }

        private Lazy<UserSession> _Session { get; }

        /// <summary>
        /// The session of the signed-in user, or null when the sid is missing, unknown or ended.
        /// </summary>
        public UserSession Session => _Session.Value;

        private UserSession SessionGetter()
        {
            var sid = Sid;

            if (sid.IsEmpty())
                return null;

            if (!WEBSITE.ArgyleFoxAPI().Users.Sessions.Get(sid, out var session))
                return null;

            if (session.User == null)
                return null;

            session.OnRequest(this);

            return session;
        }

        /// <summary>
        /// A request is authorized when it belongs to a live session whose user may still sign in
        /// to the back office.
        /// </summary>
        public bool IsAuthorized
        {
            get
            {
                var session = Session;

                if (session == null)
                    return false;

                return session.User.CanLogin();
            }
        }

        /// <summary>
        /// Back-office requests are served under /cms, so links and redirects to back-office
        /// actions point there.
        /// </summary>
        public override string GetBaseUrl() => Selmelio.Mvc.Controllers.DynamicController.BackOfficePath;

        /// <summary>
        /// Asks the back office to open the editor of the item.
        /// </summary>
        public void AddEditResponse(string spid, int id)
        {
            Responses.Add(new Responses.Edit(spid, id));
        }

        /// <summary>
        /// Asks the back office to reload the open editor of the item.
        /// </summary>
        public void AddEditorToRefresh(string spid, int id)
        {
            Responses.Add(new Responses.EditorRefresh(spid, id));
        }

        /// <summary>
        /// Finds the file uploaded for expectedVariable and moves it into publicTempPath. The value
        /// of the variable is the code that "do-upload" gave the upload; it is read from the posted
        /// values, or from the query string when the input is sent that way. A multipart post that
        /// carries the file itself under the variable is stored directly.
        /// </summary>
        public bool TryGetUpload(Input.Types expectedInputType, string expectedVariable, string publicTempPath, out DoUpload upload, out string errorMessage)
        {
            var code = GetUploadCode(expectedInputType, expectedVariable);

            if (!code.IsEmpty())
            {
                if (Session == null)
                {
                    upload = null;
                    errorMessage = "not authorized";
                    return false;
                }

                return WEBSITE.DoAPI().Uploads.ArgyleFox.TryGet(this, code, publicTempPath, out upload, out errorMessage);
            }

            if (expectedInputType == Input.Types.Multipart && UploadedFiles.Length > 0)
            {
                if (!this.ReceivePostedFile(publicTempPath, out var publicPath, out errorMessage))
                {
                    upload = null;
                    return false;
                }

                upload = new DoUpload(WEBSITE, new FileInfo(WEBSITE.FILESYSTEM.castLocalFile(publicPath)))
                {
                    PublicPath = publicPath,
                    ObfuscateFilename = false
                };
                errorMessage = null;
                return true;
            }

            upload = null;
            errorMessage = "No file upload received.";
            return false;
        }

        private string GetUploadCode(Input.Types expectedInputType, string expectedVariable)
        {
            if (expectedVariable.IsEmpty())
                return string.Empty;

            if (expectedInputType == Input.Types.GET)
                return Q(expectedVariable).OrDefault(() => P(expectedVariable));

            return P(expectedVariable).OrDefault(() => Q(expectedVariable));
        }

        /// <summary>
        /// Runs a website request of a back-office action as a back-office request; the back-office
        /// request writes the answer.
        /// </summary>
        public class RemoteRequestHandler : AuthorizedRequestHandlerObject
        {
            public override async Task<AsyncResult<Results>> Process(WebsiteRequest req)
            {
                if (!Hooks.Contains(req.Action))
                    return new AsyncResult<Results>(Results.NotAnAuthorizedRequest);

                await new ArgyleFoxRequest(req.HttpContext, req.WEBSITE).Process();

                req.End();

                return new AsyncResult<Results>(Results.Success);
            }
        }

        /// <summary>
        /// Back-office actions need a signed-in session: without one the answer is a NotAuthorized
        /// response. An action that no back-office handler serves is handled as a plain website
        /// request.
        /// </summary>
        public override async Task Process()
        {
            if (!Hooks.Contains(Action))
            {
                await base.Process();
                return;
            }

            if (!IsAuthorized)
            {
                Responses.Add(new Responses.NotAuthorized());
                SetErrorMessage("not authorized");
                await HttpContext.Response.WriteAsync(ToJson());
                return;
            }

            var result = await Hooks.Invoke(this);

            if (!result)
            {
                SetErrorMessage(result.ErrorMessage);
            }

            if (!IsEnded)
            {
                await HttpContext.Response.WriteAsync(ToJson());
            }
        }
    }
}
