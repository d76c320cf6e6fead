/*
 * A local user backed by the remote account service. MyModel copies the remote sign-in data into a
 * user model. After profile edits, ReceiveMyProfileInput sends the profile back to the service, so
 * the remote account follows local changes.
 */
using System;
using Selmelio.Core;
using Selmelio.Core.RealityEngine;
using Selmelio.Module.SolriVan.RealityEngine.Requests.UpdateUser;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.RealityEngine
{
    public class RealityEngineUser : User
    {
        public new class MyModel : User.Model
        {
            public MyModel(Requests.Authenticate.Result userData) : base(typeof(RealityEngineUser))
            {
                this.Email = userData.User.Email;
                this.FirstName = userData.User.FirstName;
                this.LastName = userData.User.LastName;
                this.Phone = userData.User.Phone;
                this.Image = userData.User.ImageUrl;
                this.UITheme = userData.User.UITheme;

                // This is a bit confusing. In code, I want to refer to the official property "IsLiveViewEnabled", but how
                // the API stores it is as "IsLiveViewDisabled", because that's how it was coded for the existing property.
                var enabled = userData.User.IsLiveViewEnabled;
                // Null stays null, so an unknown setting remains unset; an enabled value of true
                // is stored as disabled false.
                this.IsLiveViewDisabled = enabled.HasValue ? !enabled.Value : null;
            }
        }

        public RealityEngineUser(DatastoreItem datastoreItem) : base(datastoreItem) { }

        public override bool ReceiveMyProfileInput(ArgyleFoxRequest req, out string errorMessage)
        {
            // The remote service is contacted only after the base method accepts the input; a
            // remote failure returns false with the remote error message.
            if (!base.ReceiveMyProfileInput(req, out errorMessage))
            {
                return false;
            }

            var request = new Request(this.WEBSITE.ENVIRONMENT.ProtocolAndDomain(), this.ToUserData());
            
            return request.GetResponse(out errorMessage);
        }

        private Requests.Authenticate.User ToUserData()
        {
            // Mirrors MyModel in reverse, except that the phone comes from Contacts and the image
            // URL is made absolute.
            var x = new Requests.Authenticate.User()
            {
                Email = this.Email,
                FirstName = this.FirstName,
                LastName = this.LastName,
                Phone = this.Contacts.Phone,
                ImageUrl = this.GetFullImageUrl(),
                UITheme = this.UITheme,
                IsLiveViewEnabled = this.IsLiveViewEnabled,
            };
            return x;
        }

        /// <summary>
        /// An empty image gives null. A value starting with http, which covers https, is kept as
        /// is. Anything else, such as /images/a.png, gets the site's protocol and domain in front.
        /// </summary>
        private string? GetFullImageUrl()
        {
            if (this.Image.IsEmpty())
            {
                return null;
            }
            
            if (this.Image.StartsWith("http"))
            {
                return this.Image;
            }

            return this.WEBSITE.ENVIRONMENT.ProtocolAndDomain() + this.Image;
        }
    }
}
