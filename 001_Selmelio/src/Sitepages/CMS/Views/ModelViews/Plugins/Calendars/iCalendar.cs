/*
 * Contract for a calendar plugin that extends iPlugin rendering. It exposes event data, a full
 * item sequence and an event query over a date range, plus submission handlers where create and
 * delete each pair with a method producing an Input.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module;
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars;

public interface iCalendar<TRequest> : iPlugin<TRequest>
    where TRequest: class, iWebsiteRequest
{
    Data Data { get; }
    IEnumerable<Event> Items { get; }
    /// <summary>
    /// Takes the timezone as a string beside the two range bounds and returns a materialised List.
    /// </summary>
    List<Event> Events(DateTime starts, DateTime ends, string timezone);

    ConsoleLogger Logger { get; }
    
    #region Submissions
    bool Update(InstanceRequest<TRequest> req);
    
    IEnumerable<Event> Create(InstanceRequest<TRequest> req);
    Input Input(InstanceRequest<TRequest> req);
    
    bool Delete(InstanceRequest<TRequest> req);
    Input DeleteInput(InstanceRequest<TRequest> req);
    
    #endregion

}
