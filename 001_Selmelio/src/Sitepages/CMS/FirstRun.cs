/*
 * Runs one-time setup when the database is first built. It installs the resource controllers, runs
 * the registered first-run hooks, unpacks the Font Awesome bundle and removes the running marker
 * file.
 */
using System;
using System.Collections.Concurrent;
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module.WebConfig;

namespace Selmelio.Sitepages.CMS;

/// <summary>Used for doing stuff that needs to be done when the database is being built for the first time.</summary>
public class FirstRun {
	public const string NotificationUrl = "/firstrun.";
	iWebsite WEBSITE { get; }
	public FirstRun(iWebsite website) {
		WEBSITE = website;
	}
	public static class Hooks {
		public static ConcurrentBag<System.Action> OnFirstRun { get; } = new();
	}
	/// <summary>
	/// Column-create notifications are turned off for the whole run and restored at the end. Hook
	/// failures are logged, but the font install and the marker removal still happen.
	/// </summary>
	public void Trigger() {
		bool oldNotificationValue = DatabaseTableColumns.NotifyOnColumnCreates;
		DatabaseTableColumns.NotifyOnColumnCreates = false;
		WEBSITE.RESOURCES.Controllers.Install();
		try {
			if(TriggerFirstRun()) {
				if(WebsiteAssemblyExtensions.IsCronJob(WEBSITE)){
					WEBSITE.WebConfigAPI().EnsureCompatibility();
				}
			}
		} catch(Exception ex) {
			ConsoleLogger.Important(WEBSITE,GetType(),"Error in FirstRun() ex=" + ex.ToString());
		}
		InstallFontAwesome();
		WEBSITE.FILESYSTEM.deleteFile("/firstrun.running");
		ConsoleLogger.Important(WEBSITE,GetType(),"First Run Finished.");
		DatabaseTableColumns.NotifyOnColumnCreates = oldNotificationValue;
	}
	/// <summary>
	/// Stops at the first callback that throws and returns false, so the callbacks after it are
	/// skipped. The bag's enumeration order is unspecified.
	/// </summary>
	private bool TriggerFirstRun() {
		foreach(var callback in Hooks.OnFirstRun) {
			try {
				callback();
			} catch(Exception ex) {
				ConsoleLogger.Important(WEBSITE,GetType(),"Error in FirstRunCallback ex=" + ex.ToString());
				return false;
			}
		}
		return true;
	}
	private void InstallFontAwesome() {
		ZipExtractor ext = new ZipExtractor(WEBSITE.CONTEXT, WEBSITE.RESOURCES.Binary("/engine/libs/font.awesome.4.7.zip"));
		ext.ExtractTo("/");
	}
}
