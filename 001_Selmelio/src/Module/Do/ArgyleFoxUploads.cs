/*
 * Keeps files posted through ArgyleFox requests and returns them by code. It follows the same
 * add-then-move flow as the API server store, but it groups uploads by the session user's id and
 * uses the temp folder for its own request type. TryAdd must run first, on this same instance, for
 * TryGet to find a code.
 */
using System.Collections.Concurrent;
using System.IO;
using Selmelio.Core;
using Selmelio.Module.APIServer;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class ArgyleFoxUploads : RequestUploads<ArgyleFoxRequest>
{
	private API API { get; }
	/// <summary>
	/// The outer key is the session user id and the inner key is the upload code. Another user's
	/// request cannot resolve a code it did not add.
	/// </summary>
	ConcurrentDictionary<int, ConcurrentDictionary<string, DoUpload>> Users { get; } 
		= new();
	public ArgyleFoxUploads(API api)
	{
		this.API = api;
	}

	public override bool TryAdd(ArgyleFoxRequest req, out string code, out string errorMessage)
	{
		if (!req.ReceivePostedFile("/files/temp/do-uploads/argylefox", out string serverpath, out errorMessage))
		{
			code = null;
			return false;
		}

		var fileInfo = new FileInfo(API.WEBSITE.FILESYSTEM.castLocalFile(serverpath));
		if (!fileInfo.Exists)
		{
			code = null;
			errorMessage = "File does not exist";
			return false;
		}

		if (!Users.TryGetValue(req.Session.User.Id, out var uploads))
		{
			uploads = new ConcurrentDictionary<string, DoUpload>();
			Users.TryAdd(req.Session.User.Id, uploads);
		}
		var upload = new DoUpload(API.WEBSITE, fileInfo)
		{
			Code = 32.RandomString(),
			PublicPath = serverpath,
			ObfuscateFilename = false,
		};
		uploads.TryAdd(upload.Code, upload);
		
		code = upload.Code;
		errorMessage = null;
		return true;
	}

	public override bool TryGet(ArgyleFoxRequest req, string code, string targetFolderPath, out DoUpload upload, out string errorMessage)
	{
		if (!Users.TryGetValue(req.Session.User.Id, out var uploads))
		{
			upload = null;
			errorMessage = "Uploads not found";
			return false;
		}

		if (!uploads.TryGetValue(code, out upload))
		{
			errorMessage = "Upload not found";
			return false;
		}
		
		// The entry is not removed, so the same code still resolves after a successful move.
		if (!upload.MoveToFolder(targetFolderPath))
		{
			errorMessage = "Error moving to target path";
			return false;
		}

		errorMessage = null;
		return true;
	}
}
