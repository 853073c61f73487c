namespace GALREVAN.Framework.ElasticSearch;

/// <summary>
/// Base class of the services that work on an Elasticsearch server.
/// </summary>
public abstract class ElasticSearchServiceBase
{
}
