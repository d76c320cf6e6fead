/*
 * Signs users in against a remote account service when the feature is enabled. The static
 * Authenticate builds an instance, whose Login posts the credentials and checks both the reply and
 * group membership. The reply's user data is then mapped to a local user, which is created or
 * updated by email. On success, the static path adds the users role and the login right and
 * registers the code-based slider components before returning.
 */
using Selmelio.Core.RealityEngine;
using Selmelio.Module.SolriVan.RealityEngine.Requests.Authenticate;
using Selmelio.Sitepages.CMS;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.RealityEngine
{
    public class Authenticator : Selmelio.Module.SolriVan.Authenticator
    {
        /// <summary>
        /// Remote accounts outside this group are refused, even when the password is correct.
        /// </summary>
        public const string RequiredGroup = "argylefoxusers";

        private static object CreateOrUpdateLocker = new object();

        /// <summary>
        /// Off by default; while it is off, IsAuthenticatable rejects every request.
        /// </summary>
        public static bool IsEnabled { get; set; } = false;

        internal static bool IsAuthenticatable(WebsiteRequest req)
        {
            if (!IsEnabled)
            {
                return false;
            }

            // The routing check reads the posted email field, not the email argument later passed
            // to Authenticate.
            return req.P("email").IsRealityEngineEmail();
        }

        public static AuthenticationResponse Authenticate(
            WebsiteRequest req,
            string email,
            string password)
        {
            var authenticator = new Authenticator(req, email, password);
            var response = authenticator.Authenticate();

            if (response.IsSuccessful)
            {
                // Every successful sign-in through this path is given the users role and the login
                // right.
                response.User.Roles.Add(req.WEBSITE.ArgyleFoxAPI().Roles.Users);
                response.User.Rights.Add(req.WEBSITE.ArgyleFoxAPI().Rights.LoginToArgyleFox);

                // Blocks the request until the asynchronous slider setup has finished.
                req.WEBSITE.ArgyleFoxAPI().Sliders.AddAllCodeBasedSliderComponents().GetAwaiter().GetResult();
            }

            return response;
        }

        internal Authenticator(WebsiteRequest req, string email, string password) : base(req, email, password) { }

        public override AuthenticationResponse Authenticate()
        {
            if (!this.Login(this.Email, this.Password, out Requests.Authenticate.Result userData, out string errorMessage))
            {
                return new AuthenticationResponse("Authentication of your account failed because " + errorMessage);
            }

            var model = new RealityEngineUser.MyModel(userData);

            return new AuthenticationResponse(this.CreateOrUpdate(model));
        }

        private bool Login(string username, string password, out Requests.Authenticate.Result userData, out string errorMessage)
        {
            // The site's own protocol and domain are sent as the request's From value.
            var newRequest = new Requests.Authenticate.Request(this.WEBSITE.ENVIRONMENT.ProtocolAndDomain(), username, password);
            
            if (!newRequest.GetResponse(out userData, out errorMessage))
            {
                userData = null;
                return false;
            }

            if (!userData.IsSuccessful)
            {
                errorMessage = userData.ErrorMessage;
                return false;
            }

            // In this case the message for the user is set on the request, while errorMessage
            // keeps whatever the send left there.
            if (!userData.Groups.Contains(RequiredGroup))
            {
                this.Request.SetErrorMessage("Your password was accepted, but your user account restricts you from logging in here.");
                return false;
            }

            return true;
        }

        private User CreateOrUpdate(User.Model data)
        {
            // Existing users are updated without taking the lock; only the creation path is
            // serialized.
            if (this.Request.WEBSITE.ArgyleFoxAPI().Users.GetByEmail(data.Email, out User savedUser))
            {
                this.Request.WEBSITE.ArgyleFoxAPI().Users.Update(savedUser, data);
                return savedUser;
            }

            lock (CreateOrUpdateLocker)
            {
                // The lookup is repeated under the lock so that two concurrent first sign-ins with
                // the same email cannot both create a user. The lock is static, so this holds only
                // within one process.
                if (this.Request.WEBSITE.ArgyleFoxAPI().Users.GetByEmail(data.Email, out savedUser))
                {
                    this.Request.WEBSITE.ArgyleFoxAPI().Users.Update(savedUser, data);
                    return savedUser;
                }

                return this.Request.WEBSITE.ArgyleFoxAPI().Users.Create(data);
            }
        }
    }
}
