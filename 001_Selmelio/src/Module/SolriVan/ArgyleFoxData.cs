/*
 * Builds, for one back-office request, what the back-office script starts from and turns it into a
 * single script statement. Get reads the session's sid and user, the control panel filtered for
 * that user, the tool windows the user may open, and the settings id and theme color. ToJS then
 * serializes the result under the JsonProperty names. Get uses req.Session without a null check,
 * so it must only run for a request that has a session.
 */
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// What the back-office script starts from: the signed-in user, the control panel it may see,
    /// its tool windows and the settings the page needs. It is sent as a script that sets
    /// window.ArgyleFoxData.
    /// </summary>
    public class ArgyleFoxData : iSerializable
    {
        public const string VariableName = "ArgyleFoxData";

        /// <summary>
        /// The slider is awaited first, so the object is built only once the control panel has
        /// loaded.
        /// </summary>
        public static async Task<ArgyleFoxData> Get(ArgyleFoxRequest req)
        {
            var api = req.WEBSITE.ArgyleFoxAPI();
            var user = req.Session.User;
            var slider = await api.Sliders.Get();

            // A user with no UI theme gets the name of UIThemes.Default. A live view setting of
            // null counts as enabled.
            return new ArgyleFoxData()
            {
                Sid = req.Session.Sid,
                User = new UserData()
                {
                    Id = user.Id,
                    Name = user.Name,
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Image = user.Image,
                    UITheme = (user.UITheme ?? UIThemes.Default).ToName(),
                    IsLiveViewEnabled = user.IsLiveViewEnabled ?? true,
                    IsSuperAdmin = user.IsSuperAdmin
                },
                Slider = slider.ToSerializable(user),
                Windows = api.ToolWindows.For(user),
                SettingsId = api.Settings.Id,
                ThemeColor = api.Settings.ThemeColor
            };
        }

        [JsonProperty("sid")] public string Sid { get; set; }
        [JsonProperty("user")] public UserData User { get; set; }
        [JsonProperty("slider")] public Slider.Serializable Slider { get; set; }
        [JsonProperty("windows")] public Window[] Windows { get; set; }
        [JsonProperty("settingsId")] public int SettingsId { get; set; }
        [JsonProperty("themeColor")] public string ThemeColor { get; set; }

        /// <summary>
        /// The JSON keys are the JsonProperty names, so the output reads like window.ArgyleFoxData
        /// = {"sid":"...","user":{...},...};
        /// </summary>
        public string ToJS()
        {
            return "window." + VariableName + " = " + JsonConvert.SerializeObject(this) + ";";
        }

        /// <summary>
        /// Only these fields of the user reach the page script.
        /// </summary>
        public class UserData : iSerializable
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("email")] public string Email { get; set; }
            [JsonProperty("firstName")] public string FirstName { get; set; }
            [JsonProperty("lastName")] public string LastName { get; set; }
            [JsonProperty("image")] public string Image { get; set; }
            [JsonProperty("uiTheme")] public string UITheme { get; set; }
            [JsonProperty("isLiveViewEnabled")] public bool IsLiveViewEnabled { get; set; }
            [JsonProperty("isSuperAdmin")] public bool IsSuperAdmin { get; set; }
        }
    }
}
