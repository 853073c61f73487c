// Starts the stand-in Elasticsearch 7 server of ElasticsearchStub on the given prefix.
using System;
using System.Threading;
using Elasticsearch;

var prefix = args.Length > 0 ? args[0] : "http://localhost:9200/";
using var server = new ElasticsearchStub(prefix);
server.Start();
Console.WriteLine($"Elasticsearch stand-in listening on {prefix}");
Thread.Sleep(Timeout.Infinite);
