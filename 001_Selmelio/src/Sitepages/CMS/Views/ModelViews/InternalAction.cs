/*
 * Adds synchronous execution to a row-level action, where a Func property does the work, and
 * validates the Input form before it is shown.
 */
using System;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class InternalAction<TRequest> : Action<TRequest>
		where TRequest : class, iWebsiteRequest {
		public InternalAction(View<TRequest> view) : base(view) { }

		/// <summary>
		/// When Invoke returns false, the error comes from the request's ErrorMessage. The refresh
		/// still happens first.
		/// </summary>
		public sealed override async Task<AsyncResult> Execute(InstanceRequest<TRequest> req) {
			bool result = Invoke(req);
			if (RefreshAfter) {
				await req.Instance.Refresh();
			}
			if (!result) {
				return new AsyncResult(req.Request.ErrorMessage);
			}
			return AsyncResult.Success;
		}

		/// <summary>
		/// Gets the invoke action which is the actual action that will be called upon execution.
		/// </summary>
		public virtual Func<InstanceRequest<TRequest>, bool> Invoke { get; }

		public virtual Input? Input(InstanceRequest<TRequest> req) {
			return null;
		}

		public override Task<AsyncResult<Input?>> GetInput(InstanceRequest<TRequest> req) {
			Input? input = Input(req);
			// The request's error state is checked after Input runs, so Input can report a failure
			// by putting the request into an error state.
			if (req.Request.IsError) {
				return Task.FromResult(new AsyncResult<Input?>(req.Request.ErrorMessage));
			}
			// A null input is only an error when the action declares ContainsInput; otherwise null
			// is returned as a successful result.
			if (input is null && ContainsInput) {
				return Task.FromResult(new AsyncResult<Input?>("[" + GetType().FullName + "] An internal error has occurred. The Input for action is not available."));
			}
			return Task.FromResult(new AsyncResult<Input?>(input));
		}
	}
}
