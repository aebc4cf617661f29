/*
 * Serves a mobile client with menus, grid definitions and rows, record details, deletes, saves,
 * GPS stamps, images and support mail. Every public method takes an email, username and password
 * and does its module work only after hlLoggedUser.AuthorizeUserForService returns a user. Most
 * methods then load the module by ID for that user and treat it as valid when ModuleTable is
 * non-empty, before handing off to hlDAL. SaveData merges the posted name/value pairs into the
 * module's mobile fields, computes time formulas and validates, then inserts or updates depending
 * on the posted ID and the module's AccessLevel. SaveGPSData and SaveImage write straight to the
 * customer's database; SaveImage first saves the decoded picture to disk through StoreImage.
 * Failures are logged and returned as ServiceResponse messages, null or empty results.
 */
using BSDAL;
using BSDAL.common;
using BSDAL.entities;
using Flee.PublicTypes;
using Lantalio.MobileIntegration.objects;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using WebSite;
using WebSite.WebAPI;

namespace Lantalio.MobileIntegration
{
    /// <summary>
    /// Holds no fields, so each call stands alone and must carry the credentials again; nothing set
    /// up by one call is reused by the next.
    /// </summary>
    public class IntegrationService : IIntegrationService
    {
        /// <summary>
        /// Only checks the credentials. Processed is true when authorization yields a user and no
        /// other work is done.
        /// </summary>
        public ServiceResponse LinkAccount(string email, string username, string pass)
        {
            // Blank input gets the same message as a failed authorization, so the caller cannot
            // tell the two apart; this check runs before logging is configured, so these calls are
            // not logged.
            if(string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(pass))
            {
                return new ServiceResponse { ErrorMessage = "User was not authorized.", Processed = false };
            }
            
            // Loads the log4net configuration from the application config on every call, before
            // the logger is taken, so logging works whichever method is reached first.
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Log.InfoFormat("LinkAccount. Email: {0}, username: {1}", email, username);

            try
            {
                hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
                if (U == null)
                {
                    return new ServiceResponse { ErrorMessage = "User was not authorized.", Processed = false };
                }
                return new ServiceResponse { Processed = true };
            }
            catch (Exception ex)
            {
                // An exception thrown during authorization is logged with its stack and mapped to
                // a generic failure message.
                Log.Fatal(ex.Message, ex);
                return new ServiceResponse { ErrorMessage = "Link account failed.", Processed = false };
            }
        }
        
        /// <summary>
        /// Returns null both for failed authorization and for any exception, so a null result alone
        /// does not say which happened.
        /// </summary>
        public List<eMenuTree> GetMenuItems(string email, string username, string pass)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
                if (U == null)
                {
                    return null;
                }
                Log.Info(string.Format("User: {0}, {1}", U.UserID, U.UserName));
                // Loads the user's menu list from the database picked by ConStringBSForUser;
                // sub-items are filled in a second step.
                List<eMenuTree> items = new eMenuTree().GetMOBList(new hlDAL().ConStringBSForUser(U), U.UserID);
                // Only top-level items the user can reach (AccessLevel above 0) get their
                // sub-menus loaded; other items keep whatever GetMOBList set.
                foreach (eMenuTree mt in items.Where(item => item.AccessLevel > 0 && item.IsTopMenu))
                {
                    // One query per qualifying top item, each through a new hlDAL and a freshly
                    // resolved connection string.
                    mt.SubMenuItems = new eMenu().GetMOBSubmenuItems(new hlDAL().ConStringBSForUser(U), U.UserID, mt.ID);
                }
                return items;

            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Builds the column layout for the mobile grid: colNames and colModel are filled in the
        /// same loop, so entry i of one describes the same field as entry i of the other.
        /// </summary>
        public GridJSON GetGridFields(string email, string username, string pass, int moduleId)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            try
            {
                hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
                if (U == null)
                {
                    return null;
                }

                Log.Info("User logged in.");

                try
                {
                    // Starts with empty lists and templateID -1, so a module without a table still
                    // returns non-null collections and -1 means no template.
                    GridJSON G = new GridJSON { fields = new List<eModuleFieldFilter>(), colNames = new List<string>(), colModel = new List<colModel>(), templateID = -1 };
                    eModule M = new hlDAL().GetModuleByID(new hlDAL().ConStringBSForUser(U), moduleId, U.UserID);
                    Log.Info("Module loaded");
                    // Grid columns are only built for a module with a table; otherwise the
                    // response can only carry a template ID.
                    if (M != null && M.ModuleTable != null && M.ModuleTable.Length > 0)
                    {
                        G.fields = new hlDAL().GetModuleFilterFields(new hlDAL().ConStringBSForUser(U), U, M);
                        G.gridRowNum = M.GridRowNum;
                        G.defaultSortColumn = M.DefaultSortColumn;
                        G.defaultSortOrder = M.DefaultSortOrder;

                        //Get grid
                        List<eModuleField> MF = new List<eModuleField>();
                        // Field order from GetModuleMOBGridFields becomes column order in both
                        // lists.
                        MF.AddRange(new hlDAL().GetModuleMOBGridFields(new hlDAL().ConStringBSForUser(U), U.UserID, M.ID));
                        foreach (eModuleField mf in MF)
                        {
                            //col names
                            G.colNames.Add(mf.FieldHeaderText);
                            // Checkbox fields get the "checkbox" formatter; every other field type
                            // gets the same column settings without a formatter. Columns are never
                            // resizable here.
                            if (mf.FieldType == "checkbox")
                            {
                                G.colModel.Add(new colModel { name = mf.GetFieldName(), index = mf.GetFieldName(), hidden = mf.IsGridHidden, width = mf.GetWidth(), resizable = false, sortable = mf.IsSortAvailable, formatter = "checkbox" });
                            }
                            else
                            {
                                G.colModel.Add(new colModel { name = mf.GetFieldName(), index = mf.GetFieldName(), hidden = mf.IsGridHidden, width = mf.GetWidth(), resizable = false, sortable = mf.IsSortAvailable });
                            }
                        }
                    }
                    else
                    {
                        // Only a positive TemplateID is copied, so a null or zero template leaves
                        // templateID at -1.
                        if (M.TemplateID.HasValue)
                        {
                            if (M.TemplateID.Value > 0)
                            {
                                G.templateID = M.TemplateID.Value;
                            }
                        }
                    }

                    return G;
                }
                catch (Exception ex)
                {
                    // Errors while building the grid are logged and turn into a null result, the
                    // same as a failed authorization.
                    Log.Fatal(ex.Message, ex);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Authorization runs outside the try block here, unlike GetGridFields, so an exception
        /// from it reaches the caller instead of being logged.
        /// </summary>
        public GridResult GetGridList(string email, string username, string pass, int moduleId, int? numRows, int? page, string sortField, string sortOrder, bool isSearch, List<eModuleField> filterData)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            
            hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
            if (U == null)
            {
                // A failed authorization and an invalid module both end in default(GridResult).
                return default(GridResult);
            }

            try
            {
                eModule M = new hlDAL().GetModuleByID(new hlDAL().ConStringBSForUser(U), moduleId, U.UserID);
                // Logs the module name before the validity check below.
                Log.InfoFormat("Loaded module: {0}", M.Module);
                if (M != null && M.ModuleTable != null && M.ModuleTable.Length > 0)
                {
                    // Paging, sorting and the filter field values are passed as received to
                    // LoadMOBData, which builds the result for this module and user.
                    return new hlDAL().LoadMOBData(numRows, page, sortField, sortOrder, filterData, M, U);
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetGridList failed.", ex);
            }

            return default(GridResult);
        }
        
        /// <summary>
        /// Never returns null: failed authorization, an invalid module and exceptions all yield a
        /// DetailJSON, possibly empty.
        /// </summary>
        public DetailJSON GetDetailData(string email, string username, string pass, int moduleId, int recordId)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
            if (U == null)
            {
                return new DetailJSON();
            }

            DetailJSON D = new DetailJSON();

            try
            {
                eModule M = new hlDAL().GetModuleByID(new hlDAL().ConStringBSForUser(U), moduleId, U.UserID);

                if (M != null && M.ModuleTable != null && M.ModuleTable.Length > 0)
                {
                    D.ID = recordId;
                    D.moduleID = M.ID;
                    // A module without a template reports -1, the same convention GetGridFields
                    // uses.
                    D.templateID = M.TemplateID.HasValue ? M.TemplateID.Value : -1;
                    Log.Info("Loading module fields");
                    // The trailing 1 is passed as-is to GetModuleMOBDetailFields together with the
                    // module ID.
                    List<eModuleField> MFs = new hlDAL().GetModuleMOBDetailFields(new hlDAL().ConStringBSForUser(U), U.UserID, M.ID, 1);
                    Log.InfoFormat("{0} module fields loaded", MFs.Count);
                    string tabWizardRecord = string.Empty;
                    // LoadDataByID gets the field list by ref and loads the record's values for
                    // recordId into it.
                    new hlDAL().LoadDataByID(recordId, U, M, ref MFs, ref tabWizardRecord, false);

                    // Field values are returned only when AccessLevel is above 1; at lower levels
                    // the response carries IDs and template but no fields.
                    if (M.AccessLevel > 1)
                    {
                        D.fields = MFs;
                    }

                    MFs = null;

                    M = null;
                }
                else
                {
                    // Localized text with an English fallback, sent as HTMLResponse so the client
                    // can show it directly.
                    D.HTMLResponse = hlLocalization.GetText("field_invalid_module", "Invalid module. Please contact support.");
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("GetDetailData failed. " + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : ""), ex);
            }
            // The user object is disposed after the try block, so this runs for both success and
            // caught exceptions, but not for the early return on failed authorization.
            U.Dispose();
            Log = null;
            return D;
        }
        
        /// <summary>
        /// Deletes one record and returns the database error text, turning foreign-key conflicts
        /// into a readable sentence.
        /// </summary>
        public ServiceResponse DeleteData(string email, string username, string pass, int moduleId, int recordId)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
            if (U == null)
            {
                return new ServiceResponse { ErrorMessage = "User was not authorized." };
            }

            // The module is loaded before the try block, so the catch below can put its
            // Description into the message.
            eModule M = new hlDAL().GetModuleByID(new hlDAL().ConStringBSForUser(U), moduleId, U.UserID);

            try
            {
                List<string> errorMessages = new List<string>();
                if (M != null && M.ModuleTable != null && M.ModuleTable.Length > 0)
                {
                    DBResponse dbr = new hlDAL().DeleteRow(M, U, recordId);

                    if (!dbr.Processed)
                    {
                        // Reference conflicts are reworded with the table name taken from the
                        // message: for text like table "dbo.c_Invoice", column..., the part after
                        // "dbo." is cut at the next double quote, giving c_Invoice, and removing
                        // "c_" leaves Invoice.
                        if (dbr.ErrorMessage.Contains("REFERENCE constraint"))
                        {
                            string tableName = dbr.ErrorMessage.Substring(dbr.ErrorMessage.IndexOf("dbo.") + 4);
                            // Replace removes every "c_" in the name, not only a leading one.
                            tableName = tableName.Substring(0, tableName.IndexOf("\"")).Replace("c_", "");
                            errorMessages.Add(string.Format("Object cannot be deleted because it has associated data in {0}. The statement has been terminated.", tableName));
                        }
                        else
                        {
                            errorMessages.Add(dbr.ErrorMessage);
                        }
                    }

                    // Messages are joined with "<br />" for HTML display; on success the list is
                    // empty and ErrorMessage is an empty string.
                    return new ServiceResponse { Processed = dbr.Processed, ErrorMessage = string.Join("<br />", errorMessages.ToArray()) };
                }

                return new ServiceResponse { Processed = false, ErrorMessage = hlLocalization.GetText("field_invalid_module", "Invalid module. Please contact support.") };
            }
            catch (Exception)
            {
                // Any exception during the delete, including one while parsing the message, ends
                // here with the module's description.
                return new ServiceResponse { Processed = false, ErrorMessage = "Delete data failed for " + M.Description + " module." };
            }
        }
        
        /// <summary>
        /// Mails the caller's subject and body to fixed support recipients once the credentials
        /// check out; no module is involved.
        /// </summary>
        public ServiceResponse SendEmail(string email, string username, string pass, string subject, string body)
        {
            hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
            if (U == null)
            {
                return new ServiceResponse { ErrorMessage = "User was not authorized." };
            }

            try
            {
                MailMessage m = new MailMessage();
                m.To.Add("support1@company.example");
                m.To.Add("support2@company.example");
                m.To.Add("support3@company.example");
                // The sender shows the display name "MOB error log".
                m.From = new MailAddress("alerts@company.example", "MOB error log");
                m.Subject = subject;
                m.Body = body;
                // The parameterless SmtpClient takes host and port from the application's mail
                // settings in config.
                SmtpClient sc = new SmtpClient();
                sc.Send(m);
            }
            catch (Exception ex)
            {
                // The exception text goes back to the client unchanged.
                return new ServiceResponse { ErrorMessage = ex.Message };
            }
            
            return new ServiceResponse { Processed = true };
        }

        /// <summary>
        /// Saves one record from posted name/value pairs. A posted ID other than "-1" means update;
        /// otherwise insert. Only fields editable on mobile (plus ID) and present in the post are
        /// validated and written.
        /// </summary>
        public ServiceResponse SaveData(string email, string username, string pass, int moduleId, NameValue[] formVars)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // Logs every posted name and value as JSON before authorization.
            Log.Info(string.Format("email: {0}, username: {1}, Module ID: {2}, Vars: {3}", email, username, moduleId, JsonConvert.SerializeObject(formVars, new KeyValuePairConverter())));

            hlLoggedUserBase U = hlLoggedUser.AuthorizeUserForService(email, username, pass);
            if (U == null)
            {
                return new ServiceResponse { ErrorMessage = "User was not authorized." };
            }

            // Loaded outside the try, so failures here reach the caller.
            eModule M = new hlDAL().GetModuleByID(new hlDAL().ConStringBSForUser(U), moduleId, U.UserID);

            try
            {
                // A new record with no ID yet is assumed until an ID field other than "-1" is
                // seen.
                bool isNewRecord = true;
                int recordID = -1;
                List<string> errorMessages = new List<string>();
                if (M != null && M.ModuleTable != null && M.ModuleTable.Length > 0)
                {
                    Log.Info("SaveData - module table loaded");

                    try
                    {
                        // A first pass sets isNewRecord before any fields are loaded, so the log
                        // line below can report an existing row.
                        foreach (NameValue nv in formVars)
                        {
                            if (nv.name.Equals("ID") && nv.value != "-1")
                            {
                                isNewRecord = false;
                            }
                        }

                        if (!isNewRecord)
                        {
                            Log.Info("SaveData - Existing row");
                        }
                        // Loads the module's detail fields; the filter on the next line keeps
                        // EditMOB fields and the ID field in any case.
                        List<eModuleField> MFs = new hlDAL().GetModuleMOBDetailFields(new hlDAL().ConStringBSForUser(U), U.UserID, M.ID, 1);
                        //filter out only fields in mobile, other fields wont be allowed due validation issues
                        MFs = MFs.FindAll(mf => mf.EditMOB || mf.FieldName.ToUpper() == "ID");
                        Log.InfoFormat("SaveData - num of module fields loaded: {0}", MFs.Count);
                        //set values from post data
                        foreach (NameValue nv in formVars)
                        {
                            // Names starting with "__" are skipped entirely, both for value
                            // assignment and for ID parsing.
                            if (!nv.name.StartsWith("__"))
                            {
                                // Matching is by exact, case-sensitive field name; posted names
                                // with no matching field are ignored.
                                eModuleField fieldToFind = MFs.Find(fieldToFind => fieldToFind.FieldName.Equals(nv.name));
                                if (fieldToFind != null)
                                {
                                    fieldToFind.DetailValue = nv.value;
                                }

                                if (nv.name.Equals("ID") && nv.value != "-1")
                                {
                                    isNewRecord = false;
                                    // An ID that is not an integer adds an error; TryParse then
                                    // leaves recordID at 0.
                                    if (!int.TryParse(nv.value, out recordID))
                                    {
                                        errorMessages.Add(hlLocalization.GetText("field_invalid_recordid", "Invalid record ID was posted to service."));
                                    }
                                }
                            }
                        }

                        //remove all fields what are not posted from client.
                        //it mean whether they are not present in current tab.
                        //or for some reason they are not present in the post data from client.
                        foreach (eModuleField mf in MFs.Where(x => !(from y in formVars select y.name).ToList().Contains(x.FieldName)).ToList())
                        {
                            //always validate ID field, it is present in every call of the client
                            if (!mf.FieldName.Equals("ID", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Removing is allowed here because the loop enumerates a ToList
                                // snapshot, not MFs itself. ID is matched case-insensitively, so
                                // it is kept even if not posted.
                                MFs.Remove(mf); // OK. not present should be deleted
                            }
                        }

                        //validate
                        foreach (eModuleField mf in MFs)
                        {
                            // ID is never computed or validated; this comparison is
                            // case-sensitive.
                            if (!mf.FieldName.Equals("ID"))
                            {
                                //calculate fields
                                if (mf.ExpressionFormula.Length > 0)
                                {
                                    //calculate times
                                    if (mf.DatabaseDataType == "time")
                                    {
                                        // A time formula has the form format#field1;field2. For
                                        // example "{1} - {0}#Start;End" gives the field names
                                        // Start and End and the expression "End - Start" after
                                        // string.Format.
                                        string[] expression = mf.ExpressionFormula.Split('#');
                                        string[] expressionFields = expression[1].Split(';');
                                        Flee.PublicTypes.ExpressionContext context = new Flee.PublicTypes.ExpressionContext();
                                        // Flee compiles in memory instead of emitting to an
                                        // assembly; importing Math lets formulas call its methods
                                        // directly.
                                        context.Options.EmitToAssembly = false;
                                        context.Imports.AddType(typeof(Math));

                                        // Both source fields must be in MFs, that is posted and
                                        // editable, or Find returns null and the save fails in the
                                        // catch below.
                                        DateTime start = DateTime.Parse(MFs.Find(sfield => sfield.FieldName.Equals(expressionFields[0])).DetailValue);
                                        DateTime end = DateTime.Parse(MFs.Find(sfield => sfield.FieldName.Equals(expressionFields[1])).DetailValue);
                                        //end time before start time means it is on the next day
                                        if (start > end)
                                        {
                                            // Example: start 22:00 and end 06:00 moves end to
                                            // 06:00 the next day, so "End - Start" gives 8 hours
                                            // instead of -16.
                                            end = end.AddDays(1);
                                        }

                                        // Variables are named after the fields, which is what the
                                        // formatted expression refers to.
                                        context.Variables.Add(expressionFields[0], start);
                                        context.Variables.Add(expressionFields[1], end);

                                        IDynamicExpression e = context.CompileDynamic(string.Format(expression[0], expressionFields));
                                        // The value is stored as the result's ToString, for a
                                        // TimeSpan such as "08:00:00", and is then checked by the
                                        // rules below like any posted value.
                                        mf.DetailValue = e.Evaluate().ToString();
                                    }
                                }

                                //validate page
                                if (mf.IsRequired && !mf.HasValue())
                                {
                                    // A missing required value skips the length and uniqueness
                                    // checks for that field.
                                    errorMessages.Add(string.Format(hlLocalization.GetText("field_required_missing", "{0} is required."), mf.FieldHeaderText));
                                }
                                else
                                {
                                    if (mf.HasValue())
                                    {
                                        if (mf.MaxLength.HasValue)
                                        {
                                            // A value longer than MaxLength adds an error, and
                                            // continue skips the uniqueness check for this field.
                                            if (mf.MaxLength.Value < mf.DetailValue.Length)
                                            {
                                                errorMessages.Add(string.Format(hlLocalization.GetText("field_maxlength_over", "Max length of {0} is {1}."), mf.FieldHeaderText, mf.MaxLength));
                                                continue;
                                            }
                                        }
                                    }

                                    // The uniqueness query gets isNewRecord and recordID along
                                    // with the field and module.
                                    if (mf.HasValue() && mf.IsUnique && new hlDAL().CheckUniqueValueIsUsed(M, mf, isNewRecord, recordID))
                                    {
                                        errorMessages.Add(string.Format(hlLocalization.GetText("field_uniquevalue_used", "`{0}` value is already used for {1}."), mf.DetailValue, mf.FieldHeaderText));
                                    }
                                }
                            }
                        }

                        // Starts unprocessed, so an attempt blocked by validation or permissions
                        // is never reported as saved.
                        DBResponse dbr = new DBResponse { Processed = false };
                        //a record that is not valid is not written
                        bool isValid = errorMessages.Count == 0;

                        // Insert needs a valid record and AccessLevel above 1; update (the next
                        // branch) needs AccessLevel above 2. A new record with level 2 or more
                        // always takes the insert branch.
                        if (isValid && isNewRecord && M.AccessLevel > 1)
                        {
                            Log.InfoFormat("Insert row, data: {0}", JsonConvert.SerializeObject(MFs));
                            dbr = new hlDAL().CreateRow(U, M, MFs);
                            if (dbr.Processed)
                            {
                                // The new ID is kept so the response can return it.
                                recordID = dbr.NewID;
                            }
                        }
                        else if (isValid && M.AccessLevel > 2)
                        {
                            Log.InfoFormat("Update row, data: {0}", JsonConvert.SerializeObject(MFs));
                            dbr = new hlDAL().UpdateRow(U, M, MFs);
                        }
                        else if ((isNewRecord && M.AccessLevel < 2) || (!isNewRecord && M.AccessLevel < 3))
                        {
                            errorMessages.Add(hlLocalization.GetText("module_accesslevel_tolow", "This action require higher permissions!"));
                        }

                        // Adds the database error after a failed CreateRow or UpdateRow; it also
                        // runs in the permission case, where dbr is still the unprocessed default.
                        if (isValid && !dbr.Processed)
                        {
                            errorMessages.Add(dbr.ErrorMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception during merge, formula or write becomes one more message, so
                        // the client still gets a normal response.
                        Log.Fatal(ex.Message, ex);
                        errorMessages.Add(ex.Message);
                    }

                    if (errorMessages != null && errorMessages.Count > 0)
                    {
                        // All collected messages are logged together as JSON before the response
                        // is built.
                        Log.FatalFormat("SaveData - {0}", JsonConvert.SerializeObject(errorMessages), errorMessages);
                    }


                    if (errorMessages.Count > 0)
                    {
                        return new ServiceResponse { Processed = false, ErrorMessage = string.Join("<br />", errorMessages.ToArray()) };
                    }
                    else
                    {
                        // RecordId is the new ID after an insert or the posted ID after an update.
                        return new ServiceResponse { Processed = true, RecordId = recordID };
                    }
                }

                // Reached only when the module has no table.
                return new ServiceResponse { Processed = false, ErrorMessage = hlLocalization.GetText("field_invalid_module", "Invalid module. Please contact support.") };
            }
            catch (Exception ex)
            {
                Log.Fatal("SaveData failed. " + ex.Message, ex);
                return new ServiceResponse { Processed = false, ErrorMessage = "Save data failed." };
            }
        }
        
        /// <summary>
        /// Writes latitude, longitude and a timestamp into three columns of one c_Job row in the
        /// customer's database, named by the prefix.
        /// </summary>
        public ServiceResponse SaveGPSData(string email, string username, string pass, int moduleId, int recordId, string prefix, decimal latitude, decimal longitude, string processedOn, string processedOnFormat)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            hlLoggedUserBase user = hlLoggedUser.AuthorizeUserForService(email, username, pass);
            if (user == null)
            {
                return new ServiceResponse { ErrorMessage = "User was not authorized." };
            }

            eModule module = new hlDAL().GetModuleByID(new hlDAL().ConStringBSForUser(user), moduleId, user.UserID);

            try
            {
                Log.Info(string.Format("Latitude: {0}, Longitude: {1}, Processed On: {2}, Processed On Format: {3}", latitude, longitude, processedOn, processedOnFormat));

                // A null module or a blank table name both count as invalid.
                if (string.IsNullOrWhiteSpace(module?.ModuleTable))
                {
                    return new ServiceResponse { ErrorMessage = "Invalid module." };
                }

                bs_BaseEntities Bentities = new bs_BaseEntities();
                // The customer row from the base database supplies the database name used in the
                // SQL below.
                tblBSCustomer tblC = Bentities.tblBSCustomers.Where(tbl => tbl.ID == user.CustomerID).FirstOrDefault();
                if (tblC == null)
                {
                    return new ServiceResponse { ErrorMessage = "Customer was not authorized", Processed = false };
                }

                DateTime processedOnParsed;
                
                // Parsed with the caller's own format and the invariant culture; text that does
                // not match that format exactly gets the invalid date message.
                if (DateTime.TryParseExact(processedOn, processedOnFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out processedOnParsed))
                {
                    // Only letters and digits of the prefix are kept, e.g. "start-1" becomes
                    // "start1", giving the columns start1_Latitude, start1_Longitude and
                    // start1_DateTime.
                    string columnPrefix = new string(prefix.Where(char.IsLetterOrDigit).ToArray());
                    // {0} to {3} are not string.Format slots: ExecuteSqlCommand sends them as
                    // parameters, in the order recordId, latitude, longitude, date.
                    string sql = "UPDATE " + tblC.DBName + ".dbo.c_Job SET " + columnPrefix + "_Latitude = {1}, " + columnPrefix + "_Longitude = {2}, " + columnPrefix + "_DateTime = {3} WHERE ID = {0}";

                    // The date is sent as invariant "yyyy-MM-dd HH:mm:ss" text, so the result does
                    // not depend on server culture.
                    Bentities.Database.ExecuteSqlCommand(sql, recordId, latitude, longitude, processedOnParsed.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));

                    return new ServiceResponse { Processed = true };
                }

                return new ServiceResponse { ErrorMessage = "Invalid date value", Processed = false };
            }
            catch (Exception)
            {
                // Also covers a null prefix, which throws before the SQL is built.
                return new ServiceResponse { Processed = false, ErrorMessage = string.Format("SaveGPSData failed for {0} module, record id: {1}, column prefix: {2}.", module.Description, recordId, prefix) };
            }
        }
        
        /// <summary>
        /// Saves a Base64 image to disk under the customer's directory, then writes its relative
        /// path into the given field of the record, replacing or appending to the current value.
        /// </summary>
        public ServiceResponse SaveImage(string email, string username, string pass, int moduleId, int recordId, string fieldName, string imageContent, string imageFileType, bool appendFile)
        {
            XmlConfigurator.Configure();
            ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            hlLoggedUserBase user = hlLoggedUser.AuthorizeUserForService(email, username, pass);
            if (user == null)
            {
                return new ServiceResponse { ErrorMessage = "User was not authorized." };
            }

            eModule module = new hlDAL().GetModuleByID(new hlDAL().ConStringBSForUser(user), moduleId, user.UserID);
            // Created before the try so the finally block can dispose it on every return path.
            bs_BaseEntities Bentities = new bs_BaseEntities();

            try
            {
                if (string.IsNullOrWhiteSpace(module?.ModuleTable))
                {
                    return new ServiceResponse { ErrorMessage = "Invalid module." };
                }

                tblBSCustomer tblC = Bentities.tblBSCustomers.Where(tbl => tbl.ID == user.CustomerID).FirstOrDefault();
                if (tblC == null)
                {
                    return new ServiceResponse { ErrorMessage = "Customer was not authorized", Processed = false };
                }
                // Opens a context on the customer's own database, found through the customer
                // record's DBName.
                using (ObjectContext objCon = new ObjectContext(new hlDAL().ConString(user, tblC.DBName)))
                {
                    string errorMessage = string.Empty;
                    string imageName = string.Empty;
                    // The file is written first; the record is changed only after the image was
                    // stored.
                    if (!StoreImage(tblC.RootDirectoryPath, imageContent, imageFileType, recordId, appendFile, out imageName, out errorMessage))
                    {
                        return new ServiceResponse { ErrorMessage = "Store image failed: " + errorMessage, Processed = false };
                    }

                    //update record
                    Log.InfoFormat("module table: {0}", module.ModuleTable);
                    Log.InfoFormat("field name: {0}", fieldName);
                    Log.InfoFormat("image: {0}", imageName);
                    Log.InfoFormat("record id: {0}", recordId);
                    // Doubling "]" keeps the name inside the square brackets, e.g. "a]b" becomes
                    // [a]]b]; a null name becomes an empty one.
                    string safeFieldName = (fieldName ?? string.Empty).Replace("]", "]]");
                    string updateSQL = string.Empty;
                    if (appendFile)
                    {
                        // Appending joins paths with ';' only when the column already has text,
                        // e.g. "12/a.png" becomes "12/a.png;12/b.png", while an empty column gets
                        // just the new path.
                        updateSQL = @"UPDATE [dbo].[" + module.ModuleTable + "] SET [" + safeFieldName + "] = CASE WHEN LEN([" + safeFieldName + "]) > 0 THEN [" + safeFieldName + "] + ';' + {0} ELSE {0} END WHERE ID = {1}";
                    }
                    else
                    {
                        updateSQL = @"UPDATE [dbo].[" + module.ModuleTable + "] SET [" + safeFieldName + "] = {0} WHERE ID = {1}";
                    }
                    Log.Info(updateSQL);
                    // imageName and recordId fill {0} and {1} as store-command parameters.
                    objCon.ExecuteStoreCommand(updateSQL, imageName, recordId);

                    return new ServiceResponse { Processed = true, RecordId = recordId };
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("SaveImage failed. " + ex.Message, ex);
                return new ServiceResponse { Processed = false, ErrorMessage = "Save image failed." };
            }
            finally
            {
                // The base entities are disposed here whether the method returned, failed
                // validation or threw.
                Bentities.Dispose();
            }
        }
        
        /// <summary>
        /// Decodes the Base64 content, saves it as PNG or JPEG under a per-record folder, and
        /// returns "recordId/fileName" as imageName; returns false with a message on any failure.
        /// </summary>
        private bool StoreImage(string customerDirectoryPath, string imageContent, string imageFileType, int recordId, bool appendFile, out string imageName, out string errorMessage)
        {
            try
            {
                // Creates the customer directory and then the record's subfolder when missing, so
                // the first image for a record needs no setup.
                if (!Directory.Exists(customerDirectoryPath))
                {
                    Directory.CreateDirectory(customerDirectoryPath);
                }

                string uploadPath = Path.Combine(customerDirectoryPath, recordId.ToString());
                if (!Directory.Exists(uploadPath))
                {
                    Directory.CreateDirectory(uploadPath);
                }

                // The number of files already in the folder sets the sequence suffix: with 3 files
                // the new one ends in _4.
                int fileCounter = Directory.GetFiles(uploadPath, "*.*", SearchOption.TopDirectoryOnly).Length;

                // Convert Base64 String to byte[]
                byte[] imageBytes = Convert.FromBase64String(imageContent);
                // The name is a timestamp (day, month, two-digit year, 12-hour hour, minutes,
                // seconds), the suffix and the file type; Path.GetFileName drops any directory
                // part given in imageFileType.
                imageName = string.Format("{0}_{1}.{2}", DateTime.Now.ToString("ddMMyyhhmmss"), fileCounter + 1, Path.GetFileName(imageFileType));

                // Content that decodes to zero bytes is rejected before any file is written.
                if (imageBytes.Length == 0)
                {
                    errorMessage = "Invalid picture length";
                    return false;
                }

                MemoryStream ms = new MemoryStream(imageBytes);
                // Bytes that are not a readable image make FromStream throw, which lands in the
                // catch.
                Image image = Image.FromStream(ms);
                // Only "png" in any case is saved as PNG; every other type is written as JPEG
                // under the name built above.
                image.Save(Path.Combine(uploadPath, imageName), (imageFileType.ToUpper() == "PNG" ? ImageFormat.Png : ImageFormat.Jpeg));

                errorMessage = string.Empty;

                // The returned name is relative to the customer directory, the form stored in the
                // record's field.
                imageName = string.Format("{0}/{1}", recordId, imageName);
                ms.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                // On failure the out values are still set, as out parameters require, and
                // imageName is "N/A".
                imageName = "N/A";
                errorMessage = "Failed to save image: " + ex.Message;
                return false;
            }
        }
    }
}
