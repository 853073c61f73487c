using System.Collections.Generic;

namespace GALREVAN.Framework.Common;

/// <summary>
/// One page of results with the totals of the whole search.
/// </summary>
public class Pagination<T>
{
    public IEnumerable<T> Content { get; set; }

    /// <summary>
    /// The 1-based number of this page.
    /// </summary>
    public int CurrentPage { get; set; }

    /// <summary>
    /// Entries on this page.
    /// </summary>
    public int NumberOfRecords { get; set; }

    public int PageSize { get; set; }

    public int TotalPages { get; set; }

    public long TotalRecords { get; set; }
}
