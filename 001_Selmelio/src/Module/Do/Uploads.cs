/*
 * Gives access to one upload store for each request type. Each store is created on first use and
 * then reused, so its codes stay resolvable for as long as this object exists.
 */
using System;
using System.Collections.Concurrent;
using Selmelio.Core;
using Selmelio.Module.APIServer;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class Uploads
{
	private API API { get; }

	public Uploads(API api)
	{
		this.API = api;
		// Both stores share the same API, which supplies the website used for file paths and
		// moves.
		_APIServer = ApplicationExtensions.GetLazy(() => new APIServerUploads(API));
		_ArgyleFox = ApplicationExtensions.GetLazy(() => new ArgyleFoxUploads(API));
	}

	Lazy<ArgyleFoxUploads> _ArgyleFox { get; }
	public ArgyleFoxUploads ArgyleFox => _ArgyleFox.Value;
	Lazy<APIServerUploads> _APIServer { get; }
	public APIServerUploads APIServer => _APIServer.Value;
}
