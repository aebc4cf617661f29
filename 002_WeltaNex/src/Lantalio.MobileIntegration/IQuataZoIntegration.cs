/*
 * Declares the token-based web service contract for apps identified by an appId, plus the integer
 * codes its responses can report. GetToken takes username, pass, appId and userType. The menu,
 * grid, detail, save, delete, lookup and ticket-email operations take an appId and a token instead
 * of credentials. The MTUser operations handle sign-up, resending or confirming an OTP, and
 * password reset by email, with no token. Each operation has its own response type.
 */
using BSDAL;
using BSDAL.entities;
using BSDAL.MyTicket;
using log4net;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using WebSite.WebAPI;

namespace Lantalio.MobileIntegration
{
    [ServiceContract]
    public interface IQuataZoIntegration
    {
        /// <summary>
        /// This is the only operation here that takes username and pass. The ones with no token
        /// parameter are the MTUser sign-up operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetTokenResponse GetToken(string username, string pass, string appId, string userType);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetMenuItemsWithToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetMenuItemsResponse GetMenuItemsWithToken(string appId, string token);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetGridFieldsWithToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetGridFieldsResponse GetGridFieldsWithToken(string appId, string token, int moduleId);

        /// <summary>
        /// Takes the same paging, sorting and filter parameters as GetGridList in the
        /// credential-based contract, but identifies the caller by appId and token.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetGridListWithToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetGridListResponse GetGridListWithToken(string appId, string token, int moduleId, int? numRows, int? page, string sortField, string sortOrder, bool isSearch, List<eModuleField> filterData);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetDetailDataWithToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetDetailDataResponse GetDetailDataWithToken(string appId, string token, int moduleId, int recordID);

        /// <summary>
        /// Because the body is wrapped by parameter name, the record id must be sent in a JSON
        /// member named rowID here, whereas GetDetailDataWithToken expects recordID.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "DeleteDataWithToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DeleteDataResponse DeleteDataWithToken(string appId, string token, int moduleId, int rowID);

        [OperationContract]
        [WebInvoke(UriTemplate = "SaveDataWithToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveDataResponse SaveDataWithToken(string appId, string token, int moduleId, NameValue[] formVars);

        /// <summary>
        /// The user arrives as one nested JSON object under the member "user", which is bound to
        /// MTUser.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "MTUserSignUp", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MTUserSignUpResponse MTUserSignUp(string appId, MTUser user);

        [OperationContract]
        [WebInvoke(UriTemplate = "MTUserValidationResendOTP", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MTUserValidationResendOTPResponse MTUserValidationResendOTP(string appId, string email, string password);

        [OperationContract]
        [WebInvoke(UriTemplate = "MTUserValidationConfirmOTP", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MTUserValidationConfirmOTPResponse MTUserValidationConfirmOTP(string appId, string email, string otpCode);

        /// <summary>
        /// Returns the same response type as MTUserValidationResendOTP, so a client can read both
        /// replies the same way.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "MTUserValidationResetPassword", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MTUserValidationResendOTPResponse MTUserValidationResetPassword(string appId, string email, string newPassword);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetLookupItemsByToken", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetLookupItemsByTokenResponse GetLookupItemsByToken(string appId, string token, string lookupTable);
        
        /// <summary>
        /// The three sets of purchase ids arrive as strings, not as JSON arrays.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "TicketEmailQR", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TicketEmailResponse TicketEmailQR(string appId, string token, string eventTicketPurchaseIds, string seasonTicketPurchaseIds, string ticketAdditionPurchasesIds);
    }

    /// <summary>
    /// Integer status codes grouped by range: 0 is success, 1 to 7 cover credential, token, appId,
    /// permission, user and lookup-table checks, 100 and 101 are failed saves and deletes, and 1000
    /// is the catch-all. Because these are const fields, their values are compiled into any
    /// assembly that reads them, so renumbering one requires rebuilding those assemblies.
    /// </summary>
    public static class ResponseCodeEnum
    {
        public const int Success = 0;
        public const int UserCredentialsValidationFailed = 1;
        public const int UserWasNotAuthorized = 2;
        public const int InvalidToken = 3;
        public const int InvalidAppId = 4;
        public const int MissingPermissions = 5;
        public const int UserWasNotFound = 6;
        public const int InvalidLookupTable = 7;
        public const int SaveDataFailed = 100;
        public const int DeleteFailed = 101;

        public const int UnknownError = 1000;
    }
}
