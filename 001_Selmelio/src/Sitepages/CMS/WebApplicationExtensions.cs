/*
 * Wires the ArgyleFox framework into an ASP.NET Core app in two phases. AddArgyleFox on the
 * WebApplicationBuilder binds the "ArgyleFox" settings and registers CORS and Swagger when they
 * are configured. It also discovers controllers, runs [WebApplicationBuilderStartup] methods
 * across loaded assemblies and sets request body limits. UseArgyleFox on the built WebApplication
 * then sets up middleware, creates the Website instance, maps controllers and a fallback, and may
 * start the hourly cron service. It ends by running the OnWebApplication callbacks and then either
 * a command-line cron job or the web server. The static flags set in the first phase are read in
 * the second, so AddArgyleFox must run before UseArgyleFox.
 */
using System.Collections.Concurrent;
using Selmelio.Core;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.NewtonsoftJson;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Selmelio.Sitepages.CMS;

public static class WebApplicationExtensions
{
    /// <summary>
    /// Web context built in UseArgyleFox from the hosting environment and passed to
    /// Website.CreateInstance; it stays null until then.
    /// </summary>
    private static iContext CONTEXT;
    const string CorsPolicyName = "ArgyleFoxCorsPolicy";
    /// <summary>
    /// Set by AddArgyleFox when CORS origins are configured and read later by UseArgyleFox, which
    /// adds the policy only when this is true.
    /// </summary>
    private static bool _IsCorsEnabled = false;
    /// <summary>
    /// Set from the EnableSwagger key during AddArgyleFox; the WebApplication AddSwagger returns
    /// early while it is false, so Swagger services and middleware are added together or not at
    /// all.
    /// </summary>
    private static bool _IsSwaggerEnabled = false;

    //
    // Called before Website.Instance is created / ArgyleFoxSettings has been loaded
    //

    internal static iWebsite WEBSITE => Website.INSTANCE;

    public static WebApplicationBuilder AddArgyleFox(this WebApplicationBuilder builder)
    {
        // Registers the section for IOptions<ArgyleFoxSettings>, which the UseArgyleFox overload
        // without settings resolves.
        builder.Services.Configure<ArgyleFoxSettings>(builder.Configuration.GetSection("ArgyleFox"));

        // Reads the same section right away so CORS can be decided now; the result is null when
        // the section is absent.
        var settings = builder.Configuration.GetSection("ArgyleFox").Get<Selmelio.Core.ArgyleFoxSettings>();

        // CORS is set up only when an AllowedOrigins list is present, and the policy then lets
        // those origins use any header and method.
        if (settings?.Cors?.AllowedOrigins != null)
        {
            builder.Services.AddCors(options =>
            {
                options.AddPolicy(CorsPolicyName, policy =>
                {
                    policy.WithOrigins(settings.Cors.AllowedOrigins.ToArray())
                          .AllowAnyHeader()
                          .AllowAnyMethod();
                });
            });

            _IsCorsEnabled = true;

            Console.WriteLine(
                "CORS is enabled with origins: " + string.Join(", ", settings.Cors.AllowedOrigins)
            );
        }

        // EnableSwagger is a top-level key read as a nullable bool, so an absent key gives false
        // and "true" gives true.
        bool? _allowSwagger = builder.Configuration.GetValue<bool?>("EnableSwagger");

        if (_allowSwagger == null)
        {
            _IsSwaggerEnabled = false;
        }
        else
        {
            _IsSwaggerEnabled = _allowSwagger.Value;
        }

        if (_IsSwaggerEnabled)
        {
            AddSwagger(builder);
        }

        return AddArgyleFox(builder, settings);
    }

    //
    // Called after ArgyleFoxSettings are loaded
    //

    public static WebApplicationBuilder AddArgyleFox(this WebApplicationBuilder builder, ArgyleFoxSettings argyleFoxSettings)
    {
        builder.Services.AddSingleton<Microsoft.AspNetCore.Http.IHttpContextAccessor, Microsoft.AspNetCore.Http.HttpContextAccessor>();

        // The "ArgyleFox" section of the configuration overrides the settings given.
        builder.Configuration.GetSection("ArgyleFox").Bind(argyleFoxSettings);

        // Called before the controller and startup scans below, which both walk
        // AssemblyExtensions.Assemblies.
        Plugins.EnsureAllAssembliesLoaded();

        var controllerBuilder = AddExternalControllers(builder);

        // Startup methods run after controllers are registered and receive this builder, so they
        // can still add services before the app is built.
        CallStartups(builder);

        builder.Services.Configure<FormOptions>(options =>
        {
            // 1024 × 1024 × 1024 = 1,073,741,824 bytes, a 1 GiB cap on multipart form bodies; the
            // Kestrel limit below uses the same value so neither rejects a body the other allows.
            options.MultipartBodyLengthLimit = 1024L * 1024L * 1024L;
        });

        builder.WebHost.ConfigureKestrel(serverOptions =>
        {
            serverOptions.Limits.MaxRequestBodySize = 1024L * 1024L * 1024L;
        });

        return builder;
    }


    static IMvcBuilder AddExternalControllers(this WebApplicationBuilder builder)
    {
        var controllerBuilder = builder.Services.AddControllers(options =>
        {
            // Removing the System.Text.Json formatters leaves the Newtonsoft formatters added
            // below to read and write JSON.
            options.OutputFormatters.RemoveType<SystemTextJsonOutputFormatter>();
            options.InputFormatters.RemoveType<SystemTextJsonInputFormatter>();
        });

        // Each assembly holding an [ApiController] type is added as an application part so MVC
        // discovers its controllers.
        foreach (var controllerType in GetControllersFromAllAssemblies())
        {
            controllerBuilder.PartManager.ApplicationParts.Add(new AssemblyPart(controllerType.Assembly));
        }

        controllerBuilder.AddNewtonsoftJson(opts =>
        {
            // JSON uses camelCase property names, omits null values, skips reference loops instead
            // of throwing, and writes enums as their names.
            opts.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            opts.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            opts.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            opts.SerializerSettings.Converters.Add(new StringEnumConverter());
        });

        return controllerBuilder;
    }

    /// <summary>
    /// Collects every type marked [ApiController], including through inheritance, from the known
    /// assemblies in FullName order.
    /// </summary>
    static IEnumerable<System.Type> GetControllersFromAllAssemblies()
    {
        var items = new List<System.Type>();

        foreach (var assembly in AssemblyExtensions.Assemblies.OrderBy(i => i.FullName))
        {
            // If GetTypes throws for an assembly, that assembly contributes no types, the error
            // goes to the console, and the scan moves on.
            try
            {
                var controllerTypes = assembly
                .GetTypes()
                .Where(t => t.IsDefined(typeof(ApiControllerAttribute), true));

                foreach (var controllerType in controllerTypes)
                {
                    items.Add(controllerType);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GetControllersFromAllAssemblies][{assembly.FullName}] {ex.ToString()}");
            }
        }

        return items;
    }

    static WebApplicationBuilder CallStartups(this WebApplicationBuilder builder)
    {
        foreach (var assembly in AssemblyExtensions.Assemblies.OrderBy(i => i.FullName))
        {
            try
            {
                // Static classes appear to reflection as abstract and sealed; each public static
                // method on them marked [WebApplicationBuilderStartup] is invoked with the builder
                // as its only argument.
                var items = assembly.GetTypes()
                    .Where(t => t.IsClass && t.IsAbstract && t.IsSealed);

                foreach (var _static in items)
                {
                    var methodInfos = _static.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                        .Where(i => i.IsDefined(typeof(WebApplicationBuilderStartupAttribute), true));

                    foreach (var methodInfo in methodInfos)
                    {
                        // A failing startup method is logged by message and skipped so the others
                        // still run, in assembly FullName order.
                        try
                        {
                            methodInfo.Invoke(null, [builder]);
                            Console.WriteLine("Invoked " + _static.FullName + "." + methodInfo.Name);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"[CallStartups][{assembly.FullName}][{methodInfo.Name}] {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[CallStartups][" + assembly.FullName + "] " + ex.Message);
            }
        }

        return builder;
    }

    //
    // WebApplication
    //

    public static Task<WebApplication> UseArgyleFox(this WebApplication app, string[] args)
    {
        // Resolves the settings bound from the ArgyleFox section in AddArgyleFox.
        var settingsOptions = app.Services.GetRequiredService<IOptions<ArgyleFoxSettings>>();

        return UseArgyleFox(app, args, settingsOptions.Value);
    }

    public static async Task<WebApplication> UseArgyleFox(this WebApplication app, string[] args, ArgyleFoxSettings settings)
    {
        app.UseHttpsRedirection();

        // Default files come before static files so a directory request such as / is rewritten to
        // its index.html and then served.
        app.UseDefaultFiles(new DefaultFilesOptions
        {
            DefaultFileNames = new List<string> { "index.html" }
        });

        app.UseStaticFiles();

        app.UseRouting();

        // CORS runs after routing and before authorization, so preflight requests are answered.
        if (_IsCorsEnabled)
        {
            app.UseCors(CorsPolicyName);
        }

        app.UseAuthorization();

        var _environment = app.Services.GetService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>();

        CONTEXT = new Selmelio.Web.WebContext(_environment);

        // Awaited before controllers are mapped and the hourly service starts, since
        // HourlyCronJobService.Start reads Website.INSTANCE.
        await Website.CreateInstance(CONTEXT, settings);

        app.MapControllers();

        app.AddSwagger();

        // Any request no other endpoint matches goes to the Handle action of the Dynamic
        // controller.
        app.MapFallbackToController(action: "Handle", controller: "Dynamic");

        // HourlyJobs is nullable; only an explicit true starts the hourly service, while null or
        // false skip it.
        if (settings.HourlyJobs != null)
        {
            if (settings.HourlyJobs == true)
            {
                app.AddHourlyCronJobService();
            }
        }

        // These callbacks run after all mapping; a ConcurrentBag does not keep insertion order, so
        // they may run in a different order than they were added.
        foreach (var action in OnWebApplication)
        {
            action.Invoke(app);
        }

        // Any command-line argument switches to cron-job mode: the website is marked as a cron
        // job, CronJobExe runs with the args, and the web server is not started.
        if (args.Length > 0)
        {
            Website.SetAsCronJob();

            var cronJobExe = new Selmelio.CommandLine.CronJobExe(args, null, false);
            await cronJobExe.Run();
        }
        else
        {
            // app.Run blocks until the host shuts down, so the returned task completes only then.
            app.Run();
        }

        return app;
    }

    static WebApplicationBuilder AddSwagger(this WebApplicationBuilder builder)
    {
        builder.Services.AddEndpointsApiExplorer();

        builder.Services.AddSwaggerGen(c =>
        {
            c.EnableAnnotations();

            c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "Argyle Fox API", Version = "v1" });
        })
        .AddSwaggerGenNewtonsoftSupport();

        return builder;
    }

    static WebApplication AddSwagger(this WebApplication app)
    {
        if (_IsSwaggerEnabled == false)
        {
            return app;
        }

        // The developer exception page is turned on only together with Swagger.
        app.UseDeveloperExceptionPage();

        app.UseSwagger();

        app.UseSwaggerUI();

        return app;
    }

    static WebApplication AddHourlyCronJobService(this WebApplication app)
    {
        HourlyCronJobService.Start();

        return app;
    }

    /// <summary>
    /// Callbacks that UseArgyleFox runs against the built WebApplication; they must be added before
    /// UseArgyleFox reaches its loop.
    /// </summary>
    public static ConcurrentBag<Action<WebApplication>> OnWebApplication { get; } = new ConcurrentBag<Action<WebApplication>>();
}
