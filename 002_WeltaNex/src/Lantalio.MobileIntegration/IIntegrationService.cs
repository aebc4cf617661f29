/*
 * Declares the JSON-over-HTTP web service contract through which a mobile client reads and edits
 * module data. Every operation is a POST whose body is one JSON object holding the parameters by
 * name. Every operation also carries email, username and pass, so each call brings its own
 * credentials instead of a session or token. The operations cover the menu, a module's grid
 * fields, its list and record details, and saving, deleting or attaching images and GPS data by
 * moduleId and recordId.
 */
using BSDAL;
using BSDAL.entities;
using Lantalio.MobileIntegration.objects;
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
    /// <summary>
    /// WCF exposes each OperationContract at the service's base address plus its UriTemplate, so
    /// GetGridList is reached by a POST to that address ending in GetGridList.
    /// </summary>
    [ServiceContract]
    public interface IIntegrationService
    {
        /// <summary>
        /// With WrappedRequest the JSON member names must match the parameter names, e.g.
        /// {"email":"...","username":"...","pass":"..."}, while the response body is sent
        /// unwrapped.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "LinkAccount", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceResponse LinkAccount(string email,string username, string pass);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetMenuItems", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<eMenuTree> GetMenuItems(string email, string username, string pass);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetGridFields", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GridJSON GetGridFields(string email,string username, string pass, int moduleId);

        /// <summary>
        /// numRows and page are nullable, so the client may send null for them, while sortField,
        /// sortOrder, isSearch and filterData travel as separate members of the same body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetGridList", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GridResult GetGridList(string email,string username, string pass, int moduleId, int? numRows, int? page, string sortField, string sortOrder, bool isSearch, List<eModuleField> filterData);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetDetailData", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DetailJSON GetDetailData(string email, string username, string pass, int moduleId, int recordId);

        [OperationContract]
        [WebInvoke(UriTemplate = "DeleteData", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceResponse DeleteData(string email, string username, string pass, int moduleId, int recordId);

        /// <summary>
        /// formVars carries the record's field values as name/value pairs rather than as a typed
        /// object, so one operation signature serves every moduleId.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "SaveData", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceResponse SaveData(string email, string username, string pass, int moduleId, NameValue[] formVars);

        /// <summary>
        /// The image travels as a plain string member of the JSON body together with its file type,
        /// and appendFile is passed as a separate flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "SaveImage", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceResponse SaveImage(string email, string username, string pass, int moduleId, int recordId, string fieldName, string imageContent, string imageFileType, bool appendFile);

        /// <summary>
        /// processedOn is sent as text with processedOnFormat next to it, rather than as a JSON
        /// date value.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "SaveGPSData", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceResponse SaveGPSData(string email, string username, string pass, int moduleId, int recordId, string prefix, decimal latitude, decimal longitude, string processedOn, string processedOnFormat);

        [OperationContract]
        [WebInvoke(UriTemplate = "SendEmail", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceResponse SendEmail(string email, string username, string pass, string subject, string body);
    }
}
