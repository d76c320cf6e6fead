using System;
using System.Threading.Tasks;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class ActionAsync<TRequest> : Action<TRequest>
		where TRequest : class, iWebsiteRequest {
		private string _Name;

		/// <summary>
		/// This is the actual logic that handles the action this object represents.
		/// </summary>
		protected abstract Task<AsyncResult> Invoke(InstanceRequest<TRequest> req);

		/// <summary>
		/// Defaults to true. Determines whether or not to send a toasted response to the admin dashboard after the action was successful.
		/// </summary>
		protected bool IsSuccessfulToastEnabled { get; set; } = true;

		public ActionAsync(View<TRequest> view) : base(view) {
			// The default name is an MD5 hash of the full type name, so it is the same across
			// restarts but differs for every subclass.
			_Name = "action_" + this.GetType().FullName.ToMD5();
		}

		public sealed override string Name => _Name;

		internal void SetName(string name) {
			_Name = name;
		}

		public override async Task<AsyncResult> Execute(InstanceRequest<TRequest> req) {
			AsyncResult result = await Invoke(req);
			// While the request is still collecting input, the action reports success without an
			// error message, refresh or toast.
			if (req.Request.Status == WebsiteRequestStatuses.INPUT) {
				return AsyncResult.Success;
			}
			if (!result) {
				req.SetErrorMessage(result.ErrorMessage);
			}
			// The status is checked again because Invoke, or setting the error message, may have
			// put the request back into input state.
			if (req.Request.Status == WebsiteRequestStatuses.INPUT) {
				return result;
			}
			// Refresh and the success toast run only when the result is a success.
			if (!result) {
				return result;
			}
			if (RefreshAfter) {
				await req.Instance.Refresh();
			}
			if (IsSuccessfulToastEnabled) {
				req.AddToastResponse(GetSuccessfulToast());
			}
			return result;
		}

		protected String SuccessfulToast { get; set; }
		private string GetSuccessfulToast() {
			return SuccessfulToast.OrDefault(Label + " successful.");
		}

		protected void SetSuccessfulToast(string message) {
			// Setting a message turns the toast back on even if a subclass switched it off.
			IsSuccessfulToastEnabled = true;
			SuccessfulToast = message;
		}
	}
}
