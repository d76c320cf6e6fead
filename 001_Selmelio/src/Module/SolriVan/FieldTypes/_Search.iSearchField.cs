/*
 * Contract for fields that return search results for a text query.
 */
using System;

namespace Selmelio.Module.SolriVan.FieldTypes;

public interface ISearchField
{
    SearchResult[] Search(String search);
}
