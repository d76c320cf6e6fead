using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Module.Pages3.Content;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;

namespace Selmelio.Module.SolriVan;

public abstract class GlobalAction
{
  public GlobalAction(iWebsite website)
  {
    WEBSITE = website;
    // The key depends only on the concrete type, so each action type has exactly one registry
    // entry.
    Key    = GetType().FullName.ToMD5();
  }

  public int ListOrderWeight { get; protected set; } = 100;
  /// <summary>
  /// Each instance picks a random icon unless a subclass sets one.
  /// </summary>
  public string Icon { get; protected set; } = Icons.Random();

  protected iWebsite WEBSITE { get; }
  public string Key { get; private set; }
  public string Label { get; protected set; }
  /// <summary>
  /// return true if this action use any request bodies
  /// </summary>
  public bool ContainsInput { get; protected set; }
  /// <summary>
  /// Formulate what the user will see and respond to when this action is executed
  /// </summary>
  /// <param name="req"></param>
  /// <returns></returns>
  public virtual Task<AsyncResult<Input>> GetInput(SolriVanRequest req)
  {
    var input = new Input() { Title = Label }.AddConfirmation("Are you sure you want to do this?", "sure");
    return Task.FromResult(new AsyncResult<Input>(input));
  }
  protected bool IsSuccessfulToastEnabled { get; set; } = true;
  /// <summary>
  /// While the request is still collecting input, this returns success and shows no toast. A failed
  /// invoke records its message and shows no toast.
  /// </summary>
  public async Task<AsyncResult> Execute(SolriVanRequest req)
  {
    var invokeResult = await Invoke(req);
    if (req.Request.Status == WebsiteRequestStatuses.INPUT) return AsyncResult.Success;
    if (!invokeResult) req.SetErrorMessage(invokeResult.ErrorMessage);
    if (req.Request.Status == WebsiteRequestStatuses.INPUT) return invokeResult;
    if (!invokeResult) return invokeResult;
    if(IsSuccessfulToastEnabled) req.AddToastResponse(GetSuccessfulToast());
    return invokeResult;
  }
  protected string? SuccessfulToast { get; set; }
  private string GetSuccessfulToast() => SuccessfulToast.OrDefault($"{Label} successful.");
  /// <summary>
  /// This turns the toast back on even after a subclass disabled it.
  /// </summary>
  protected void SetSuccessfulToast(string message)
  {
    IsSuccessfulToastEnabled = true;    
    SuccessfulToast = message;
  }
  /// <summary>
  /// Perform the action.
  /// </summary>
  /// <param name="req"></param>
  /// <returns></returns>
  protected abstract Task<AsyncResult> Invoke(SolriVanRequest req);

  internal virtual Type? GetItemType() => null;

  public virtual Selmelio.Module.Pages3.Content.Button ToButton(int id) 
  {
    var attributes = new Dictionary<string, string>()
    {
      { "data-solrivan-global-action", Key },
      { "data-global-action-item-id"  , id.ToString() },
      { "data-contains-input"         , ContainsInput.ToString().ToLower() },
    };

    return new Selmelio.Module.Pages3.Content.Button(Label, Icon) { Attributes = attributes };
  }
}
public abstract class GlobalAction<T> : GlobalAction where T : class
{
  public GlobalAction(iWebsite website) : base(website) { }
  /// <summary>
  /// Gets the item in question by its id.
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  protected abstract Task<AsyncResult<T>> GetItem(int id);
  /// <summary>
  /// Sealed so that registration always groups this action under T.
  /// </summary>
  internal sealed override Type? GetItemType() => typeof(T); 
  private Task<AsyncResult<T>> _GetItem(SolriVanRequest req)
  {
    int id = req.QueryString.Get<int>("globalactionitemid");
    return GetItem(id);
  }
  /// <summary>
  /// Perform the action on the item in question.
  /// </summary>
  /// <param name="req"></param>
  /// <returns></returns>
  protected sealed override async Task<AsyncResult> Invoke(SolriVanRequest req)
  {
    var result = await _GetItem(req);
    if (!result) return result;
    return await Invoke(req, result.Data);
  }
  /// <summary>
  /// Formulate what the user will see and respond to when this action is executed on this item
  /// </summary>
  /// <param name="req"></param>
  /// <returns></returns>
  public sealed override async Task<AsyncResult<Input>> GetInput(SolriVanRequest req)
  {
    var (success, errorMessage, item) = await _GetItem(req);
    if (!success) return new AsyncResult<Input>(errorMessage);
    return await GetInput(req, item);
  }
  /// <summary>
  /// Perform the action on the specified item.
  /// </summary>
  /// <param name="req"></param>
  /// <param name="item"></param>
  /// <returns></returns>
  protected abstract Task<AsyncResult> Invoke(SolriVanRequest req, T item);
  /// <summary>
  /// Formulate what the user will see and respond to when this action is executed on this item
  /// </summary>
  /// <param name="req"></param>
  /// <param name="item"></param>
  /// <returns></returns>
  protected virtual Task<AsyncResult<Input>> GetInput(SolriVanRequest req, T? item)
  {
    return base.GetInput(req);
  }

  /// <summary>
  /// Gets the html representation of this button.
  /// </summary>
  /// <param name="config"></param>
  /// <param name="item"></param>
  /// <returns></returns>
  public virtual string ToHtml(ItemConfiguration<T> config, T? item)
  {
    if (item == null) return string.Empty;
    // Placeholders use single braces for ReplacePlaceholders; values are inserted without HTML
    // encoding.
    string buttonTemplate = "<a class=\"button\" data-solrivan-global-action=\"{Key}\" data-global-action-item-id=\"{ItemId}\" data-contains-input=\"{ContainsInput}\"><i class=\"fa fa-{Icon}\"></i></a>";
    var placeholders = new Dictionary<string, string>()
    {
      { "ItemId"        , config.GetId(item) },
      { "ContainsInput" , ContainsInput.ToString().ToLower() },
      { "Key"           , Key },
      { "Icon"          , Icon },
    };

    return buttonTemplate.ReplacePlaceholders(placeholders);
  }

  /// <summary>
  /// The doubled braces leave single {Key} placeholders in the interpolated constant.
  /// </summary>
  const string MenuTemplate = $"<a data-solrivan-global-menu=\"{{Key}}\" data-global-action-item-id=\"{{ItemId}}\"><i class=\"fa fa-{{Icon}}\"></i></a>";
  public static string ToMenuHtml(ItemConfiguration<T> config, T item)
  {
    string buttonTemplate   = MenuTemplate;
    Dictionary<string, string> placeholders = new()
    {
      { "Key"   , typeof(T).FullName.ToMD5()},
      { "ItemId", config.GetId(item) },
      { "Icon"  , "ellipsis-v" },
    };

    return buttonTemplate.ReplacePlaceholders(placeholders);
  }

}

public abstract class GlobalUploadAction<T> : GlobalAction<T> where T : class
{
  protected string? UploadAction { get; set; } 
  public GlobalUploadAction(iWebsite website) : base(website)
  {
    ContainsInput = true;
    Icon          = "upload";
  }

  /// <summary>
  /// If OnUpload fails, the uploaded file is deleted so failed uploads don't pile up in the temp
  /// folder.
  /// </summary>
  protected sealed override async Task<AsyncResult> Invoke(SolriVanRequest req, T item)
  {
    var getUploadResult = GetUpload(req);
    if (!getUploadResult) return new AsyncResult(getUploadResult.ErrorMessage);
    var url = getUploadResult.Data.PublicPath;
    if(url.IsEmpty()) return new AsyncResult("No file upload received.");

    var result = await OnUpload(req, item, getUploadResult.Data);
    if (!result) WEBSITE.FILESYSTEM.deleteFile(url);
    return result;
  }

  private AsyncResult<DoUpload> GetUpload(SolriVanRequest req)
  {
    // The variable name and input type must match the UploadField that GetInput builds.
    if(req.TryGetUpload(
      expectedInputType : Input.Types.Text,
      expectedVariable  : "__upload__",
      publicTempPath    : "/files/temp/uploads",
      upload            : out var upload,
      errorMessage      : out var errorMessage) == false) return new AsyncResult<DoUpload>(errorMessage);
    return new AsyncResult<DoUpload>(upload);
  }

  protected sealed override Task<AsyncResult<Input>> GetInput(SolriVanRequest req, T? item)
  {
    var input = new Input()
    {
      Title           = Label,
      Type            = Input.Types.Text,
      NumberOfColumns = 1,
      Fields = new List<InputField>()
      {
        new Selmelio.Module.Do.UploadField(UploadAction.OrDefault("do-upload"))
        {
          Question            = Label,
          Variable            = "__upload__",
          CloseAfterUpload    = false,
          IsRequired          = true,
        },
      },
    };
    input.Fields.AddRange(GetAdditionalFields(req, item));
    return Task.FromResult(new AsyncResult<Input>(input));
  }
  protected virtual IEnumerable<InputField> GetAdditionalFields(SolriVanRequest req, T? item) => new InputField[] { };
  protected abstract Task<AsyncResult> OnUpload(SolriVanRequest req, T item, DoUpload upload);
}

public abstract class AppletTab : Tab<SolriVanRequest> 
  {
    public abstract string HtmlResourcePath();
    public abstract string[] JavascriptResourcePaths();
    public abstract string[] CssResourcePaths();
    public AppletTab(Instance<SolriVanRequest> instance, string name, string label) : base(instance, name, label) { }
    public virtual int Id() => default;
    public sealed override void Configure() => Contents.Add(new AppletPlugin(this));
  }
