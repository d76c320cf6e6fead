using System;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// Writes a site's messages through its service (console, agent and log file), each line
	/// prefixed with the name of the object that logs: "[Plugins] Error loading assembly...".
	/// </summary>
	public class ConsoleLogger : iLogger
	{
		public ConsoleLogger(iWebsite website, object sender)
		{
			WEBSITE = website;
			Sender = sender;
		}

		public iWebsite WEBSITE { get; }

		public object Sender { get; }

		public iContext CONTEXT => WEBSITE.CONTEXT;

		#region Instance methods

		protected virtual void Write(string text)
		{
			WEBSITE.SERVICE.ConsoleMessage(ToLine(Sender, text));
		}

		public void Log(string text)
		{
			Write(text);
		}

		public void Log(string text, double percentage)
		{
			Write(percentage + "% " + text);
		}

		public void Important(string text)
		{
			Write(text);
		}

		/// <summary>
		/// Fits an Action&lt;double, string&gt; progress callback: 50 and "Copying" give "50% Copying".
		/// </summary>
		public void Important(double pct, string text)
		{
			Write(pct + "% " + text);
		}

		public void Important(string text, Exception ex)
		{
			Write(text + " ex=" + ex);
		}

		public void Important(Exception ex)
		{
			Write(ex.ToString());
		}

		/// <summary>
		/// Detail goes to the trace listeners only, not to the console.
		/// </summary>
		public void Trace(string text)
		{
			System.Diagnostics.Trace.WriteLine(ToLine(Sender, text));
		}

		#endregion

		#region Static methods

		/// <summary>
		/// For code that has no site at hand: writes to the console only.
		/// </summary>
		public static void Important(object sender, string text)
		{
			Console.WriteLine(ServiceBase.Prefix + ToLine(sender, text));
		}

		public static void Important(iWebsite website, Type type, string text)
		{
			if (website == null)
			{
				Important(type, text);
				return;
			}
			website.SERVICE.ConsoleMessage(ToLine(type, text));
		}

		/// <summary>
		/// The sender's name in brackets, then the text: a Type or an object gives its type's
		/// name, a string is used as it is.
		/// </summary>
		protected static string ToLine(object sender, string text)
		{
			string name;
			if (sender == null)
			{
				name = string.Empty;
			}
			else if (sender is string senderName)
			{
				name = senderName;
			}
			else if (sender is Type type)
			{
				name = type.Name;
			}
			else
			{
				name = sender.GetType().Name;
			}
			return name.IsEmpty() ? text : "[" + name + "] " + text;
		}

		#endregion
	} // ConsoleLogger
}

namespace Selmelio.Sitepages.CMS
{
	public static class ConsoleLoggerExtensions
	{
		/// <summary>
		/// Logs through the site's service, prefixed with the name of the type.
		/// </summary>
		public static void Important(this iWebsite website, Type type, string text)
		{
			ConsoleLogger.Important(website, type, text);
		}

		public static void Important(this iWebsite website, Type type, Exception ex)
		{
			ConsoleLogger.Important(website, type, ex.ToString());
		}
	} // ConsoleLoggerExtensions
}
