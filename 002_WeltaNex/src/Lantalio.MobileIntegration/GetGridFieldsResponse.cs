using Lantalio.MobileIntegration.objects;
using WebSite.WebAPI;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Response class for Grid Field Information
    /// </summary>
    public class GetGridFieldsResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// List of metadata for columns
        /// </summary>
        public GridJSON GridJson { get; set; }
    }
}
