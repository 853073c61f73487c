/*
 * Declares an asynchronous contract that filters log event documents by a query model and returns
 * them paged for a requesting user.
 */
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging.Models;

namespace GALREVAN.Framework.Logging.Business;

public interface ILogSearchService
{
    Task<Pagination<LogEventDocument>> FilterAsync(LogQueryModel model, RequestUser actor);
}
