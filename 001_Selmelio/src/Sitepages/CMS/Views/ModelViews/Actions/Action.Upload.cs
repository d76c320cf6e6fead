/*
 * Base for a view action that takes an uploaded file. `Input` builds a form with a required upload
 * field named "__upload__". When the action runs, `Execute` calls `OnRequest`, which looks for an
 * upload under that same key, first in POST and then in GET, and stores it in /files/temp/uploads.
 * The stored file's public path goes to the subclass through `OnUpload`. If `OnUpload` returns
 * false, the file is deleted and the request's error message is returned.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public abstract class Upload<TRequest> : Action<TRequest> where TRequest : class, iWebsiteRequest
{
    public abstract bool TryGetUpload(TRequest req, Selmelio.Module.Do.Input.Types method, string key, string targetFolder, out DoUpload upload, out string errorMessage);
    public abstract bool OnUpload(InstanceRequest<TRequest> req, string url);

    public Upload(View<TRequest> view, string action, string label) : base(view)
    {
        ContainsInput = true;
        Icon = "upload";
        Name = action;
        Label = label;
    }

    public override string Name { get; }

    public override string Label { get; }

    /// <summary>
    /// Sealed so every upload action follows the same order. The instance refresh happens before
    /// the result is checked, so it runs even when the upload failed.
    /// </summary>
    public sealed override async Task<AsyncResult> Execute(InstanceRequest<TRequest> req)
    {
        var result = this.OnRequest(req);
        if (this.RefreshAfter)
        {
            await req.Instance.Refresh();
        }
        if (!result)
        {
            return new AsyncResult(req.Request.ErrorMessage);
        }
        return AsyncResult.Success;
    }

    public bool IsMultiple { get; set; }

    public virtual string UploadAction() => "do-upload";

    private bool OnRequest(InstanceRequest<TRequest> req)
    {
        // The GET attempt overwrites the out values from the POST attempt, so when both fail the
        // error message comes from the GET attempt.
        if (!this.TryGetUpload(req.Request, Selmelio.Module.Do.Input.Types.POST, "__upload__", "/files/temp/uploads", out var upload, out var errorMessage)
         && !this.TryGetUpload(req.Request, Selmelio.Module.Do.Input.Types.GET, "__upload__", "/files/temp/uploads", out upload, out errorMessage))
        {
            req.SetErrorMessage(errorMessage + "X");
            return false;
        }
        var path = upload.PublicPath;
        if (path.IsEmpty())
        {
            req.SetErrorMessage("No file upload received.");
            return false;
        }
        // A rejected upload's file is deleted so rejected files do not stay in the temporary
        // folder; the subclass is expected to set any error message itself.
        if (!this.OnUpload(req, path))
        {
            WEBSITE.FILESYSTEM.deleteFile(path);
            return false;
        }
        return true;
    }

    public virtual Input OnInput(InstanceRequest<TRequest> req, Input input) => input;

    public override Task<AsyncResult<Input>> GetInput(InstanceRequest<TRequest> req)
    {
        var input = this.Input(req);
        if (input == null)
        {
            return Task.FromResult(new AsyncResult<Input>(req.Request.ErrorMessage));
        }
        return Task.FromResult(new AsyncResult<Input>(input));
    }

    /// <summary>
    /// The field's variable name must match the key `OnRequest` looks up. `OnInput` runs before the
    /// field is added, so the upload field always comes after any fields the hook adds.
    /// </summary>
    public virtual Input Input(InstanceRequest<TRequest> req)
    {
        Input input = new Input()
        {
            Title = this.Label,
        };
        input = OnInput(req, input);
        UploadField field = new UploadField(this.UploadAction())
        {
            Question = this.Label,
            Variable = "__upload__",
            CloseAfterUpload = false,
            IsRequired = true,
        };
        input.Fields.Add(field);
        return input;
    }
}
