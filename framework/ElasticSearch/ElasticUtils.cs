using System;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch.Configs;
using Nest;

namespace GALREVAN.Framework.ElasticSearch;

/// <summary>
/// Builds NEST clients and runs paged searches with them.
/// </summary>
public static class ElasticUtils
{
    /// <summary>
    /// Returns a client for the configured server; a failed call throws instead of returning an
    /// invalid response.
    /// </summary>
    public static ElasticClient BuildClient(ElasticSearchSettings settings)
    {
        return new ElasticClient(new ConnectionSettings(new Uri(settings.ElasticSearchUrl)).ThrowExceptions());
    }

    /// <summary>
    /// Runs the search for the page that the query asks for and returns that page with the totals.
    /// </summary>
    public static async Task<Pagination<T>> GetPagedAsync<T>(this IElasticClient client, ISearchRequest request, QueryModel query)
        where T : class
    {
        request.From = (query.CurrentPage - 1) * query.PageSize;
        request.Size = query.PageSize;
        var response = await client.SearchAsync<T>(request);
        var content = response.Documents.ToList();

        return new Pagination<T>()
        {
            Content = content,
            CurrentPage = query.CurrentPage,
            NumberOfRecords = content.Count,
            PageSize = query.PageSize,
            TotalPages = (int)((response.Total + query.PageSize - 1) / query.PageSize),
            TotalRecords = response.Total
        };
    }
}
