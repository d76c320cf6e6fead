/*
 * Is the base for wizards. Each one carries its website and a Key derived with ToMD5 from its full
 * type name, and InputWizards uses that Key to find the wizard for a request.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do
{
	public abstract class InputWizard
	{
		public abstract bool OnRequest(iWebsiteRequest req, out string errorMessage);
		public iWebsite WEBSITE { get; }
		public InputWizard(iWebsite website)
		{
			WEBSITE = website;
			Key = GetType().FullName.ToMD5();
		}

		public string Key { get; }
	}
}
