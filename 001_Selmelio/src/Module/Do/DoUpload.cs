/*
 * Holds a stored file together with its public path and code, and relocates it into a folder on
 * request.
 */
using System.IO;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;
public class DoUpload
{
	iWebsite WEBSITE { get; }
	public FileInfo File { get; private set; }
	public bool ObfuscateFilename { get; set; } = true;
	public string Code { get; set; }
	public string PublicPath { get; set; }

	public DoUpload(iWebsite website, FileInfo file)
	{
		WEBSITE = website;
		File = file;
	}

	public bool MoveToFolder(string targetFolder)
	{
		targetFolder = targetFolder.StripTrailing("/");
		var filename = File.Name;
		if (ObfuscateFilename)
		{
			filename = $"{16.RandomString()}{File.Extension}";
		}

		var targetPath = WEBSITE.FILESYSTEM.filesGetNewFilename($"{targetFolder}/{filename}");
		WEBSITE.FILESYSTEM.moveFile(PublicPath, targetPath);
		PublicPath = targetPath;
		File = new FileInfo(WEBSITE.FILESYSTEM.castLocalFile(PublicPath));
		return true;
	}
}
