/*
 * Validates service replies. The plain form accepts whatever the base accepts. The generic form
 * also needs data, and when data is missing it reports the reply's message, or "Data is null" if
 * there is none. Unlike LegacyResponse, there is no status check.
 */
using Selmelio.Core;
using Selmelio.Core.APIs;

namespace PlcServer
{
	public class Response : BaseResponse
	{
		public string? message { get; set; }

		public override bool IsValid(out string errorMessage)
		{
			if (!base.IsValid(out errorMessage))
			{
				return false;
			}

			errorMessage = default;

			return true;
		}
	}

	public class Response<T> : Response where T : class
	{
		public T? data { get; set; }

		public override bool IsValid(out string errorMessage)
		{
			if (!base.IsValid(out errorMessage))
			{
				return false;
			}

			if (data == null)
			{
				if (!message.IsEmpty())
				{
					errorMessage = message;
				}
				else
				{
					errorMessage = "Data is null";
				}

				return false;
			}

			errorMessage = default;

			return true;
		}
	}
}
