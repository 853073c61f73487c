/*
 * Maps the log event model onto the Elasticsearch field names NEST reads and writes, so stored
 * documents use the keys @timestamp, level and fields.
 */
using System;
using System.Collections.Generic;
using Nest;
using GALREVAN.Framework.Logging.Business;
using Serilog.Events;

namespace GALREVAN.Framework.Logging.Providers.ElasticSearch
{
    /// <summary>
    /// IdProperty makes NEST take Id as each document's _id, which the _id filter in the search
    /// service matches.
    /// </summary>
    [ElasticsearchType(RelationName = "LogEventDocument", IdProperty = "Id")]
    public class EsLogEventDocument : LogEventDocument
    {
        public override string Id { get; set; }
        
        [PropertyName("@timestamp")]
        public override DateTimeOffset Timestamp { get; set; }
        
        [PropertyName("level")]
        public override LogEventLevel Level { get; set; }
        
        /// <summary>
        /// Message and MessageTemplate carry no attribute, so NEST's default field naming applies
        /// to them.
        /// </summary>
        public override string MessageTemplate { get; set; }
        
        public override string Message { get; set; }
        
        [PropertyName("fields")]
        public override Dictionary<string,object> Fields { get; set; }
    }
}
