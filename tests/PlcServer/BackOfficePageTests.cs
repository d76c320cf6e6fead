/*
 * Checks the back office's entry actions over HTTP: the slider's sections and buttons, the main
 * page with and without a session, the page and chart scripts, and the bearer check on a route of
 * the separate caller program. Most tests sign in through the shared program fixture and read the
 * JSON or HTML answers of /remote/?action=NAME. The last test uses the StartedCaller fixture
 * instead, whose own sign-in gives the session id that the caller's route must accept.
 */
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// All tests of this collection run against one running program and its database, so none can rely
/// on a fresh state.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class BackOfficePageTests(PlcServerProgram program, StartedCaller started)
{
    [Fact]
    public async Task The_slider_holds_the_buttons_of_the_code_and_of_the_plugins()
    {
        var sid = await program.SignIn();
        // The slider is read with the session id in the query. Its groups are then flattened into
        // a map from section name to button labels, and ToDictionary throws if two sections share
        // a name.
        var slider = await BackOffice.Get(program.Http, "argylefox-slider", sid);
        // The admin section is named "Admin Settings", or "System Settings" once first-run has run.
        var sections = slider["data"]["groups"].SelectMany(g => g["sections"]).ToDictionary(s => (string)s["name"], s => s["buttons"].Select(b => (string)b["label"]).ToArray());

        // The admin section is found by its Users Manager button instead of by its name. Single
        // fails if no section, or more than one, has that button, and Superset lets plugins add
        // further buttons.
        Assert.Superset(new HashSet<string> { "Users Manager", "Datastores Manager", "Control Panels Manager", "Diagnostics", "Clear Cache", "Re-Install Everything" }, sections.Values.Single(b => b.Contains("Users Manager")).ToHashSet());
        Assert.Superset(new HashSet<string> { "Settings", "Clear Cache" }, sections["Settings"].ToHashSet());
        Assert.Contains("PLC Server Manager", sections["Data Management"]);
        // Reads the program's captured output lines to check that the slider request logged no
        // hook-emitter error for cms-slider.
        Assert.DoesNotContain(program.Output, l => l.Contains("Hook Emitter has not been declared") && l.Contains("cms-slider"));
    }

    [Fact]
    public async Task The_main_page_and_the_slider_answer_a_session_and_refuse_without_one()
    {
        // The session is sent in the query, left out, sent as an unknown value, and sent as a
        // bearer header with the same sid.
        var sid = await program.SignIn();
        var page = await program.Http.GetStringAsync("remote/?action=argylefox&sid=" + sid);
        var noPage = await program.Http.GetStringAsync("remote/?action=argylefox");
        var slider = await BackOffice.Get(program.Http, "argylefox-slider", sid);
        var bearer = new HttpRequestMessage(HttpMethod.Get, "remote/?action=argylefox-slider");
        bearer.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sid);
        // The Authorization header replaces the sid query parameter, and this answer's data must
        // equal the data of the query-sid answer.
        var byBearer = JObject.Parse(await (await program.Http.SendAsync(bearer)).Content.ReadAsStringAsync());
        var noSlider = await BackOffice.Get(program.Http, "argylefox-slider");
        var unknownSid = await BackOffice.Get(program.Http, "argylefox-slider", "no-such-session");

        Assert.StartsWith("<!DOCTYPE html>", page);
        Assert.EndsWith("</html>", page.TrimEnd());
        Assert.Contains($"data-sid=\"{sid}\"", page);
        Assert.Contains($"<script src=\"/remote/?action=argylefox-data-js&sid={sid}\"></script>", page);
        // Any '{' left anywhere in the served HTML fails this test.
        Assert.DoesNotContain("{", page);
        // Without a session, the main page answers plain text starting with "not authorized"
        // instead of HTML.
        Assert.StartsWith("not authorized", noPage);
        Assert.DoesNotContain("<html>", noPage);
        Assert.Equal("OK", (string)slider["status"]);
        Assert.NotEmpty(slider["data"]["groups"]);
        Assert.Equal(slider["data"].ToString(), byBearer["data"].ToString());
        // A missing session and an unknown session must be refused alike: ERROR status, the same
        // message and no data.
        foreach (var refused in new[] { noSlider, unknownSid })
        {
            Assert.Equal(("ERROR", "not authorized"), ((string)refused["status"], (string)refused["message"]));
            Assert.Null(refused["data"]);
        }
    }

    [Fact]
    public async Task The_page_script_is_served()
    {
        // The page script is asked for without a session.
        var response = await program.Http.GetAsync("remote/?action=argylefox-js");
        var script = await response.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/javascript", response.Content.Headers.ContentType.MediaType);
        Assert.Contains("window.ArgyleFoxData.slider.groups", script);
        Assert.DoesNotContain("\"action\":\"argylefox-js\"", script);
    }

    [Fact]
    public async Task The_chart_script_and_the_Chart_js_build_are_served()
    {
        // Both scripts come through the resource-js action, whose url parameter is a path under
        // /functions/modules.
        var appChart = await program.Http.GetStringAsync("remote/?action=resource-js&url=/functions/modules/chartjs/js/appchart.js");
        var chartJs = await program.Http.GetStringAsync("remote/?action=resource-js&url=/functions/modules/chartjs/js/v371/chart.js");

        Assert.Contains("chart-js-dependencies", appChart);
        Assert.Contains("Chart.js v3.7.1", chartJs);
    }

    [Fact]
    public async Task A_route_of_a_controller_derived_from_ArgyleFoxRequestController_takes_the_bearer_session()
    {
        // The caller program is started by the StartedCaller fixture, and its SignIn gives the sid
        // this route must accept.
        var caller = started.Caller;
        var sid = (await started.SignIn()).Sid;

        // Sends GET caller/account with the given raw Authorization value, or with no header when
        // it is null. TryAddWithoutValidation passes malformed values such as "Bearer " through,
        // so the route judges them instead of HttpClient.
        async Task<(HttpStatusCode, JObject)> Account(string authorization)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "caller/account");
            if (authorization != null) request.Headers.TryAddWithoutValidation("Authorization", authorization);
            var response = await caller.Http.SendAsync(request);
            return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
        }
        // Of the five cases, the missing header, the Basic scheme and the empty token must each
        // answer 400, the unknown session 401, and the valid session 200.
        var (noHeader, noHeaderBody) = await Account(null);
        var (otherScheme, _) = await Account("Basic " + sid);
        var (emptyToken, _) = await Account("Bearer ");
        var (unknown, unknownBody) = await Account("Bearer no-such-session");
        var (signedIn, account) = await Account("Bearer " + sid);

        Assert.Equal((HttpStatusCode.BadRequest, "you must supply an authorization header"), (noHeader, (string)noHeaderBody["errorMessage"]));
        Assert.Equal(HttpStatusCode.BadRequest, otherScheme);
        Assert.Equal(HttpStatusCode.BadRequest, emptyToken);
        Assert.Equal((HttpStatusCode.Unauthorized, "not authorized"), (unknown, (string)unknownBody["errorMessage"]));
        Assert.Equal(HttpStatusCode.OK, signedIn);
        // The route echoes the account's email together with the same sid it was given.
        Assert.Equal((StartedCaller.Email, sid), ((string)account["email"], (string)account["sid"]));
    }
}
