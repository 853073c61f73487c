using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Elasticsearch;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Logging.Business;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.Framework.Logging.Tests;

/// <summary>
/// Starts the Elasticsearch stand-in on a free loopback port and puts in five log entries, numbered
/// 1 to 5 from the oldest, in the shape that Serilog's Elasticsearch sink writes.
/// </summary>
public sealed class LogSearchFixture : IDisposable
{
    public const string ApplicationA = "0f8fad5b-d9cb-469f-a165-70867728950e";

    private static readonly string[] Entries =
    [
        """{"@timestamp":"2022-12-20T08:00:00+00:00","level":"Information","message":"User alice signed in","fields":{"applicationId":"0f8fad5b-d9cb-469f-a165-70867728950e","userId":"u1","objectId":"o1"}}""",
        """{"@timestamp":"2023-01-10T09:00:00+00:00","level":"Error","message":"Payment failed for invoice 42","fields":{"applicationId":"0f8fad5b-d9cb-469f-a165-70867728950e","userId":"u2","objectId":"o2"}}""",
        """{"@timestamp":"2023-03-04T10:00:00+00:00","level":"Warning","message":"Disk space low","fields":{"userId":"u1"}}""",
        """{"@timestamp":"2023-03-05T11:00:00+00:00","id":"00000000-0000-0000-0000-000000000004","level":"Error","message":"Payment retry failed","fields":{"applicationId":"0f8fad5b-d9cb-469f-a165-70867728950e","userId":"u1","objectId":"o3"}}""",
        """{"@timestamp":"2023-03-05T23:30:00+00:00","level":"Information","message":"User bob signed out","fields":{"userId":"u2","objectId":"o1"}}"""
    ];

    private readonly ElasticsearchStub _server;

    public LogSearchFixture()
    {
        Uri = $"http://localhost:{FreePort()}";
        _server = new ElasticsearchStub(Uri + "/");
        _server.Start();
        using var http = new HttpClient();
        for (var i = 0; i < Entries.Length; i++)
        {
            var day = JsonDocument.Parse(Entries[i]).RootElement.GetProperty("@timestamp").GetDateTimeOffset();
            var content = new StringContent(Entries[i], Encoding.UTF8, "application/json");
            http.PutAsync($"{Uri}/logs-{day:yyyy.MM.dd}/_doc/{Id(i + 1)}", content).Result.EnsureSuccessStatusCode();
        }
    }

    public string Uri { get; }

    /// <summary>
    /// The document id of entry n.
    /// </summary>
    public static Guid Id(int n) => new($"00000000-0000-0000-0000-{n:D12}");

    /// <summary>
    /// The settings that the service reads, as the example's appsettings.json holds them.
    /// </summary>
    public static IConfiguration Settings(string uri) => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Logging:ElasticConfiguration:Uri"] = uri,
            ["Logging:ElasticConfiguration:IndexPrefix"] = "logs"
        })
        .Build();

    /// <summary>
    /// The numbers of the entries on a page, in their order, such as "4,2".
    /// </summary>
    public static string Numbers(Pagination<LogEventDocument> page) => string.Join(",",
        page.Content.Select(x => 1 + Array.FindIndex(Entries, e => e.Contains($"\"message\":\"{x.Message}\""))));

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => _server.Dispose();
}
