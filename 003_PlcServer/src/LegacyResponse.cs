/*
 * Validates legacy portal replies: status must be present and exactly "OK", otherwise the reply's
 * message becomes the error, and the generic form also requires data.
 */
using Selmelio.Core;
using Selmelio.Core.APIs;

namespace PlcServer
{
	public class LegacyResponse : BaseResponse
	{
		public string? status { get; set; }

		public string? message { get; set; }

		public override bool IsValid(out string errorMessage)
		{
			if (!base.IsValid(out errorMessage))
			{
				return false;
			}

			if (status.IsEmpty())
			{
				errorMessage = "no status";

				return false;
			}

			// The comparison is case-sensitive, so a status of "ok" fails.
			if (status != "OK")
			{
				errorMessage = message;

				return false;
			}

			errorMessage = default;

			return true;
		}
	}

	public class LegacyResponse<T> : LegacyResponse where T : class
	{
		public T? data { get; set; }

		public override bool IsValid(out string errorMessage)
		{
			if (!base.IsValid(out errorMessage))
			{
				return false;
			}

			// A reply with an OK status but null data still fails, with "data is null".
			if (data == null)
			{
				errorMessage = "data is null";

				return false;
			}

			errorMessage = default;

			return true;
		}
	}
}
