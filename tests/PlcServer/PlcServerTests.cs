/*
 * Tests that drive the one running PlcServer shared by the collection, over HTTP and over the
 * telegram TCP port, and then check its SQLite tables and the events on its stream. Because every
 * test in the collection shares the same process and database, each test uses its own press ids
 * and counters (12, 13 and 14 with 4711 to 4713) so that rows and events from different tests
 * cannot be confused.
 */
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

[Collection(PlcServerCollection.Name)]
public class PlcServerTests(PlcServerProgram program)
{
    [Fact]
    public async Task Connect_makes_the_press_once_and_stores_its_key()
    {
        // Press 31 connects twice with different keys, so the second connect has to update the
        // first row rather than add a second one.
        var page = await program.Http.GetStringAsync("plc/31/connect/first-key");
        await program.Http.GetStringAsync("plc/31/connect/second-key");

        Assert.Contains("31", page);
        var press = Assert.Single(program.Table("plcserverpresses").Query(new() { ["pressid"] = "31" }, 0));
        Assert.Equal("second-key", press.Get("apikey"));
    }

    [Fact]
    public async Task Login_answers_ok()
    {
        var response = await program.Http.PostAsync("api/login", new StringContent("{\"EmailAddress\":\"a@b.example\",\"Password\":\"x\"}", System.Text.Encoding.UTF8, "application/json"));

        Assert.Equal(200, (int)response.StatusCode);
    }

    [Fact]
    public async Task A_telegram_becomes_a_row_and_a_message_event()
    {
        // The stream is opened before the telegram is sent because an EventStream only receives
        // events from the moment it opens; an event sent earlier would never be seen.
        using var stream = await program.OpenStream();
        // Each field is written in BCD, so press 12 becomes the bytes 0x00 0x12 and counter 4711
        // becomes 0x00 0x00 0x47 0x11; the item with value 250 is expected back as a weight of
        // 25.0.
        using var plc = await PlcServerProgram.SendTelegrams(PlcServerProgram.Telegram(12, 4711, 1001, 2, (4, 250), (9, 1)));

        // The four counter bytes are read back as eight digits, so 4711 arrives as "00004711".
        var message = stream.WaitFor("message", e => (string)e["Content"]["counter"] == "00004711");

        Assert.Equal("text/event-stream", stream.ContentType);
        Assert.Equal("0012", (string)message["Content"]["press_id"]);
        Assert.Equal(25.0, (double)JArray.Parse((string)message["Content"]["items"])[0]["Weight"]);
        var row = Assert.Single(program.Table("messages").Query(new() { ["counter"] = "00004711" }, 0));
        Assert.Equal(("0012", "1001", "2", "0"), (row.Get("press_id"), row.Get("message_type_id"), row.Get("numberofitems"), row.Get("ispushed")));
    }

    [Fact]
    public async Task A_telegram_with_more_items_than_its_bytes_hold_is_refused()
    {
        using var stream = await program.OpenStream();
        // A count of 7 with no items cannot fit: the header takes 10 bytes and each item 6, so 46
        // bytes hold at most 6 items, while 7 would need 52.
        using var plc = await PlcServerProgram.SendTelegrams(PlcServerProgram.Telegram(13, 4712, 1001, 7));

        var error = stream.WaitFor("error", e => ((string)e["Content"]).Contains("7 items"));

        Assert.StartsWith("BAD:", (string)error["Content"]);
        Assert.Empty(program.Table("messages").Query(new() { ["counter"] = "00004712" }, 0));
    }

    [Fact]
    public async Task The_stream_tells_the_plc_status_every_15_seconds()
    {
        using var stream = await program.OpenStream();
        // Waiting for this message first makes sure the program has seen press 14 before the test
        // waits for the periodic status.
        using var plc = await PlcServerProgram.SendTelegrams(PlcServerProgram.Telegram(14, 4713, 1004, 0));
        stream.WaitFor("message", e => (string)e["Content"]["counter"] == "00004713");

        // The 20-second wait covers one full 15-second status period plus some slack.
        var status = stream.WaitFor("plc-status", e => true, 20);

        Assert.True((bool)status["IsConnected"]);
        Assert.Equal("0014", (string)status["PressId"]);
    }

    [Fact]
    public async Task A_remote_action_reaches_its_handler_and_an_unknown_one_answers_the_request_state()
    {
        // The password is base64-encoded, as Authenticate does it; this user does not exist.
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "nobody@plc.example", ["password"] = Convert.ToBase64String("wrong"u8.ToArray()) });
        var handled = JObject.Parse(await (await program.Http.PostAsync("remote/?action=backend-authenticate", form)).Content.ReadAsStringAsync());
        var unknown = JObject.Parse(await program.Http.GetStringAsync("remote/?action=no-such-action&spid=x"));

        // A handled action answers with data even when the credentials are wrong, while an unknown
        // action answers null data and echoes back its action and spid.
        Assert.NotNull(handled["data"]);
        Assert.Equal("backend-authenticate", (string)handled["action"]);
        Assert.Null(unknown["data"]);
        Assert.Equal(("no-such-action", "x"), ((string)unknown["action"], (string)unknown["spid"]));
    }
}
