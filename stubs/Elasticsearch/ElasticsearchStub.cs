// A stand-in for an Elasticsearch 7 server, holding only what this library calls: documents kept in
// memory per index, PUT /{index}/_doc/{id} to put one in, and POST /{indices}/_search with the bool,
// match, match_phrase_prefix and range queries, sort, from and size. Anything else answers 400.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Elasticsearch;

public class ElasticsearchStub : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, Dictionary<string, JsonElement>> _indices = new();

    public ElasticsearchStub(string prefix)
    {
        _listener.Prefixes.Add(prefix);
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        });
    }

    public void Dispose() => _listener.Close();

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(Uri.UnescapeDataString).ToArray();
        var body = new StreamReader(request.InputStream).ReadToEnd();
        var status = 200;
        object answer;
        try
        {
            if (request.HttpMethod == "GET" && path.Length == 0)
                answer = new { version = new { number = "7.17.5" }, tagline = "You Know, for Search" };
            else if (request.HttpMethod == "PUT" && path.Length == 3 && path[1] == "_doc")
                answer = Put(path[0], path[2], JsonDocument.Parse(body).RootElement.Clone());
            else if (request.HttpMethod == "POST" && path.Length == 2 && path[1] == "_search")
                answer = Search(path[0], JsonDocument.Parse(body).RootElement);
            else
                throw new NotSupportedException($"no handler for {request.HttpMethod} {request.Url.AbsolutePath}");
        }
        catch (Exception e)
        {
            status = 400;
            answer = new { error = new { type = "illegal_argument_exception", reason = e.Message }, status };
        }

        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.Headers["X-Elastic-Product"] = "Elasticsearch";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private object Put(string index, string id, JsonElement source)
    {
        lock (_indices)
        {
            if (!_indices.TryGetValue(index, out var documents))
                _indices[index] = documents = new Dictionary<string, JsonElement>();
            var result = documents.ContainsKey(id) ? "updated" : "created";
            documents[id] = source;
            return new { _index = index, _id = id, result };
        }
    }

    private object Search(string indices, JsonElement body)
    {
        var patterns = indices.Split(',')
            .Select(x => new Regex("^" + Regex.Escape(x).Replace("\\*", ".*") + "$")).ToList();
        List<(string Index, string Id, JsonElement Source)> documents;
        lock (_indices)
        {
            documents = _indices.Where(x => patterns.Any(p => p.IsMatch(x.Key)))
                .SelectMany(x => x.Value.Select(d => (x.Key, d.Key, d.Value))).ToList();
        }

        var hits = new List<(string Index, string Id, JsonElement Source, List<string> Names)>();
        foreach (var (index, id, source) in documents)
        {
            var names = new List<string>();
            if (!body.TryGetProperty("query", out var query) || Matches(query, id, source, names))
                hits.Add((index, id, source, names));
        }

        var comparer = Comparer<string>.Create(Compare);
        foreach (var field in Clauses(body, "sort").Reverse().Select(x => x.EnumerateObject().Single()))
        {
            hits = (field.Value.GetProperty("order").GetString() == "desc"
                ? hits.OrderByDescending(x => Value(x.Source, field.Name), comparer)
                : hits.OrderBy(x => Value(x.Source, field.Name), comparer)).ToList();
        }

        var from = body.TryGetProperty("from", out var f) ? f.GetInt32() : 0;
        var size = body.TryGetProperty("size", out var s) ? s.GetInt32() : 10;
        var page = hits.Skip(from).Take(size).Select(x => new Dictionary<string, object>
        {
            ["_index"] = x.Index, ["_id"] = x.Id, ["_source"] = x.Source, ["matched_queries"] = x.Names
        });

        return new
        {
            took = 1,
            timed_out = false,
            hits = new { total = new { value = hits.Count, relation = "eq" }, hits = page }
        };
    }

    private static bool Matches(JsonElement query, string id, JsonElement source, List<string> names)
    {
        var clause = query.EnumerateObject().Single();
        bool matches;
        JsonElement settings;
        if (clause.Name == "bool")
        {
            settings = clause.Value;
            var must = Clauses(settings, "must").Select(x => Matches(x, id, source, names)).ToList();
            var should = Clauses(settings, "should").Select(x => Matches(x, id, source, names)).ToList();
            matches = must.All(x => x) && (must.Count > 0 || should.Count == 0 || should.Any(x => x));
        }
        else
        {
            var field = clause.Value.EnumerateObject().Single();
            settings = field.Value;
            var value = field.Name == "_id" ? id : Value(source, field.Name);
            matches = clause.Name switch
            {
                "match" when settings.GetProperty("minimum_should_match").GetString() == "100%" =>
                    Tokens(settings.GetProperty("query").GetString()) is var words && words.Count > 0
                    && words.All(Tokens(value).Contains),
                "match_phrase_prefix" => PhrasePrefix(Tokens(value), Tokens(settings.GetProperty("query").GetString())),
                "range" when settings.GetProperty("format").GetString() == "yyyy-MM-dd" => InRange(value, settings),
                _ => throw new NotSupportedException($"unsupported query [{clause.Name}]")
            };
        }

        if (matches && settings.TryGetProperty("_name", out var name))
            names.Add(name.GetString());
        return matches;
    }

    private static IEnumerable<JsonElement> Clauses(JsonElement settings, string occur)
    {
        if (!settings.TryGetProperty(occur, out var clauses))
            return [];
        return clauses.ValueKind == JsonValueKind.Array ? clauses.EnumerateArray() : [clauses];
    }

    private static bool PhrasePrefix(List<string> words, List<string> phrase)
    {
        for (var i = 0; phrase.Count > 0 && i + phrase.Count <= words.Count; i++)
        {
            if (Enumerable.Range(0, phrase.Count - 1).All(j => words[i + j] == phrase[j])
                && words[i + phrase.Count - 1].StartsWith(phrase[^1]))
                return true;
        }

        return false;
    }

    private static bool InRange(string value, JsonElement settings)
    {
        var time = DateTimeOffset.TryParse(value, out var t) ? t.UtcDateTime : DateTime.MinValue;
        var day = (string bound) => DateTime.ParseExact(settings.GetProperty(bound).GetString(), "yyyy-MM-dd", null);
        return time >= day("gte") && time < day("lte").AddDays(1);
    }

    /// <summary>
    /// The value at a dotted path into the document as text, or null where there is none.
    /// </summary>
    private static string Value(JsonElement source, string path)
    {
        foreach (var part in path.Split('.'))
        {
            if (source.ValueKind != JsonValueKind.Object || !source.TryGetProperty(part, out source))
                return null;
        }

        return source.ValueKind == JsonValueKind.String ? source.GetString() : source.GetRawText();
    }

    private static List<string> Tokens(string text) =>
        text == null ? [] : Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}]+").Select(x => x.Value).ToList();

    private static int Compare(string a, string b)
    {
        if (DateTimeOffset.TryParse(a, out var x) && DateTimeOffset.TryParse(b, out var y))
            return x.CompareTo(y);
        return string.CompareOrdinal(a, b);
    }
}
