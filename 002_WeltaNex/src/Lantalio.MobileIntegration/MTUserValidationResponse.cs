namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Response for confirming a user OTP
    /// </summary>
    public class MTUserValidationConfirmOTPResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Response for resending user validation OTP
    /// </summary>
    public class MTUserValidationResendOTPResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// User Id of the user being validated
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// OTP code for throw away testing
        /// </summary>
        public string OTPCode { get; set; }
    }

    /// <summary>
    /// Response for creating a mtuser
    /// </summary>
    public class MTUserSignUpResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// User Id of the new user
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// OTP code on new user account for throwaway purposes
        /// </summary>
        public string OTPCode { get; set; }
    }

    /// <summary>
    /// Response for updating a mtuser
    /// </summary>
    public class MTUserUpdateResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// User Id of the updated user
        /// </summary>
        public int UserId { get; set; }
    }

    /// <summary>
    /// Response for field Save event
    /// </summary>
    public class SaveDataResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Record Id from save operation
        /// </summary>
        public int RecordId { get; set; }
    }

    /// <summary>
    /// Response for Field Delete event
    /// </summary>
    public class DeleteDataResponse
    {
        /// <summary>
        /// Standard information about the operation
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }
}
