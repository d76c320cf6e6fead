/*
 * Drives the running PLC server through its HTTP routes and event stream, then checks what the
 * portal received and what the settings, presses and messages tables hold. A test connects presses
 * with keys over GET routes, opens the event stream, and then sends telegrams, so the stream sees
 * the events it waits for. The upload queue posts rows in the background, so portal checks poll
 * until a deadline. All tests share one program through the collection, and EnsureRegistered makes
 * the account registration a starting point that does not depend on test order.
 */
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

[Collection(PlcServerCollection.Name)]
public class RemoteJobsTests(PlcServerProgram program)
{
    /// <summary>
    /// Posts a JSON body with an APIKey property and returns the raw response, so both the status
    /// code and the error text can be checked.
    /// </summary>
    private Task<HttpResponseMessage> PostKey(string key) => program.Http.PostAsync("api/messages/apikey", PlcServerProgram.Json(new { APIKey = key }));

    [Fact]
    public async Task An_api_key_is_checked_with_the_portal_then_kept_with_the_press_keys_and_this_machine_registered_with_its_tunnel()
    {
        // Press 41 is connected with a key before its telegram arrives, so its message row is
        // stored with that key.
        await program.Http.GetStringAsync("plc/41/connect/old-key");
        using var stream = await program.OpenStream();
        // The portal refuses press 41's old key: its row waits unpushed until the route gives the press its key.
        using var plc = await PlcServerProgram.SendTelegrams(PlcServerProgram.Telegram(41, 4001, 1001, 0));
        // Counters come back as eight-digit, zero-padded text: 4001 becomes "00004001".
        stream.WaitFor("message", e => (string)e["Content"]["counter"] == "00004001");

        var empty = await PostKey("");
        var unknown = await PostKey("no-such-account");
        // The account key is posted last, so the settings read below hold its registration and not
        // the rejected ones.
        var good = await PostKey(PlcServerProgram.AccountKey);

        Assert.Equal(400, (int)empty.StatusCode);
        Assert.Equal(400, (int)unknown.StatusCode);
        Assert.Equal("Invalid API Key: error deserializing response because result is not valid because Invalid API key", await unknown.Content.ReadAsStringAsync());
        Assert.Equal(200, (int)good.StatusCode);
        var settings = program.Table("plcserversettings").FirstOrCreate();
        // The portal's client is looked up by the clientapikey the program stored, which ties the
        // local settings to the registration the portal holds.
        var client = program.Portal.Clients[settings.Get("clientapikey")];
        Assert.Equal((PlcServerProgram.AccountKey, client.Id, program.Portal.VPNConfig(client), client.IpAddress),
            (settings.Get("apikey"), settings.Get("clientid"), settings.Get("vpnconfig"), settings.Get("vpnipaddress")));
        Assert.Equal((PlcServerProgram.AccountKey, PlcServerProgram.MachineGuid, Environment.MachineName), (client.AccountKey, client.MachineId, client.MachineName));
        Assert.Equal("press-key-41", program.Table("plcserverpresses").Query(new() { ["pressid"] = "41" }, 0).Single().Get("apikey"));
        Assert.Empty(program.Table("plcserverpresses").Query(new() { ["pressid"] = "45" }, 0));
        // Waits for an Up tunnel status and compares its address with the one the portal gave the
        // client.
        Assert.Equal(client.IpAddress, (string)stream.WaitFor("vpn-connection-status", e => (string)e["State"] == "Up", 20)["Ip"]);
        // Polls every 500 ms for up to 40 seconds. If nothing arrives, the Single below fails
        // instead of the loop hanging.
        var until = DateTime.UtcNow.AddSeconds(40);
        while (!program.Portal.Messages.Any(m => m.PressId == 41 && m.Message.MachineCounter == 4001) && DateTime.UtcNow < until)
            await Task.Delay(500);
        Assert.Equal(client.Id, program.Portal.Messages.Single(m => m.PressId == 41 && m.Message.MachineCounter == 4001).ClientId);
    }

    [Fact]
    public async Task The_upload_queue_posts_each_press_batch_with_its_key_and_marks_the_rows_pushed()
    {
        var client = await program.EnsureRegistered();
        // Only press 42 gets a key here. Press 43 is left without one.
        await program.Http.GetStringAsync("plc/42/connect/press-key-42");
        using var stream = await program.OpenStream();

        // One telegram for press 42 carries the item (4, 100), and two go to press 43, so two
        // press batches have to be posted.
        using var plc = await PlcServerProgram.SendTelegrams(
            PlcServerProgram.Telegram(42, 5001, 1001, 1, (4, 100)),
            PlcServerProgram.Telegram(43, 5002, 1001, 0),
            PlcServerProgram.Telegram(43, 5003, 1001, 0));
        stream.WaitFor("message", e => (string)e["Content"]["counter"] == "00005003");

        var until = DateTime.UtcNow.AddSeconds(40);
        // Stops once all three counters 5001 to 5003 have reached the portal, or after 40 seconds.
        while (program.Portal.Messages.Count(m => m.Message.MachineCounter >= 5001 && m.Message.MachineCounter <= 5003) < 3 && DateTime.UtcNow < until)
            await Task.Delay(500);
        var received = program.Portal.Messages.Where(m => m.Message.MachineCounter >= 5001 && m.Message.MachineCounter <= 5003).ToArray();
        // Sorting by counter makes the comparison independent of which press batch was posted
        // first.
        Assert.Equal(new[] { (42, 5001L), (43, 5002L), (43, 5003L) }, received.Select(m => (m.PressId, m.Message.MachineCounter)).OrderBy(m => m.Item2));
        Assert.All(received, m => Assert.Equal(client.Id, m.ClientId));
        Assert.Equal("[{\"Id\":4,\"Value\":100,\"Weight\":10.0,\"IsWeightable\":true}]", received[0].Message.ItemsJson);
        // Press 43 had no key: it came from the portal with the account key kept before the restart.
        Assert.Equal("press-key-43", program.Table("plcserverpresses").Query(new() { ["pressid"] = "43" }, 0).Single().Get("apikey"));
        // Gives the rows time to be marked pushed after the portal has received them.
        await Task.Delay(1000);
        // None of the three counters may still sit among the unpushed message rows.
        Assert.All(program.Table("messages").Query(new() { ["ispushed"] = "0" }, 0), r => Assert.DoesNotContain(r.Get("counter"), new[] { "00005001", "00005002", "00005003" }));
    }

    [Fact]
    public async Task A_batch_the_portal_refuses_stays_unpushed_with_an_error_event()
    {
        await program.EnsureRegistered();
        // Press 44 is connected with a key that the portal refuses, so its batch fails.
        await program.Http.GetStringAsync("plc/44/connect/wrong-key");
        using var stream = await program.OpenStream();

        using var plc = await PlcServerProgram.SendTelegrams(PlcServerProgram.Telegram(44, 5101, 1001, 0));

        var error = stream.WaitFor("error", e => ((string)e["Content"]).Contains("messages failed to push"), 40);
        Assert.Contains("Invalid press API key", (string)error["Content"]);
        // The refused row keeps ispushed at "0" and can be posted again later.
        Assert.Equal("0", program.Table("messages").Query(new() { ["counter"] = "00005101" }, 0).Single().Get("ispushed"));
    }

    [Fact]
    public async Task The_vpn_tunnel_is_up_with_the_configured_address_and_says_so_when_not_configured()
    {
        var client = await program.EnsureRegistered();

        // VpnStatusAtStart holds the statuses recorded since start: first the unconfigured
        // failure, and last the Up state with the client's address.
        Assert.Equal("Failed (not configured)", (string)program.VpnStatusAtStart.First()["State"]);
        Assert.Equal(("Up", client.IpAddress), ((string)program.VpnStatusAtStart.Last()["State"], (string)program.VpnStatusAtStart.Last()["Ip"]));
    }
}
