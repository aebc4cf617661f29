using System.Collections.Generic;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Response class for getting QR Code information for 2 factor
    /// authentication
    /// </summary>
    public class GetQRCodesResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Set of objects for displaying QR Codes. Objects are
        /// QRCode, Token
        /// </summary>
        public List<object> QRCodes { get; set; }
    }
}
