/*
 * Reads and writes the site's data in two kinds of database: the base database, which holds
 * customers, users and groups, and each customer's own database. Its connection string is the base
 * one with the catalog swapped for the name listed in tblBSCustomers. Module rows in a customer
 * database describe a data table, and tblModuleField lists its columns. The grid, export and edit
 * methods build SQL from those field and table names, while values go in as @pN parameters. Where,
 * OrderBy and Select together compose the grid and export queries. The row-changing methods go
 * through Run, which turns a SqlException into a failed DBResponse.
 */
using BSDAL;
using BSDAL.common;
using BSDAL.entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using WebSite.WebAPI;

namespace WebSite
{
    /// <summary>
    /// The site's data access: the base database and each customer's database.
    /// </summary>
    public class hlDAL
    {
        const string FieldSQL = "SELECT * FROM tblModuleField WHERE ModuleID = @p0 ";

        public string ConStringBS
        {
            get { return ConfigurationManager.ConnectionStrings["BSBase"].ConnectionString; }
        }

        /// <summary>SqlClient connection string of the user's customer database.</summary>
        public string ConStringBSForUser(hlLoggedUserBase U)
        {
            // Finds the customer's database name in the base database and turns it into a
            // connection string for that catalog.
            return ConStringForDB((string)DB.Scalar(ConStringBS, "SELECT DBName FROM tblBSCustomers WHERE ID = @p0", U.CustomerID));
        }

        string ConStringForDB(string dbName)
        {
            // Keeps the base server and credentials and changes only the catalog.
            return new SqlConnectionStringBuilder(ConStringBS) { InitialCatalog = dbName }.ConnectionString;
        }

        /// <summary>Entity Framework connection string of a customer database.</summary>
        public string ConString(hlLoggedUserBase user, string dbName)
        {
            // Wraps the customer connection string as an Entity Framework string whose metadata is
            // the storage model only.
            return new EntityConnectionStringBuilder
            {
                Metadata = "res://*/Store.ssdl",
                Provider = "System.Data.SqlClient",
                ProviderConnectionString = ConStringForDB(dbName)
            }.ToString();
        }

        /// <summary>The module with the user's access level; null when the user has no access to it.</summary>
        public eModule GetModuleByID(string conString, int moduleID, int userID)
        {
            // The inner join plus AccessLevel > 0 gives no row, and so null, when the user has no
            // access row or a level of 0.
            DataTable dt = DB.Query(conString, "SELECT m.*, a.AccessLevel FROM tblModule m JOIN tblModuleAccess a ON a.ModuleID = m.ID WHERE m.ID = @p0 AND a.UserID = @p1 AND a.AccessLevel > 0", moduleID, userID);
            return dt.Rows.Count == 0 ? null : eModule.Load(dt.Rows[0], conString);
        }

        /// <summary>The module of the signed-in user's customer, with the user's access level.</summary>
        public eModule GetModuleByBSModuleID(int bsModuleID)
        {
            hlLoggedUserBase U = hlLoggedUser.getInstance();
            string conString = ConStringBSForUser(U);
            // Unlike GetModuleByID, the LEFT JOIN returns the module even without an access row,
            // with AccessLevel 0; the user filter sits in the join condition so that it does not
            // drop such modules.
            DataTable dt = DB.Query(conString, "SELECT m.*, ISNULL(a.AccessLevel, 0) AS AccessLevel FROM tblModule m LEFT JOIN tblModuleAccess a ON a.ModuleID = m.ID AND a.UserID = @p1 WHERE m.BSModuleID = @p0", bsModuleID, U.UserID);
            return dt.Rows.Count == 0 ? null : eModule.Load(dt.Rows[0], conString);
        }

        List<eModuleField> Fields(string conString, string sql, params object[] args)
        {
            // FieldOrder sets the order and ID breaks ties, so fields sharing an order value still
            // come back in a stable order.
            return DB.Query(conString, FieldSQL + sql + " ORDER BY FieldOrder, ID", args).Rows.Cast<DataRow>().Select(eModuleField.Load).ToList();
        }

        public List<eModuleField> GetModuleFields(hlLoggedUserBase U, eModule module)
        {
            return Fields(module.ConString, "", module.ID);
        }

        public List<eModuleFieldFilter> GetModuleFilterFields(string conString, hlLoggedUserBase U, eModule M)
        {
            // Copies only the ID, name, header text and type of each filterable field.
            return Fields(conString, "AND IsFilter = 1", M.ID).Select(f => new eModuleFieldFilter { ID = f.ID, FieldName = f.FieldName, FieldHeaderText = f.FieldHeaderText, FieldType = f.FieldType }).ToList();
        }

        public List<eModuleField> GetModuleMOBGridFields(string conString, int userID, int moduleID)
        {
            return Fields(conString, "AND IsGrid = 1", moduleID);
        }

        public List<eModuleField> GetModuleMOBDetailFields(string conString, int userID, int moduleID, int tab)
        {
            // The tab number is the second parameter, @p1, after the module ID.
            return Fields(conString, "AND Tab = @p1", moduleID, tab);
        }

        // WHERE of a module's rows from the filter asked for; only the module's own fields are used
        string Where(List<eModuleField> fields, List<eModuleField> filterData, List<object> args, out string filterText)
        {
            // Only filter entries that have a value and whose name matches one of the given fields
            // produce a condition; other entries are dropped. Each value is matched as a
            // substring. With args empty, filters Name "smi" and Town "ley" give " WHERE [Name]
            // LIKE @p0 AND [Town] LIKE @p1" with args "%smi%" and "%ley%". Parameter numbers start
            // at args.Count, so they continue after any arguments already in the list. A null or
            // empty filter gives "" and an empty filterText.
            var where = new List<string>();
            var text = new List<string>();
            foreach (eModuleField f in (filterData ?? new List<eModuleField>()).Where(f => f.HasValue()))
            {
                eModuleField mf = fields.Find(x => x.FieldName == f.FieldName);
                if (mf != null)
                {
                    where.Add(string.Format("[{0}] LIKE @p{1}", mf.FieldName, args.Count));
                    args.Add("%" + f.DetailValue + "%");
                    text.Add(string.Format("{0}: {1}", mf.FieldHeaderText, f.DetailValue));
                }
            }
            filterText = string.Join(", ", text);
            return where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "";
        }

        // ORDER BY of a module's rows: the asked field when it is the module's, else the module's default
        string OrderBy(eModule M, List<eModuleField> fields, string sortField, string sortOrder)
        {
            // The sort column falls back in order: the requested field if it is one of the given
            // fields, then the module's DefaultSortColumn under the same check, then ID.
            string sort = fields.Exists(x => x.FieldName == sortField) ? sortField : (fields.Exists(x => x.FieldName == M.DefaultSortColumn) ? M.DefaultSortColumn : "ID");
            // The module's default direction is used only when no sort field was asked for; a null
            // direction becomes "".
            string order = (string.IsNullOrEmpty(sortField) ? M.DefaultSortOrder : sortOrder) ?? "";
            // Only "desc", in any case, sorts descending; anything else sorts ascending.
            return string.Format(" ORDER BY [{0}] {1}", sort, order.Equals("desc", StringComparison.InvariantCultureIgnoreCase) ? "DESC" : "ASC");
        }

        string Select(List<eModuleField> fields, eModule M)
        {
            // ID always comes first, followed by the fields in their order; a field named ID is
            // skipped so the column is not selected twice.
            return "SELECT ID" + string.Concat(fields.Where(f => f.FieldName != "ID").Select(f => ", [" + f.FieldName + "]")) + " FROM [" + M.ModuleTable + "]";
        }

        static string Text(object value)
        {
            // DBNull becomes an empty string, and invariant culture keeps numbers and dates the
            // same whatever the server culture.
            return value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public GridResult LoadMOBData(int? numRows, int? page, string sortField, string sortOrder, List<eModuleField> filterData, eModule M, hlLoggedUserBase U)
        {
            List<eModuleField> fields = GetModuleMOBGridFields(M.ConString, U.UserID, M.ID);
            var args = new List<object>();
            string filterText;
            string where = Where(fields, filterData, args, out filterText);
            // A missing page size falls back to the module's GridRowNum, and the page number is at
            // least 1.
            int rows = numRows ?? M.GridRowNum, pageNo = Math.Max(page ?? 1, 1);
            // The count reuses the same WHERE and arguments, so the totals describe the filtered
            // rows.
            int records = Convert.ToInt32(DB.Scalar(M.ConString, "SELECT COUNT(*) FROM [" + M.ModuleTable + "]" + where, args.ToArray()));
            // OFFSET/FETCH needs an ORDER BY in SQL Server, which OrderBy always adds. Page 3 of
            // 10 rows gives OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY.
            DataTable dt = DB.Query(M.ConString, Select(fields, M) + where + OrderBy(M, fields, sortField, sortOrder) + string.Format(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", (pageNo - 1) * rows, rows), args.ToArray());
            // The page count rounds up: 25 records at 10 rows gives (25 + 9) / 10 = 3. Each row's
            // cells follow the grid fields' order.
            return new GridResult
            {
                page = pageNo,
                records = records,
                total = rows > 0 ? (records + rows - 1) / rows : 0,
                rows = dt.Rows.Cast<DataRow>().Select(r => new GridRow { id = Convert.ToInt32(r["ID"]), cell = fields.Select(f => Text(r[f.FieldName])).ToList() }).ToList()
            };
        }

        public string LoadPDFExport(string sortField, string sortOrder, List<eModuleField> filterData, eModule module, out string filterText)
        {
            // Uses the same grid fields, filter and sort as the grid, but without paging, so every
            // matching row is exported.
            List<eModuleField> fields = GetModuleMOBGridFields(module.ConString, hlLoggedUser.getInstance().UserID, module.ID);
            var args = new List<object>();
            DataTable dt = DB.Query(module.ConString, Select(fields, module) + Where(fields, filterData, args, out filterText) + OrderBy(module, fields, sortField, sortOrder), args.ToArray());
            var sb = new StringBuilder("<table class=\"table\"><thead><tr>");
            // Headers and cell values are HTML-encoded, so markup stored in the data shows as text
            // in the table.
            fields.ForEach(f => sb.AppendFormat("<th>{0}</th>", WebUtility.HtmlEncode(f.FieldHeaderText)));
            sb.Append("</tr></thead><tbody>");
            foreach (DataRow r in dt.Rows)
            {
                sb.Append("<tr>");
                fields.ForEach(f => sb.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(Text(r[f.FieldName]))));
                sb.Append("</tr>");
            }
            return sb.Append("</tbody></table>").ToString();
        }

        public void LoadDataByID(int recordID, hlLoggedUserBase U, eModule M, ref List<eModuleField> MFs, ref string tabWizardRecord, bool copy)
        {
            // Only fields whose column exists in the table are filled; when the ID matches no row
            // the fields keep their values.
            DataTable dt = DB.Query(M.ConString, "SELECT * FROM [" + M.ModuleTable + "] WHERE ID = @p0", recordID);
            foreach (eModuleField mf in MFs.Where(f => dt.Rows.Count > 0 && dt.Columns.Contains(f.FieldName)))
            {
                mf.DetailValue = Text(dt.Rows[0][mf.FieldName]);
            }
        }

        /// <summary>
        /// Only SqlException is caught, and it reports the first server error message; any other
        /// exception reaches the caller.
        /// </summary>
        static DBResponse Run(Func<DBResponse> action)
        {
            try
            {
                return action();
            }
            catch (SqlException ex)
            {
                return new DBResponse { Processed = false, ErrorMessage = ex.Errors.Count > 0 ? ex.Errors[0].Message : ex.Message };
            }
        }

        static object Value(eModuleField f)
        {
            // A field without a value is sent as a null argument.
            return f.HasValue() ? (object)f.DetailValue : null;
        }

        public DBResponse DeleteRow(eModule M, hlLoggedUserBase U, int rowID)
        {
            // Processed is true only when a row was actually deleted.
            return Run(() => new DBResponse { Processed = DB.Execute(M.ConString, "DELETE FROM [" + M.ModuleTable + "] WHERE ID = @p0", rowID) > 0, ErrorMessage = string.Empty });
        }

        public bool CheckUniqueValueIsUsed(eModule M, eModuleField mf, bool isNewRecord, int recordID)
        {
            // A new record passes -1, which excludes no positive ID; an edit excludes its own row
            // so an unchanged value does not count as taken.
            return Convert.ToInt32(DB.Scalar(M.ConString, "SELECT COUNT(*) FROM [" + M.ModuleTable + "] WHERE [" + mf.FieldName + "] = @p0 AND ID <> @p1", mf.DetailValue, isNewRecord ? -1 : recordID)) > 0;
        }

        public DBResponse CreateRow(hlLoggedUserBase U, eModule M, List<eModuleField> MFs)
        {
            // The ID field is left out because the table assigns it; it is matched in any letter
            // case.
            List<eModuleField> fields = MFs.FindAll(f => !f.FieldName.Equals("ID", StringComparison.InvariantCultureIgnoreCase));
            // Parameters are numbered in field order: fields Name and Town give "INSERT INTO [T]
            // ([Name], [Town]) VALUES (@p0, @p1); SELECT SCOPE_IDENTITY()". Running SCOPE_IDENTITY
            // in the same batch returns the ID of this insert.
            string sql = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2}); SELECT SCOPE_IDENTITY()", M.ModuleTable,
                string.Join(", ", fields.Select(f => "[" + f.FieldName + "]")), string.Join(", ", fields.Select((f, i) => "@p" + i)));
            return Run(() => new DBResponse { Processed = true, NewID = Convert.ToInt32(DB.Scalar(M.ConString, sql, fields.Select(Value).ToArray())) });
        }

        public DBResponse UpdateRow(hlLoggedUserBase U, eModule M, List<eModuleField> MFs)
        {
            List<eModuleField> fields = MFs.FindAll(f => !f.FieldName.Equals("ID", StringComparison.InvariantCultureIgnoreCase));
            // The ID parameter comes after the field parameters: two fields give "SET [Name] =
            // @p0, [Town] = @p1 WHERE ID = @p2".
            string sql = string.Format("UPDATE [{0}] SET {1} WHERE ID = @p{2}", M.ModuleTable, string.Join(", ", fields.Select((f, i) => "[" + f.FieldName + "] = @p" + i)), fields.Count);
            // MFs must contain an ID field with an integer DetailValue; this runs outside Run, so
            // a missing or non-numeric ID throws to the caller.
            object[] args = fields.Select(Value).Concat(new object[] { int.Parse(MFs.Find(f => f.FieldName.Equals("ID", StringComparison.InvariantCultureIgnoreCase)).DetailValue) }).ToArray();
            // The message is set every time, but it only matters when no row was updated and
            // Processed is false.
            return Run(() => new DBResponse { Processed = DB.Execute(M.ConString, sql, args) > 0, ErrorMessage = "The record was not found." });
        }

        public List<eGroup> GetUserAssignedGroups(int userID)
        {
            return Groups("SELECT g.ID, g.Name FROM tblGroup g JOIN tblUserGroup ug ON ug.GroupID = g.ID WHERE ug.UserID = @p0 ORDER BY g.Name", userID);
        }

        public List<eGroup> GetUserUnassignedGroups(int userID)
        {
            // Limits the choices to groups of the user's own customer that the user is not in yet;
            // @p0 appears twice with the one argument.
            return Groups("SELECT g.ID, g.Name FROM tblGroup g WHERE g.CustomerID = (SELECT CustomerID FROM ctUser WHERE ID = @p0) AND g.ID NOT IN (SELECT GroupID FROM tblUserGroup WHERE UserID = @p0) ORDER BY g.Name", userID);
        }

        List<eGroup> Groups(string sql, params object[] args)
        {
            // Groups live in the base database, not in a customer database.
            return DB.Query(ConStringBS, sql, args).Rows.Cast<DataRow>().Select(r => new eGroup { ID = DB.Get<int>(r, "ID"), Name = DB.Get<string>(r, "Name") }).ToList();
        }

        /// <summary>Stores the signature of the user the page (UserSignature/{ID}) is for; no image keeps the stored one.</summary>
        public bool StoreSignature(Stream fileContent, string signatureTyped)
        {
            int userID;
            // The user ID comes from the route value ID, and the lookup is limited to the
            // signed-in user's customer; a non-numeric ID or another customer's user returns
            // false.
            tblBSUser cUser = int.TryParse(Convert.ToString(HttpContext.Current.Request.RequestContext.RouteData.Values["ID"]), out userID)
                ? new tblBSUser().GetByUserIDCustomerID(userID, hlLoggedUser.getInstance().CustomerID) : null;
            if (cUser == null)
            {
                return false;
            }
            var image = new MemoryStream();
            // A null stream leaves the image empty, so only the typed signature is saved and the
            // stored image is kept; @p2 is passed either way and only used when an image came in.
            fileContent?.CopyTo(image);
            DB.Execute(ConStringBS, "UPDATE tblBSUser SET SignatureTyped = @p0" + (image.Length > 0 ? ", Signature = @p2" : "") + " WHERE ID = @p1", signatureTyped, cUser.ID, image.ToArray());
            return true;
        }
    }
}
