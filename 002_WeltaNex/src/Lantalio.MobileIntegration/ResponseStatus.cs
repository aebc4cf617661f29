namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Standard information about the operation
    /// </summary>
    public class ResponseStatus
    {
        /// <summary>
        /// Error Code. Standard Codes are
        ///-100	Session/Token Expired
        /// -101	Error invalid token
        /// -102	Operation not allowed
        /// -103	Unable to logoff
        /// -104	Authentication failed
        /// -105	Login Error retrieving token
        /// -106	Unable to retrieve menu
        /// -107	Operation not implemented
        /// -109	Unable to retrieve grid
        /// -110    Unable to retrieve lookup values
        /// -133	Error saving data
        /// -134	Error deleting data
        /// -135	Error retrieving detail
        /// -149	Error emailing ticket
        /// -150	Incomplete login
        /// -155	Unable to retrieve QR Code
        /// -160	Unable to validate OTP
        /// -161	Error resending OTP code
        /// -162	User sign up error
        /// -163	User Update error
        /// -164	Login Name already exists
        /// -165	Email Address already exists
        /// -166    Invalid Email Address on Signup
        /// -167    Unable to delete MT User
        /// </summary>
        public int ResponseCode { get; set; }
        /// <summary>
        /// Error message in case of exception
        /// </summary>
        public string ExceptionMessage { get; set; }
    }
}
