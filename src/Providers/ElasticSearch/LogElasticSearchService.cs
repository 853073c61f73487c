/*
 * Searches log events stored in Elasticsearch through NEST. GetAllAsync turns a LogQueryModel into
 * one conjunction of match, phrase-prefix, bool and date-range clauses. It uses
 * BuildQueryIndexKeys to pick which yearly index patterns to search, and returns one page of hits,
 * newest first, read as EsLogEventDocument and copied into a Pagination of LogEventDocument. The
 * index prefix and cluster URI are read from configuration once, in the constructor. Each search
 * then gets its client from that URI through GetEsClient, and FilterAsync forwards to GetAllAsync.
 */
using Elasticsearch.Net;
using LinqKit;
using Nest;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.Logging.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Framework.Logging.Providers.ElasticSearch;

public class LogElasticSearchService : ElasticSearchServiceBase ,ILogSearchService
{
    private readonly IConfiguration _configuration;
    private readonly string _esIndexPrefix;
    private readonly string _esUri;
    protected readonly ILogger<LogElasticSearchService> _logger;

    /// <summary>
    /// Both settings are read once here. A missing key leaves null, and a null prefix interpolates
    /// as empty, so the index patterns become "-*" or "-2023*".
    /// </summary>
    public LogElasticSearchService(IConfiguration configuration, ILogger<LogElasticSearchService> logger)
    {
        _configuration = configuration;
        _esIndexPrefix = _configuration["Logging:ElasticConfiguration:IndexPrefix"];
        _esUri = _configuration["Logging:ElasticConfiguration:Uri"];
        _logger = logger;
    }

    [Obsolete("Using GetAllAsync instead.")]
    public async Task<Pagination<LogEventDocument>> FilterAsync(LogQueryModel query, RequestUser actor)
    {
        // Passes its arguments through unchanged, so both entry points return the same results.
        return await GetAllAsync(query, actor);
    }

    public virtual async Task<Pagination<LogEventDocument>> GetAllAsync(LogQueryModel query, RequestUser actor)
    {
        var esClient = GetEsClient();

        // Starts as null so that the first & yields just that clause. Each later filter is ANDed
        // onto the growing container, so a document must satisfy every filter that was set.
        QueryContainer queryContainer = null;

        // A null Guid and Guid.Empty both mean no application filter.
        if (query.ApplicationId != null && query.ApplicationId != Guid.Empty)
        {
            // MinimumShouldMatch of 100 percent requires all terms of the query value to match.
            // The same setting is used on every MatchQuery below.
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.applicationId"),
                Query = query.ApplicationId.Value.ToString(),
                MinimumShouldMatch = 100d
            };
        }

        // Match phrase prefix needs the words in order in message, with the last word matched as a
        // prefix. For example, "user log" matches "user login failed".
        if (!string.IsNullOrEmpty(query.FullTextSearch))
        {
            queryContainer = queryContainer & new MatchPhrasePrefixQuery()
            {
                Field = Infer.Field("message"),
                Query = query.FullTextSearch
            };
        }

        if (query.ListTextSearch!=null && query.ListTextSearch.Any())
        {
            // Each entry adds its own clause, so every phrase in the list must appear in message,
            // not just one of them.
            query.ListTextSearch.ForEach(x =>
            {
                queryContainer = queryContainer & (new MatchPhrasePrefixQuery()
                {
                    Field = Infer.Field("message"),
                    Query = x
                });
            });
        }

        // The level is matched by its enum name from ToString, so Error is sent as "Error",
        // against the level field that EsLogEventDocument maps.
        if (query.Level != null)
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("level"),
                Query = query.Level.ToString(),
                MinimumShouldMatch = 100d
            };
        }

        // The string filters use IsNullOrWhiteSpace, so a blank or whitespace value adds no
        // clause.
        if (!string.IsNullOrWhiteSpace(query.UserId))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.userId"),
                Query = query.UserId,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.UserName))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.username"),
                Query = query.UserName,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.ObjectId))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.objectId"),
                Query = query.ObjectId,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.IpAddress))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.ipAddress"),
                Query = query.IpAddress,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.UserAgent))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.userAgent"),
                Query = query.UserAgent,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.UserDevice))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.userDevice"),
                Query = query.UserDevice,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.UserType))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.userType"),
                Query = query.UserType,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.GroupType))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.groupType"),
                Query = query.GroupType,
                MinimumShouldMatch = 100d
            };
        }

        if (query.ObjectIds != null && query.ObjectIds.Any())
        {
            // Each id becomes its own exact match clause, to be ORed below.
            var objectQueryContainer = new List<QueryContainer>();
            foreach (var objectId in query.ObjectIds)
            {
                objectQueryContainer.Add(new MatchQuery()
                {
                    Field = Infer.Field("fields.objectId"),
                    Query = objectId,
                    MinimumShouldMatch = 100d
                });
            }

            // A bool with only Should clauses needs at least one of them to match, so any listed
            // id qualifies. That bool is ANDed with the rest, so when ObjectId is also set, both
            // conditions must hold.
            queryContainer = queryContainer & new BoolQuery() { Should = objectQueryContainer };
        }

        if (!string.IsNullOrWhiteSpace(query.ObjectType))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.objectType"),
                Query = query.ObjectType,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.Action))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.action"),
                Query = query.Action,
                MinimumShouldMatch = 100d
            };
        }

        if (!string.IsNullOrWhiteSpace(query.Module))
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                Field = Infer.Field("fields.module"),
                Query = query.Module,
                MinimumShouldMatch = 100d
            };
        }

        if (query.Id != null)
        {
            queryContainer = queryContainer & new MatchQuery()
            {
                // Matches the document _id, which EsLogEventDocument takes from its Id property.
                Field = Infer.Field("_id"),
                Query = query.Id.Value.ToString(),
                MinimumShouldMatch = 100d
            };
        }

        // The range applies when DateFrom is not later than DateTo, so one day can be searched;
        // reversed dates, or dates left unset, add no time filter, yet still choose the index.
        if (query.DateFrom <= query.DateTo && query.DateTo != default)
        {
            // The same format writes both bounds and tells Elasticsearch how to parse them, so the
            // range works at day precision.
            var format = "yyyy-MM-dd";
            queryContainer = queryContainer & new DateRangeQuery()
            {
                Name = "create_query",
                Field = Infer.Field("@timestamp"),
                GreaterThanOrEqualTo = query.DateFrom.ToString(format),
                LessThanOrEqualTo = query.DateTo.ToString(format),
                Format = format
            };
        }

        // The combined filters sit in a single Must clause, and the sort on @timestamp descending
        // returns the newest events first across all selected indexes.
        var req = new SearchRequest<LogEventDocument>(BuildQueryIndexKeys(query.DateFrom, query.DateTo))
        {
            Query = new BoolQuery()
            {
                Must = new QueryContainer[]
                {
                    queryContainer
                },
            },
            Sort = new List<ISort>()
                { new FieldSort() { Field = "@timestamp", Order = SortOrder.Descending } }
        };
        // The query model is passed along with the request, and the hits are read as
        // EsLogEventDocument, whose attributes match the stored field names.
        var result = await esClient.GetPagedAsync<EsLogEventDocument>(req, query);

        // The paging figures are copied one by one into the LogEventDocument pagination returned
        // to callers.
        return new Pagination<LogEventDocument>()
        {
            Content = result.Content,
            CurrentPage = result.CurrentPage,
            NumberOfRecords = result.NumberOfRecords,
            PageSize = result.PageSize,
            TotalPages = result.TotalPages,
            TotalRecords = result.TotalRecords
        };
    }

    public virtual async Task<LogEventDocument> SaveAsync(LogEventDocument doc, RequestUser actor)
    {
        throw new NotImplementedException();
    }

    public virtual async Task<LogEventDocument> DeleteAsync(Guid applicationId, string id, RequestUser actor)
    {
        throw new NotImplementedException();
    }

    public virtual async Task<IEnumerable<LogEventDocument>> DeleteManyAsync(Guid applicationId, IEnumerable<string> ids, RequestUser actor)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns the index patterns of the form prefix-yyyy*. A span longer than a year, or an unset
    /// DateTo, searches every index "prefix-*"; otherwise it picks DateTo's year and, when it
    /// differs, DateFrom's year. For example DateFrom 2022-12-20 with DateTo 2023-01-10 gives
    /// "prefix-2023*" and "prefix-2022*".
    /// </summary>
    public  string[] BuildQueryIndexKeys( DateTime dateFrom,DateTime dateTo)
    {
        var queryIndexKeys = new List<string>();

        // An unset DateFrom of 0001-01-01 with DateTo 2023-01-10 is more than a year apart, so
        // every index is searched. A span of exactly one year, such as 2022-01-01 to 2023-01-01,
        // is not greater than a year and yields "prefix-2023*" and "prefix-2022*".
        if (dateTo > dateFrom.AddYears(1) || dateTo == default)
        {
            queryIndexKeys.Add($"{_esIndexPrefix}-*");
        }
        else
        {
            // The trailing * matches any index name that begins with the prefix, a dash and the
            // year.
            queryIndexKeys.Add($"{_esIndexPrefix}-{dateTo:yyyy}*");
            // Only two years are ever added here, because this branch allows a span of at most one
            // year.
            if (dateFrom.Year != dateTo.Year)
                queryIndexKeys.Add($"{_esIndexPrefix}-{dateFrom:yyyy}*");
        }

        return queryIndexKeys.ToArray();
    }

    #region private method

    /// <summary>
    /// Get each day in the range.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="thru"></param>
    /// <returns>day</returns>
    private IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
    {
        // Yields midnight of each date from from through thru, inclusive. For example, Jan 30 to
        // Feb 1 yields three days, and a from later than thru yields none.
        for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
            yield return day;
    }

    public ElasticClient GetEsClient()
    {
        // Each call builds a client from the configured URI through ElasticUtils.BuildClient, and
        // GetAllAsync requests a client once per search.
        return ElasticUtils.BuildClient(new ElasticSearchSettings()
        {
            ElasticSearchUrl = _esUri,
        });
    }
    #endregion

    public Task<LogEventDocument> FindAsync(string id, RequestUser actor)
    {
        throw new NotImplementedException();
    }
}
