using System.Collections.Generic;
using BSDAL.entities;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Response class for Menu Items
    /// </summary>
    public class GetMenuItemsResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// List of menu items for authenticated token
        /// </summary>
        public List<eMenuTree> MenuItems { get; set; }
    }
}
