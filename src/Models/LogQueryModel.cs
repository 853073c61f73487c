using System;
using System.Collections.Generic;
using GALREVAN.Framework.Common;
using Serilog.Events;

namespace GALREVAN.Framework.Logging.Models;

/// <summary>
/// The optional filters of a log search and its page settings; a filter left null or empty is not
/// applied.
/// </summary>
public class LogQueryModel : QueryModel
{
    public Guid? ApplicationId { get; set; }

    /// <summary>
    /// Phrase prefix searched in the message.
    /// </summary>
    public string FullTextSearch { get; set; }

    /// <summary>
    /// Texts that the message must all contain.
    /// </summary>
    public List<string> ListTextSearch { get; set; }

    public LogEventLevel? Level { get; set; }

    public string UserId { get; set; }

    public string UserName { get; set; }

    public string ObjectId { get; set; }

    public string IpAddress { get; set; }

    public string UserAgent { get; set; }

    public string UserDevice { get; set; }

    public string UserType { get; set; }

    public string GroupType { get; set; }

    /// <summary>
    /// Object ids of which any one matches.
    /// </summary>
    public List<string> ObjectIds { get; set; }

    public string ObjectType { get; set; }

    public string Action { get; set; }

    public string Module { get; set; }

    /// <summary>
    /// The document id.
    /// </summary>
    public Guid? Id { get; set; }

    /// <summary>
    /// First day of the span, taken as a whole day.
    /// </summary>
    public DateTime DateFrom { get; set; }

    /// <summary>
    /// Last day of the span, taken as a whole day.
    /// </summary>
    public DateTime DateTo { get; set; }
}
