namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// Who a request came from: its address, domain and browser, and an identity made from them
	/// (or the one the request names).
	/// </summary>
	public class FingerPrint
	{
		public string IpAddress { get; init; }
		public string Domain { get; init; }
		public string Browser { get; init; }
		public string Protocol { get; init; }
		public string ProtocolAndDomain { get; init; }
		public string Identity { get; init; }
	} // FingerPrint
}
