using System;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Response class for Validating user and returning token
    /// </summary>
    public class GetTokenResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// User Token for further operations
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// Expiration date for the token
        /// </summary>
        public DateTime? TokenExpiration { get; set; }
        /// <summary>
        /// User Id of validated user
        /// </summary>
        public int UserId { get; set; }
    }
}
