using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.APIServer
{
	public static class APIExtensions
	{

		private static API API = null;
		private static object APIInitializationLocker = new object();

		/// <summary>
		/// A single process-wide instance. The first website to call this fixes the instance, and
		/// later callers get the same one whatever website they pass.
		/// </summary>
		public static API APIServerAPI(this iWebsite application)
		{
			if (API != null) { return API; }
			//doing a lock here so that two 
			//different threads don't try to 
			//initialize the API
			lock (APIInitializationLocker)
			{
				//verify that another thread didn't do it 
				if (API != null) { return API; }
				API = new API(application);
			}
			return API;
		}
	}
}
