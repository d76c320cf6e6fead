/*
 * Extension helpers used across the CMS. They send resources through the resource controllers,
 * offer small environment and service shortcuts, make a daily code backup, wire up hooks and
 * flatten marked properties into prefixed key/value pairs. They also call model-defined
 * create-input methods by reflection and save an uploaded file. The reflection helpers find static
 * methods by name, parameter count and return type, and report any failure as a false result with
 * an error message instead of throwing. The upload helpers rename the file to a slug before saving
 * it under the target folder.
 */
using Selmelio.Core;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Newtonsoft.Json;
using Selmelio.Module.APIServer;

namespace Selmelio.Sitepages.CMS;

public static class WebsiteAssemblyExtensions {
	public static void Send(this WebsiteResources resourceController, WebsiteRequest req, string path) {
		resourceController.Controllers.Send(req,path);
	}
	/// <summary>
	/// The whole resource is read into memory and sent as a download named after the file name part
	/// of the path. Paths the controller cannot send produce no output.
	/// </summary>
	public static void Send(this iResourceController resourceController, WebsiteRequest req, string path) {
		if(!resourceController.IsSendable(path)) return;
		string filename = resourceController.WEBSITE.FILESYSTEM.getFileName(path);
		using(MemoryStream data = new MemoryStream(resourceController.Binary(path))){
			var sender = new Sitepages.CMS.FileSender(req,data,filename);
			sender.Send();
		}
	}
	public static void RestartLiveSite(this iService service) {
		service.Run("site-restart-live",out string _);
	}
	public static string Domain(this EnvironmentConfiguration env) {
		// A non-empty domain on WebsiteRequest overrides the configured one.
		return WebsiteRequest.DOMAIN.IsEmpty() ? env.Domain : WebsiteRequest.DOMAIN;
	}
	public static bool IsCronJob(this iWebsite website) {
		// The website argument is not used; the answer comes from Website.IsCronJob().
		return Website.IsCronJob();
	}
	/// <summary>
	/// Makes at most one backup a day. The archive name carries the current local year, month and
	/// day, and if today's file already exists the call returns early. The archive holds /bin, /js,
	/// the database file and web.config.
	/// </summary>
	public static void Backup(this iContext context) {
		DateTime day = DateTime.Now;
		string zipPath = $"/files/backups/code-{day.Year}-{day.Month.FormatDigits(2)}-{day.Day.FormatDigits(2)}.zipx";
		if(context.FileSystem.fileExists(zipPath)) return;
		var zip = new ZipMaker(context);
		zip.AddFolder("/bin","/bin");
		zip.AddFolder("/js","/js");
		zip.AddFile("/database.jsonx","/database.jsonx");
		zip.AddFile("/web.config","/web.config");
		zip.Write(zipPath);
	}
	public static bool Is64Bit(this EnvironmentConfiguration environment) {
		// Reports the bitness of the running process; the configuration argument is not read.
		return Environment.Is64BitProcess;
	}
	public static void Send(this ResourceControllers resourceControllers, WebsiteRequest req, string path) {
		// Controllers are tried in the order of All, and if none accepts the path nothing is sent.
		var controller = resourceControllers.All.FirstOrDefault(c=>c.IsSendable(path));
		if(controller == null) return;
		controller.Send(req,path);
	}
	public static void Run(this iService service, ServiceAction sa) {
		service.WEBSITE.SERVICE.Run(sa);
	}
	static ConcurrentBag<iWebsiteHooks> Hooks { get; } = new ConcurrentBag<iWebsiteHooks>();
	/// <summary>
	/// Registers one hook instance with each hook set and keeps it in the shared bag, which WireUp
	/// later hands to request callbacks.
	/// </summary>
	public static void WireUpHooks(this iWebsiteHooks instance){
		WebsiteRequest.Hooks.Attach(instance);
		CronJobAttribute.Hooks.Attach(instance);
		EditorAttribute.Hooks.Attach(instance);
		OnUpdateAttribute.Hooks.Attach(instance);
		Hooks.Add(instance);
		APIRequest.Hooks.Attach(instance);
	}
	public static void WireUp(this iRequestCallbacks requestHooks){
		requestHooks.Attach(Hooks);
	}
	/// <summary>
	/// Flattens the marked sub-objects of parent into one dictionary. For example, a property
	/// marked with prefix "addr_" whose value has a JSON property "city" set to "Oslo" adds
	/// "addr_city" = "Oslo". Null sub-objects are skipped, and a repeated key keeps the last value
	/// written.
	/// </summary>
	public static Dictionary<string,string> GetMergedProperties(this object parent){
		Dictionary<string,string> merged = new();
		if(parent == null) return merged;
		Dictionary<string, PropertyInfo> props = GetMergedPublicProperties(parent.GetType());
		foreach(var prop in props) {
			object propValue = prop.Value.GetValue(parent);
			if(propValue == null) continue;
			foreach(var keyValue in propValue.GetMergedValues(prop.Key)) {
				merged[keyValue.Key] = keyValue.Value;
			}
		}
		return merged;
	}
	static ConcurrentDictionary<string,Dictionary<string,PropertyInfo>> MergedPublicPropertiesCache { get; } = new ConcurrentDictionary<string, Dictionary<string, PropertyInfo>>();
	/// <summary>
	/// Results are cached by the type's full name. Only public class-typed properties that carry
	/// MergeProperties are included, keyed by the attribute's prefix, so if two properties share a
	/// prefix only the last is kept. Two threads may both build the map, and TryAdd keeps the first
	/// one stored.
	/// </summary>
	static Dictionary<string,PropertyInfo> GetMergedPublicProperties(this Type type){
		Dictionary<string,PropertyInfo> merged;
		if(MergedPublicPropertiesCache.TryGetValue(type.FullName,out merged)) return merged;
		merged = new();
		foreach(var pair in type.PublicProperties().Where(pair=>pair.Value.PropertyType.IsClass && pair.Value.IsDefined(typeof(MergePropertiesAttribute)))){
			MergePropertiesAttribute attr = pair.Value.GetCustomAttribute<MergePropertiesAttribute>();
			merged[attr.Prefix] = pair.Value;
		}
		MergedPublicPropertiesCache.TryAdd(type.FullName, merged);
		return merged;
	}
	/// <summary>
	/// Only stringable public properties that carry a JsonProperty attribute are read, and empty
	/// database values are left out.
	/// </summary>
	static Dictionary<string,string> GetMergedValues(this object item, string prefix){
		Dictionary<string,string> merged = new();
		if(item == null) return merged;
		Type itemType = item.GetType();
		foreach(var p in itemType.StringablePublicProperties().Where(p=>p.Value.IsDefined(typeof(JsonPropertyAttribute)))){
			JsonPropertyAttribute attr = p.Value.GetCustomAttribute<JsonPropertyAttribute>();
			string databaseValue = p.Value.GetDatabaseValue(item);
			if(databaseValue.IsEmpty()) continue;
			merged[prefix + attr.PropertyName] = databaseValue;
		}
		return merged;
	}
	public static bool IsSingleton(this Type type) => type.IsDefined(typeof(SingletonAttribute),inherit: false);


	public static bool GetCreateInput(
		this Type type, 
		out Selmelio.Module.Do.Input input,
		out string errorMessage
	){
		// Takes the first static method with that name whatever its parameters, then checks its
		// return type before calling it with no arguments.
		var method = type.GetMethods().FirstOrDefault(i=>i.Name == "GetCreateInput" && i.IsStatic);
		if(method == null){
			errorMessage = $"The method GetCreateInput does not exist in {type.FullName}";
			input = default;
			return false;
		}
		if(method.ReturnType != typeof(Selmelio.Module.Do.Input)){
			errorMessage = $"The method GetCreateInput returns {method.ReturnType.FullName} instead of {typeof(Input).FullName}";
			input = default;
			return false;
		}
		try{
			// A null result and any exception thrown by the call both become a false result with a
			// message.
			input = (Input) method.Invoke(null,null);
			if(input == null){
				errorMessage = "the method returned null";
				return false;
			}
			errorMessage = default;
			return true;
		}
		catch(Exception ex){
			input = default;
			errorMessage = ex.Message;
			return false;
		}
	}
	public static bool GetCreateInput<TParent>(
		this Type type, 
		TParent parent,
		out Selmelio.Module.Do.Input input,
		out string errorMessage
	){
		// Unlike the parameterless overload, the lookup itself requires exactly one parameter and
		// an Input return type, and parent is passed as that argument.
		var method = type.GetMethods().FirstOrDefault(i=>
			i.Name == "GetCreateInput" &&
			i.IsStatic &&
			i.GetParameters().Length == 1 &&
			i.ReturnType == typeof(Selmelio.Module.Do.Input)
		);
		if(method == null){
			errorMessage = $"The static method Do.Input GetCreateInput({typeof(TParent).FullName} parent) does not exist in {type.FullName}";
			input = default;
			return false;
		}
		var parameters = new object[]{ parent };
		try{
			input = (Input) method.Invoke(null,parameters);
			if(input == null){
				errorMessage = "the method returned null";
				return false;
			}
			errorMessage = default;
			return true;
		}
		catch(Exception ex){
			input = default;
			errorMessage = ex.Message;
			return false;
		}
	}

	public static bool GetCreateInput<T,TModel>(
		this OfItems<T,TModel> master, 
		out Selmelio.Module.Do.Input input,
		out string errorMessage
	) where T : OfItem where TModel : OfItemModel<T> {
		// The method is looked up on TModel with no parameters; the master instance only supplies
		// the type arguments.
		var modelType = typeof(TModel);
		var method = modelType.GetMethods().Where(i=>
			i.Name == "GetCreateInput" && 
			i.IsStatic && 
			i.GetParameters().Length == 0 && 
			i.ReturnType == typeof(Selmelio.Module.Do.Input)
		).FirstOrDefault();
		if(method == null){
			errorMessage = "The static method Do.Input GetCreateInput() does not exist in " + modelType.FullName;
			input = default;
			return false;
		}
		try{
			input = (Input) method.Invoke(null,null);
			if(input == null){
				errorMessage = "the method returned null";
				return false;
			}
			errorMessage = default;
			return true;
		}
		catch(Exception ex){
			input = default;
			errorMessage = ex.Message;
			return false;
		}
	}
	public static bool ReceiveCreateInput<TParent,T,TModel>(
		this ArgyleFoxRequest req,
		TParent parent, 
		out TModel data,
		out string errorMessage
	) where TParent : OfItem where T : OfItem where TModel : OfItemModel<T> {
		var modelType = typeof(TModel);
		// Matches by name, four parameters and a bool return type, with parameters in the order
		// request, parent, data, error message.
		var method = modelType.GetMethods().Where(i=>i.Name == "ReceiveCreateInput").Where(i=>
			i.IsStatic && 
			i.GetParameters().Length == 4 &&  
			i.ReturnType == typeof(bool)
		).FirstOrDefault();
		if(method == null){
			errorMessage = $"The static method bool ReceiveCreateInput(ArgyleFoxRequest, {typeof(TParent).FullName} parent, out {modelType.FullName} data, out string errorMessage) does not exist in {modelType.FullName}";
			data = default;
			return false;
		}
		errorMessage = default;
		data = default;
		// Reflection writes out-parameter values back into this array, so after the call index 2
		// holds the data and index 3 holds the error message.
		var parameters = new object[]{ req, parent, data, errorMessage };
		try{
			bool result = (bool) method.Invoke(null,parameters);
			if(!result){
				errorMessage = (string) parameters[3];
				return false;
			}
			data = (TModel) parameters[2];
			return true;
		}
		catch(Exception ex){
			data = default;
			errorMessage = ex.Message;
			return false;
		}
	}
	public static bool ReceiveCreateInput<T,TModel>(
		this ArgyleFoxRequest req, 
		out TModel data,
		out string errorMessage
	) where T : OfItem where TModel : OfItemModel<T> {
		var modelType = typeof(TModel);
		// Same pattern as the overload with a parent, but with three parameters: the data comes
		// back at index 1 and the message at index 2.
		var method = modelType.GetMethods().Where(i=>i.Name == "ReceiveCreateInput").Where(i=>
			i.IsStatic && 
			i.GetParameters().Length == 3 &&
			i.ReturnType == typeof(bool)
		).FirstOrDefault();
		if(method == null){
			errorMessage = "The static method bool ReceiveCreateInput(ArgyleFoxRequest, out " + modelType.FullName + " data, out string errorMessage) does not exist in " + modelType.FullName;
			data = default;
			return false;
		}
		errorMessage = default;
		data = default;
		var parameters = new object[]{ req, data, errorMessage };
		try{
			bool result = (bool) method.Invoke(null,parameters);
			if(!result){
				errorMessage = (string) parameters[2];
				return false;
			}
			data = (TModel) parameters[1];
			return true;
		}
		catch(Exception ex){
			data = default;
			errorMessage = ex.Message;
			return false;
		}
	}
	


	/// <summary>
	/// Only the first uploaded file is saved. Its base name becomes a slug with the original
	/// extension put back, and the file system supplies a new file name for that path inside
	/// targetFolder. The folder is then created, and the result and error message come from SaveAs.
	/// </summary>
	public static bool ReceivePostedFile(this WebsiteRequest req, string targetFolder, out string publicPath, out string errorMessage) {
		if(req.UploadedFiles.Length == 0) {
			publicPath = default;
			errorMessage = "No files were uploaded";
			return false;
		}
		var file = req.UploadedFiles[0];
		string ext = req.WEBSITE.FILESYSTEM.getFileExt(file.FileName);
		string newFilename = file.FileName.StripTrailing("." + ext).ToSlug() + "." + ext;
		publicPath = req.WEBSITE.FILESYSTEM.filesGetNewFilename(targetFolder + "/" + newFilename);
		req.WEBSITE.FILESYSTEM.createFolderForFile(publicPath);
		string localDestPath = req.WEBSITE.FILESYSTEM.castLocalFile(publicPath);
		return file.SaveAs(localDestPath,out errorMessage);
	}
	/// <summary>
	/// Returns the public path of the saved file, or an empty string on any failure, dropping the
	/// error message.
	/// </summary>
	public static string ReceiveUploadToFolder(this WebsiteRequest req, string targetFolder){
		if(!req.ReceivePostedFile(targetFolder,out string publicPath, out string _)) return String.Empty;
		return publicPath;
	}
}
public class PostedFileResult {
	public string PublicPath { get; set; }
}
