using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Signs a user in by some means other than the local password, from the email address and
    /// password given to the sign-in page.
    /// </summary>
    public abstract class Authenticator
    {
        protected Authenticator(WebsiteRequest req, string email, string password)
        {
            Request = req;
            Email = email;
            Password = password;
        }

        public WebsiteRequest Request { get; }
        public string Email { get; }
        public string Password { get; }
        public iWebsite WEBSITE => Request.WEBSITE;

        public abstract AuthenticationResponse Authenticate();
    }

    /// <summary>
    /// The outcome of an Authenticator: the signed-in user, or why it failed.
    /// </summary>
    public class AuthenticationResponse
    {
        public AuthenticationResponse(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public AuthenticationResponse(User user)
        {
            User = user;
        }

        public User User { get; }
        public string ErrorMessage { get; }
        public bool IsSuccessful => User != null;
    }
}
