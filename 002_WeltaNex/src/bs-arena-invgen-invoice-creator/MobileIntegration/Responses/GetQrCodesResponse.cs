/*
 * Holds a response status alongside a list of QR code details.
 */
using System.Collections.Generic;
using BSDAL.MyTicket;

namespace Lantalio.MobileIntegration
{
    public class GetQrCodesResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Starts null, because nothing here creates the list.
        /// </summary>
        public List<QRCodeDetail> QrCodes { get; set; }
    }
}
