/*
 * Is the contract for upload stores. TryAdd takes a posted file and returns a code, and TryGet
 * takes that code and moves the file into a target folder.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public abstract class RequestUploads<TRequest> where TRequest : iWebsiteRequest
{
	public abstract bool TryAdd(TRequest req, out string code, out string errorMessage);
	public abstract bool TryGet(TRequest req, string code, string targetFolderPath, out DoUpload upload, out string errorMessage);
}
