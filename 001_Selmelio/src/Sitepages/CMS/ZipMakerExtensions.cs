/*
 * Builds a zip archive in memory and sends it to the visitor as a download with a zip content
 * type, then returns true once sending returns.
 */
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using Selmelio.Core;
using Selmelio.Database;

namespace Selmelio.Sitepages.CMS;

public static class ZipMakerExtensions {
	public static bool ToDownload(this ZipMaker zipMaker, WebsiteRequest req, string filename) {
		using(MemoryStream stream = zipMaker.ToStream()) {
			FileSender sender = new(req,stream,filename){ContentType = "application/x-zip-compressed"};
			sender.Send();
		}
		return true;
	}
}
