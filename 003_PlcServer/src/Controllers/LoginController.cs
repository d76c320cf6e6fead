/*
 * Exposes POST api/login, which binds an email address and password from the JSON body and answers
 * with 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using Selmelio.Sitepages.CMS;

namespace PlcServer.Controllers
{
    [ApiController]
    [Route("api/login")]
    public class LoginController : ControllerBase
    {
        private static API API => Website.INSTANCE.PlcServerAPI();
        [HttpPost]
        public IActionResult Login([FromBody] LoginRequest req)
        {
            return Ok();
        }

        /// <summary>
        /// JSON body for the login endpoint, bound by property name.
        /// </summary>
        public class LoginRequest
        {
            public string EmailAddress { get; set; }
            public string Password { get; set; }
        }
    }
}
