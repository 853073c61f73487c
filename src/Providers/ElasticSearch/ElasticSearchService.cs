/*
 * Keeps the older type name usable by subclassing LogElasticSearchService and passing
 * configuration and logger to its constructor.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;

namespace GALREVAN.Framework.Logging.Providers.ElasticSearch;

/// <summary>
/// Any code that uses this type gets a compiler warning.
/// </summary>
[Obsolete("Use LogElasticSearchService class instead.")]
public class ElasticSearchService : LogElasticSearchService
{
    public ElasticSearchService(IConfiguration configuration, ILogger<ElasticSearchService> logger) : base(configuration, logger)
    {
    }
}
