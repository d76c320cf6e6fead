/*
 * Registers the "website" field type, which rewrites a non-empty requested value into a lowercase,
 * http-prefixed address before the base update runs.
 */
using System;
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("website", "Website Url")]
    public class Website : DatastoreItemField
    {
        public Website(DatastoreItem item, DatastoreField field) : base(item, field) { }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            if (!request.RequestedValue.IsEmpty())
            {
                request.FinalValue = request.RequestedValue.ToLowerInvariant();

                if (!request.FinalValue.StartsWith("http"))
                {
                    request.FinalValue = "http://" + request.FinalValue;
                }
            }

            return base.Update(request, out errorMessage);
        }
    }
}
