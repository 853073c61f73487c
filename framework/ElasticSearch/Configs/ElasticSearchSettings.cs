namespace GALREVAN.Framework.ElasticSearch.Configs;

/// <summary>
/// Where the Elasticsearch server is.
/// </summary>
public class ElasticSearchSettings
{
    public string ElasticSearchUrl { get; set; }
}
