/*
 * Adds synchronous execution to an item-typed action: a Func property does the work, and an
 * overridable Input method supplies the form.
 */
using System;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class InternalAction<TRequest, T> : Action<TRequest, T>
		where TRequest : class, iWebsiteRequest
		where T : class, iItem {
		public InternalAction(View<TRequest> view) : base(view) { }

		public override Task<AsyncResult<Input?>> GetInput(InstanceRequest<TRequest> req) {
			// A null Input is treated as an error and reported with the request's current error
			// message, so an action with no Input fails at the input step.
			Input? input = Input(req);
			if (input is null) {
				return Task.FromResult(new AsyncResult<Input?>(req.Request.ErrorMessage));
			}
			return Task.FromResult(new AsyncResult<Input?>(input));
		}

		public virtual Input? Input(InstanceRequest<TRequest> req) {
			return null;
		}

		public sealed override async Task<AsyncResult> Execute(InstanceRequest<TRequest> req) {
			// The refresh runs before the result is checked, so the instance is refreshed even
			// when Invoke returns false.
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
	}
}
