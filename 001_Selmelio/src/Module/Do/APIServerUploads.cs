/*
 * Keeps files posted through API server requests and returns them by code. TryAdd saves the posted
 * file to a temp folder, wraps it in a DoUpload with a fresh code and files it under the caller's
 * API key id. TryGet finds that code under the same key id and moves the file into a target
 * folder. All entries live only in this object's memory.
 */
using System.Collections.Concurrent;
using System.IO;
using Selmelio.Core;
using Selmelio.Module.APIServer;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class APIServerUploads : RequestUploads<APIRequest>
{
	private API API { get; }
	/// <summary>
	/// The outer key is the API key id and the inner key is the upload code. A code added with one
	/// key is therefore not found by a request made with another key.
	/// </summary>
	ConcurrentDictionary<int, ConcurrentDictionary<string, DoUpload>> APIKeys { get; } 
		= new();
	public APIServerUploads(API api)
	{
		this.API = api;
	}

	public override bool TryAdd(APIRequest req, out string code, out string errorMessage)
	{
		if (!req.ReceivePostedFile("/files/temp/do-uploads/apiserver", out string serverpath, out errorMessage))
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

		if (!APIKeys.TryGetValue(req.APIKey.Id, out var uploads))
		{
			uploads = new ConcurrentDictionary<string, DoUpload>();
			APIKeys.TryAdd(req.APIKey.Id, uploads);
		}
		var upload = new DoUpload(API.WEBSITE, fileInfo)
		{
			Code = 64.RandomString(),
			PublicPath = serverpath,
			ObfuscateFilename = false
		};
		uploads.TryAdd(upload.Code, upload);
		
		code = upload.Code;
		errorMessage = null;
		return true;
	}

	public override bool TryGet(APIRequest req, string code, string targetFolderPath, out DoUpload upload, out string errorMessage)
	{
		if (!APIKeys.TryGetValue(req.APIKey.Id, out var uploads))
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
		
		// The entry stays in the dictionary after the move, and its PublicPath now points at the
		// new location.
		if (!upload.MoveToFolder(targetFolderPath))
		{
			errorMessage = "Error moving to target path";
			return false;
		}

		errorMessage = null;
		return true;
	}
}
