/*
 * A Response with the name "Redirect" that carries a target URL and whether to open it in a new
 * window.
 */
using System.Reflection;

namespace Selmelio.Module.Pages3.Responses
{
    public class Redirect : Response
    {
        public Redirect(string redirectUrl, bool newWindow) : base("Redirect")
        {
            Url = redirectUrl;
            NewWindow = newWindow;
        }

        /// <summary>
        /// When only a URL is given, NewWindow is false.
        /// </summary>
        public Redirect(string redirectUrl) : this(redirectUrl, false){}

        public string Url { get; set; }

        public bool NewWindow { get; set; }
    }
}
