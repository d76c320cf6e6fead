// Stand-in for the sign-in server of the RealityEngine authenticator: what it holds. The API keys
// and the accounts (address, password, name and groups) come from the data file it is started
// with; profile updates are kept while it runs.
using System.Collections.Concurrent;
using System.Text.Json;

namespace RealityEngine;

public class Account
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public string ImageUrl { get; set; }
    public List<string> Groups { get; set; } = new();

    public object ToUser() => new Dictionary<string, object>
    {
        ["mail"] = Email, ["givenName"] = FirstName, ["sn"] = LastName, ["Phone"] = Phone, ["ImageUrl"] = ImageUrl
    };
}

public class Store
{
    public List<string> APIKeys { get; set; } = new();
    public List<Account> Accounts { get; set; } = new();

    private ConcurrentDictionary<string, Account> ByEmail { get; } = new(StringComparer.OrdinalIgnoreCase);

    public static Store Load(string dataFile)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new Store();
        foreach (var account in store.Accounts) store.ByEmail[account.Email] = account;
        return store;
    }

    public Account Find(string email) => email != null && ByEmail.TryGetValue(email.Trim(), out var account) ? account : null;

    /// <summary>
    /// The account of that address when the password is its own.
    /// </summary>
    public Account Authenticate(string email, string password)
    {
        var account = Find(email);
        return account != null && password != null && account.Password == password ? account : null;
    }

    /// <summary>
    /// Takes the profile sent for the account of its address ("mail").
    /// </summary>
    public bool Update(JsonElement user)
    {
        var account = Find(Server.Text(user, "mail"));
        if (account == null) return false;
        account.FirstName = Server.Text(user, "givenName") ?? account.FirstName;
        account.LastName = Server.Text(user, "sn") ?? account.LastName;
        account.Phone = Server.Text(user, "Phone") ?? account.Phone;
        account.ImageUrl = Server.Text(user, "ImageUrl") ?? account.ImageUrl;
        return true;
    }
}
