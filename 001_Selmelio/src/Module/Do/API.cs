using System;

namespace Selmelio.Module.Do;

/// <summary>
/// API specific to the DataObject Engine Module
/// </summary>
public class API
{
    /// <summary>
    /// The name of the module connected to this API.
    /// </summary>
    public const string Module = "Do";

    /// <summary>
    /// Provides access to the website utilizing the DataObject Engine Module
    /// </summary>
    public Sitepages.CMS.iWebsite WEBSITE { get; }

    /// <summary>
    /// Was instantiated to provide access to a website so it can ultilze this module.
    /// </summary>
    /// <param name="website"></param>
    public API(Sitepages.CMS.iWebsite website)
    {
        // The API keeps this website; each library below receives this API, except InputProviders,
        // which receives the website directly.
        WEBSITE = website;

        // Each library is built on first use through its accessor, so constructing the API creates
        // none of them.
        _AutoCompletes = Sitepages.CMS.ApplicationExtensions.GetLazy(() => new AutoCompletes(this));
        _Forms = Sitepages.CMS.ApplicationExtensions.GetLazy(() => new Forms(this));
        _InputProviders = Sitepages.CMS.ApplicationExtensions.GetLazy(() => new InputProviders(website));
        _Uploads = Sitepages.CMS.ApplicationExtensions.GetLazy(() => new Uploads(this));
    }

    private Lazy<AutoCompletes> _AutoCompletes { get; }
    /// <summary>
    /// Provides access to the Auto-completes library
    /// </summary>
    public AutoCompletes AutoCompletes => _AutoCompletes.Value;

    private Lazy<Forms> _Forms { get; }
    /// <summary>
    /// Provides access to Forms library
    /// </summary>
    public Forms Forms => _Forms.Value;

    private Lazy<InputProviders> _InputProviders { get; }
    internal InputProviders InputProviders => _InputProviders.Value;

    private Lazy<Uploads> _Uploads { get; }
    /// <summary>
    /// Provides access to the Uploads functionality
    /// </summary>
    public Uploads Uploads => _Uploads.Value;
}
