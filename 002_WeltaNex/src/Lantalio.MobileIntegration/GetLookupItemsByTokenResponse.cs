using System.Collections.Generic;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Get best match grid rows for a lookup indexer
    /// </summary>
    public class GetLookupItemsByTokenResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Column metadata
        /// </summary>
        public List<string> Columns { get; set; }
        /// <summary>
        /// Best match row data
        /// </summary>
        public List<List<object>> DataRows { get; set; }
    }
}
