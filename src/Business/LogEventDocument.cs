using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Nest;
using Serilog.Events;

namespace GALREVAN.Framework.Logging.Business;

/// <summary>
/// Stored shape of one log entry in the search index; NEST maps each property to a document field
/// by name.
/// </summary>
public class LogEventDocument
{
    public virtual string Id { get; set; }

    /// <summary>
    /// Timestamp of the event
    /// </summary>
    [PropertyName ("@timestamp")]
    public virtual DateTimeOffset Timestamp { get; set; }

    /// <summary>
    /// The level of the event
    /// </summary>
    public virtual LogEventLevel Level { get; set; }

    /// <summary>
    /// Rendered message
    /// </summary>
    public virtual string Message { get; set; }

    /// <summary>
    /// Message template
    /// </summary>
    public virtual string MessageTemplate { get; set; }

    /// <summary>
    /// Extra event properties keyed by name; values stay untyped objects, so readers must check
    /// their types.
    /// </summary>
    public virtual Dictionary<string, object> Fields { get; set; }
}
