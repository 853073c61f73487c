namespace GALREVAN.Framework.Common;

/// <summary>
/// The page settings that a query carries.
/// </summary>
public class QueryModel
{
    /// <summary>
    /// The 1-based number of the page asked for.
    /// </summary>
    public int CurrentPage { get; set; } = 1;

    public int PageSize { get; set; } = 10;
}
