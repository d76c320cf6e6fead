/*
 * Runs an asynchronous Invoke for a row-level action, refreshing the instance afterwards, and
 * validates its Input form the same way the synchronous internal action does.
 */
using System;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class InternalActionAsync<TRequest> : Action<TRequest>
		where TRequest : class, iWebsiteRequest {
		protected abstract Task<AsyncResult> Invoke(InstanceRequest<TRequest> req);
		public InternalActionAsync(View<TRequest> view) : base(view) { }

		public sealed override async Task<AsyncResult> Execute(InstanceRequest<TRequest> req) {
			AsyncResult result = await Invoke(req);
			// Unlike the synchronous internal actions, the refresh here happens only when Invoke
			// succeeds; the result is returned unchanged.
			if (RefreshAfter && result) {
				await req.Instance.Refresh();
			}
			return result;
		}

		public virtual Input? Input(InstanceRequest<TRequest> req) {
			return null;
		}

		public override Task<AsyncResult<Input?>> GetInput(InstanceRequest<TRequest> req) {
			Input? input = Input(req);
			// The request's error state is checked only after Input has run, so an error that
			// Input sets is what gets returned.
			if (req.Request.IsError) {
				return Task.FromResult(new AsyncResult<Input?>(req.Request.ErrorMessage));
			}
			if (input is null && ContainsInput) {
				return Task.FromResult(new AsyncResult<Input?>("[" + GetType().FullName + "] An internal error has occurred. The Input for action is not available."));
			}
			return Task.FromResult(new AsyncResult<Input?>(input));
		}
	}
}
