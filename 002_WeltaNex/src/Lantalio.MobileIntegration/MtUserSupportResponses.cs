using WebSite.WebAPI;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Response class for GetDataDetail
    /// </summary>
    public class GetDetailDataResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Returned detail object
        /// </summary>
        public DetailJSON DetailJson { get; set; }
    }

    /// <summary>
    /// Response class to email ticket
    /// </summary>
    public class TicketEmailResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Indicates email was sent or queued
        /// </summary>
        public bool MailSent { get; set; }
    }
}
