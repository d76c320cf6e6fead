/*
 * Base for deployers: it holds the website and a progress logger that takes a percentage and text,
 * and leaves Deploy to subclasses, which report failure through errorMessage.
 */
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.CommandLine
{
    internal abstract class Deployer
    {
        public Website WEBSITE { get; }
        private Action<double, string> Logger { get; }

        public Deployer(Website website, Action<double, string> logger)
        {
            WEBSITE = website;
            Logger = logger;
        }
        internal void Log(double pct, string text)
        {
            Logger(pct, text);
        }

        public abstract bool Deploy(out string errorMessage);

    }
}
