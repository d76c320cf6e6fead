/*
 * Pairs an action name with a WebsiteRequest priority.
 */
using System;
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS;

public interface iWebsiteRequestAttribute
{
    string Action { get; }
    WebsiteRequest.Priorities Priority { get; }
}
