/*
 * Builds a POST to the service's client route, authenticated with the stored account API key,
 * whose JSON body carries this machine's registry GUID and its name.
 */
using Selmelio.Core;
using PlcServer.ObjectModel;
using System;

namespace PlcServer
{
	public class CreateClientRequest : Request<Response<CreateClientResponse>>
	{
		public CreateClientRequest(API api) : base(api, "client", api.Settings.AccountApiKey)
		{
			base.Method = Curl.Methods.POST;

			base.IsDebugEnabled = false;

			// GetMachineGuid can throw here, so building the request fails before anything is
			// sent.
			this.Data = new PlcServer.ObjectModel.CreateClientRequest()
			{
				MachineId = APIExtensions.GetMachineGuid(),
				MachineName = Environment.MachineName
			};
		}

		public PlcServer.ObjectModel.CreateClientRequest Data { get; }

		protected override string ToJson()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this.Data);
		}
	}
}
