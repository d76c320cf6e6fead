/*
 * Sends a file or an in-memory buffer to the visitor's browser as a download. The constructors
 * choose file mode or memory mode, and Stream, Sender and End all switch on that choice. Sender
 * routes to a chunked file copy that updates BytesSent and raises Progress, or to a single write
 * of the whole buffer. Every route, on success or failure, finishes in End, which marks completion
 * and may close the stream and end the request.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Selmelio.Core;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;

namespace Selmelio.Sitepages.CMS;

/// <summary>Use this class to send files to the visitor's web browser.</summary>
public class FileSender : iProgressable {
	/// <summary>
	/// A missing file is ignored silently, so the caller gets no response body and no error. When
	/// the file exists, its own name on disk becomes the download name.
	/// </summary>
	public static void Send(WebsiteRequest req, string sourcePath) {
		FileInfo f = new FileInfo(req.WEBSITE.FILESYSTEM.castLocalFile(sourcePath));
		if(!f.Exists) return;
		FileSender sender = new FileSender(req,sourcePath,f.Name);
		sender.Send();
	}
	iWebsite WEBSITE { get { return Request.WEBSITE; } }
	WebsiteRequest Request { get; }
	public bool IsCompleted { get; private set; } = false;
	private string _ContentType;
	double lastPct = 0;
	double _Length = -1;
	bool IsFileStream { get; } = true;
	public double PercentageMod { get; set; } = 1;
	/// <summary>Should the sender end the connection when it is finished sending?</summary>
	public bool EndAfater { get; set; } = true;
	/// <summary>
	/// The file is opened for reading with shared read access, so other readers can open it at the
	/// same time. An empty filename falls back to the file's name on disk.
	/// </summary>
	public FileSender(WebsiteRequest req, string sourcePath, string filename) {
		Request = req;
		FileInfo f = new FileInfo(WEBSITE.FILESYSTEM.EnsureLocalPath(sourcePath));
		FileStream = new FileStream(f.FullName,FileMode.Open,FileAccess.Read,FileShare.Read);
		if(filename.IsEmpty()) Filename = f.Name;
		else Filename = filename;
		IsFileStream = true;
	}
	public FileSender(WebsiteRequest req, MemoryStream stream, string filename) {
		Request = req;
		MemoryStream = stream;
		Filename = filename;
		IsFileStream = false;
	}
	public event EventHandler<double> Progress;
	public event EventHandler<bool> Completed;
	public event EventHandler<Exception> Error;
	public bool IsSuccessful { get; private set; }
	/// <summary>
	/// The value is worked out from the file name extension on first read unless it was set
	/// beforehand. A caller who wants a different type must set it before sending.
	/// </summary>
	public string ContentType { 
		get {
			if(_ContentType == null) _ContentType = ContentTypeGetter();
			return _ContentType;
		}
		set { _ContentType = value; }
	}

	public double Length { get {
		if(_Length == -1) return Stream.Length;
		return _Length;
	} }
	public string Filename { get; set; }
	MemoryStream MemoryStream { get; set; }
	FileStream FileStream { get; set; }
	Stream Stream { get {
		if(IsFileStream) return FileStream;
		return MemoryStream;
	} }
	/// <summary>The number of bytes sent to the visitor.</summary>
	public double BytesSent { get; private set; } = 0;
	/// <summary>% of the file that has been sent. This value is between 0 and 1.</summary>
	public double PercentCompleted { get {
		if(BytesSent == 0 || Length == 0) return 0;
		return BytesSent.ToPercentageOf(Length);
	} }
	/// <summary>Send the file to the visitor. Blocks and waits for completion.</summary>
	public void Send() {
		Sender();
	}
	/// <summary>Send the file to the visitor without blocking the current thread; check IsCompleted to know when it is finished.</summary>
	public async Task SendAsync() {
		await Task.Run(()=>{
			Sender();
		});
	}
	void Sender() {
		try {
			if(IsFileStream) SendFromFileStream();
			else SendFromMemoryStream();
		} catch(System.Web.HttpException httpEx) {
			if(Error != null) Error(this,httpEx);
			if(Completed != null) Completed(this,false);
			End();
		} catch(Exception ex) {
			Logger.Important("Error while attempting to send file",ex);
			if(Error != null) Error(this,ex);
			if(Completed != null) Completed(this,false);
			End();
		}
	}
	/// <summary>
	/// The whole buffer goes out in one write, so this path raises no Progress events and BytesSent
	/// stays 0.
	/// </summary>
	void SendFromMemoryStream() {
		byte[] data = MemoryStream.ToArray();
		Request.BinaryWrite(ContentType,data,Filename);
		if(Completed != null) Completed(this,true);
		End();
	}
	void SendFromFileStream() {
		// Headers are set before any body bytes are written. Content-Length is the stream's full
		// length.
		Request.HttpContext.Response.ContentType = ContentType;
		Request.HttpContext.Response.AddHeader("Content-Disposition", "attachment; filename=" + Filename);
		Request.HttpContext.Response.AddHeader("Content-Length",Stream.Length.ToString());
		int currentRead = 0;
		IsCompleted = false;
		byte[] buffer = new byte[10001];
		long remaining = 0;
		remaining = Stream.Length;
		// Each pass reads at most 10000 bytes and flushes that chunk so the browser gets data as
		// it is read. The count runs down from the file length.
		while(remaining > 0) {
			currentRead = FileStream.Read(buffer,0,10000);
			Request.HttpContext.Response.Body.WriteAsync(buffer,0,currentRead).GetAwaiter().GetResult();
			Request.HttpContext.Response.Flush();
			buffer = new byte[10001];
			remaining -= currentRead;
			BytesSent += currentRead;
			ReportProgress();
		}
		if(Completed != null) Completed(this,true);
		End();
	}
	/// <summary>
	/// Progress is raised only when the percentage has grown and is an exact multiple of
	/// PercentageMod. The handler runs on a separate task, so slow listeners do not hold up the
	/// copy loop.
	/// </summary>
	void ReportProgress() {
		double pct = PercentCompleted;
		if(pct > lastPct) {
			lastPct = pct;
			if(pct % PercentageMod== 0) {
				Task.Run(()=>{
					if(Progress != null) Progress(this,pct);
				});
			}
		}
	}
	string ContentTypeGetter() {
		return MimeTypes.GetOrDefault(WEBSITE.FILESYSTEM.getFileExt(Filename));
	}
	/// <summary>
	/// Close and Dispose failures are swallowed so the request is still ended. With EndAfater
	/// false, the stream stays open and the request continues.
	/// </summary>
	void End() {
		IsCompleted = true;
		if(EndAfater) {
			try{
				Stream.Close();
			}
			catch{}
			try{
				Stream.Dispose();
			}
			catch{}
			Request.End();
		}
	}
	ConsoleLogger _Logger;
	ConsoleLogger Logger { get {
		if(_Logger == null) _Logger = WEBSITE.SERVICE.GetLogger(this);
		return _Logger;
	}}
}
