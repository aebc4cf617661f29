using WebSite.WebAPI;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Response class for Grid Rows
    /// </summary>
    public class GetGridListResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Grid rows returned from the database
        /// </summary>
        public GridResult GridResult { get; set; }
    }
}
