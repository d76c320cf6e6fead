/*
 * Contract for a website request as plugins see it. It carries a status and error state, an
 * optional Input, message display, keyed values through an indexer, query string and post
 * dictionaries, and a list of responses. It can also render itself as a URL, with or without a
 * replacement query string, or as JSON.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Module.Pages3.Responses;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Response = Selmelio.Module.Pages3.Responses.Response;

namespace Selmelio.Sitepages.CMS;

public interface iWebsiteRequest : iAttributeHook
{
    WebsiteRequestStatuses Status { get; }

    bool IsError { get; }
    string ErrorMessage { get; }
    void SetErrorMessage(string message);

    void SetMessageTo(string title, string message, int? width = null);

    Selmelio.Module.Do.Input Input { get; set; }
    void RequestInput();

    object this[string key] { get; set; }
    int Id { get; }
    string Q(string key);
    int QInt(string key);

    WebsiteRequest Request { get; }

    List<Response> Responses { get; }
    
    string ToUrl(Dictionary<string, string> queryString);
    string ToUrl();
    string ToJson();

    Dictionary<string, string> Post { get; }

    Dictionary<string, string> QueryString { get; }

}
