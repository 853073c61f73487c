using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Elasticsearch.Net;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.Logging.Models;
using GALREVAN.Framework.Logging.Providers.ElasticSearch;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog.Events;
using Xunit;

namespace GALREVAN.Framework.Logging.Tests;

public class LogElasticSearchServiceTests : IClassFixture<LogSearchFixture>
{
    // Spans both years of the entries, so every entry is in it.
    private const string Span = "\"DateFrom\":\"2022-12-01\",\"DateTo\":\"2023-06-01\"";

    private readonly LogSearchFixture _fixture;
    private readonly LogElasticSearchService _service;

    public LogElasticSearchServiceTests(LogSearchFixture fixture)
    {
        _fixture = fixture;
        _service = new LogElasticSearchService(LogSearchFixture.Settings(fixture.Uri), NullLogger<LogElasticSearchService>.Instance);
    }

    [Fact]
    public async Task SearchReturnsTheMatchingEntriesNewestFirstOnePageAtATime()
    {
        ILogSearchService service = _service;
        var query = new LogQueryModel
        {
            ApplicationId = Guid.Parse(LogSearchFixture.ApplicationA),
            Level = LogEventLevel.Error,
            DateFrom = new DateTime(2022, 12, 1),
            DateTo = new DateTime(2023, 6, 1)
        };

        var page = await service.FilterAsync(query, new RequestUser());

        Assert.Equal("4,2", LogSearchFixture.Numbers(page));
        Assert.Equal(LogSearchFixture.Id(4).ToString(), page.Content.First().Id);
        Assert.Equal((1, 2, 1, 2), (page.CurrentPage, page.NumberOfRecords, page.TotalPages, page.TotalRecords));

        page = await service.FilterAsync(new LogQueryModel { DateFrom = query.DateFrom, DateTo = query.DateTo, CurrentPage = 2, PageSize = 2 }, new RequestUser());

        Assert.Equal("3,2", LogSearchFixture.Numbers(page));
        Assert.Equal((2, 2, 3, 5), (page.CurrentPage, page.NumberOfRecords, page.TotalPages, page.TotalRecords));
    }

    public static TheoryData<string, string> Filters => new()
    {
        { $"\"ApplicationId\":\"{LogSearchFixture.ApplicationA}\"", "4,2,1" },
        { "\"FullTextSearch\":\"payment ret\"", "4" },
        { "\"ListTextSearch\":[\"failed\",\"retry\"]", "4" },
        { "\"Level\":\"Error\"", "4,2" },
        { "\"UserId\":\"u2\"", "5,2" },
        { "\"ObjectIds\":[\"o2\",\"o3\"]", "4,2" },
        { $"\"Id\":\"{LogSearchFixture.Id(3)}\"", "3" },
        { "\"UserId\":\" \",\"FullTextSearch\":\"\",\"ListTextSearch\":[]", "5,4,3,2,1" },
        { "\"DateFrom\":\"2023-03-01\",\"DateTo\":\"2023-03-05\"", "5,4,3" },
        { "\"DateFrom\":\"2023-03-05\",\"DateTo\":\"2023-03-05\"", "5,4" },
        { "\"DateFrom\":\"2022-12-15\",\"DateTo\":\"2023-01-15\"", "2,1" },
        { "\"DateFrom\":\"2023-03-05\",\"DateTo\":\"2023-03-01\"", "5,4,3,2" },
        { "\"DateFrom\":\"0001-01-01\",\"DateTo\":\"0001-01-01\"", "5,4,3,2,1" }
    };

    [Theory]
    [MemberData(nameof(Filters))]
    public async Task EachFilterNarrowsToItsEntries(string filters, string expected)
    {
        var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
        var query = JsonSerializer.Deserialize<LogQueryModel>($"{{{Span},{filters}}}", options);

        var page = await _service.GetAllAsync(query, new RequestUser());

        Assert.Equal(expected, LogSearchFixture.Numbers(page));
    }

    [Fact]
    public void IndexKeysFollowTheYearsOfTheSpan()
    {
        Assert.Equal(["logs-2023*"], _service.BuildQueryIndexKeys(new DateTime(2023, 3, 1), new DateTime(2023, 3, 5)));
        Assert.Equal(["logs-2023*", "logs-2022*"], _service.BuildQueryIndexKeys(new DateTime(2022, 12, 20), new DateTime(2023, 1, 10)));
        Assert.Equal(["logs-*"], _service.BuildQueryIndexKeys(new DateTime(2020, 1, 1), new DateTime(2023, 1, 10)));
    }

    [Fact]
    public async Task DeprecatedAliasSearchesAsTheService()
    {
#pragma warning disable CS0618
        var alias = new ElasticSearchService(LogSearchFixture.Settings(_fixture.Uri), NullLogger<ElasticSearchService>.Instance);
#pragma warning restore CS0618
        var query = new LogQueryModel { UserId = "u1", DateFrom = new DateTime(2022, 12, 1), DateTo = new DateTime(2023, 6, 1) };

        var page = await alias.GetAllAsync(query, new RequestUser());

        Assert.Equal("4,3,1", LogSearchFixture.Numbers(page));
    }

    [Fact]
    public async Task SearchFailsWhenNothingListens()
    {
        var service = new LogElasticSearchService(LogSearchFixture.Settings($"http://localhost:{LogSearchFixture.FreePort()}"), NullLogger<LogElasticSearchService>.Instance);
        var query = new LogQueryModel { DateFrom = new DateTime(2023, 3, 1), DateTo = new DateTime(2023, 3, 5) };

        await Assert.ThrowsAsync<ElasticsearchClientException>(() => service.GetAllAsync(query, new RequestUser()));
    }
}
