/*
 * Reply to an upsert. Action names the endpoint, Id carries the record id, and IsSuccessful with
 * ErrorMessage reports the outcome; the constructor sets all three.
 */
using System;
using Selmelio.Core;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.Upsert
{
    public class Response : iSerializable
    {
        public const string Action = "databaserelay-table-upsert";

        public Response( int newId, bool isSuccessful, string errorMessage)
        {
            Id = newId;
            IsSuccessful = isSuccessful;
            ErrorMessage = errorMessage;
        }

        public int Id { get; set; }
        public bool IsSuccessful { get; set; }
        public string ErrorMessage { get; set; }
    }
}
