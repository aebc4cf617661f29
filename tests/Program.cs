/*
 * Shared fixture that makes sure the site answers, then creates a customer of its own named after
 * the current ticks, with two users, groups, modules, fields, menus and rows in the base and
 * customer databases. Its SQL helpers open a fresh connection per call and bind arguments as @p0,
 * @p1 and so on by position. Tests run one at a time, and both test classes receive this one
 * instance through the "site" collection, so rows added by one test are seen by later ones.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program once (unless it is running) and makes a customer of its own with users, modules and rows.
/// </summary>
public class Site
{
    public const string Url = "http://127.0.0.1:8080/";
    /// <summary>
    /// The database name is appended per call, so each helper can target the base or the customer
    /// database.
    /// </summary>
    const string Server = "Data Source=127.0.0.1,14330;User ID=t;Password=t;Encrypt=false;Pooling=false;Initial Catalog=";
    public static readonly string Root = FindRoot();
    /// <summary>
    /// Ticks make the name new for each run; it is both the customer's database name and the prefix
    /// of its users' emails.
    /// </summary>
    public readonly string Db = "bsc_t" + DateTime.Now.Ticks;
    public readonly string Files;
    public int CustomerID, AdminID, PlainUserID;
    public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromSeconds(120) };

    /// <summary>
    /// Walks up from the test binaries to the first folder holding scripts/start.sh; if there is
    /// none, Parent becomes null and the loop throws.
    /// </summary>
    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "scripts", "start.sh"))) d = d.Parent;
        return d.FullName;
    }

    public Site()
    {
        // The start script runs only when the site does not answer.
        if (!Answers()) Process.Start("bash", Path.Combine(Root, "scripts", "start.sh")).WaitForExit();
        Files = Path.Combine(Root, "run", "files", Db);
        CustomerID = Id("bs_Base", "INSERT INTO tblBSCustomers (Name, DBName, RootDirectoryPath) VALUES ('Test', @p0, @p1); SELECT SCOPE_IDENTITY()", Db, Files);
        // Needs CustomerID, so it must come after the customer insert.
        int User(string email, string name, bool admin) => Id("bs_Base", "INSERT INTO ctUser (CustomerID, Email, UserName, Password, Phone, IsCustomerAdmin) VALUES (@p0, @p1, @p2, 'pw', '+10000', @p3); SELECT SCOPE_IDENTITY()", CustomerID, email, name, admin);
        AdminID = User(Db + "@admin.example", "mob", true);
        PlainUserID = User(Db + "@user.example", "add", false);
        // UserSignature/{ID} and signature/{ID} meet when the user's IDs agree
        Exec("bs_Base", "UPDATE ctUser SET BSID = ID WHERE ID = @p0; INSERT INTO tblBSUser (ID, UserID, CustomerID, SignatureTyped) VALUES (@p0, @p0, @p1, 'J. Smith')", AdminID, CustomerID);
        // The bsadmin user has no customer and is added only if absent, since the base database
        // outlives each run; its phone is what the SMS check expects.
        Exec("bs_Base", "INSERT INTO ctUser (Email, UserName, Password, Phone) SELECT 'bsadmin@admin.example', 'bsadmin', 'pw', '+10001' WHERE NOT EXISTS (SELECT 1 FROM ctUser WHERE Email = 'bsadmin@admin.example')");
        Exec("bs_Base", "INSERT INTO tblGroup (CustomerID, Name) VALUES (@p0, 'Drivers'), (@p0, 'Office')", CustomerID);
        // ModuleID 1, 2 and 3 in the field, menu and access rows assume the three tblModule
        // inserts get IDs 1 to 3 in the new database. The Hours formula takes StartTime and
        // EndTime; a save from 22:00 to 01:30 stores 3.5.
        Exec(Db, @"CREATE TABLE c_Task (ID int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50), Code nvarchar(10), StartTime nvarchar(5), EndTime nvarchar(5), Hours nvarchar(20), Photo nvarchar(max));
            CREATE TABLE c_TaskNote (ID int IDENTITY(1,1) PRIMARY KEY, TaskID int REFERENCES c_Task(ID), Note nvarchar(100));
            INSERT INTO tblModule (BSModuleID, Module, Description, ModuleTable, GridRowNum, DefaultSortColumn, DefaultSortOrder) VALUES (101, 'Tasks', 'Task list', 'c_Task', 2, 'Name', 'asc');
            INSERT INTO tblModule (BSModuleID, Module, Description, ModuleTable) VALUES (102, 'Jobs', 'Jobs', 'c_Job');
            INSERT INTO tblModule (BSModuleID, Module, Description, ModuleTable) VALUES (103, 'Notes', 'Task notes', 'c_TaskNote');
            INSERT INTO tblModuleField (ModuleID, FieldName, FieldHeaderText, FieldOrder) VALUES (3, 'ID', 'ID', 0), (3, 'TaskID', 'Task', 1), (3, 'Note', 'Note', 2), (3, 'Author', 'Author', 3);
            INSERT INTO tblModuleField (ModuleID, FieldName, FieldHeaderText, FieldType, IsRequired, MaxLength, IsFilter, IsGrid, EditMOB, FieldOrder, Width) VALUES (1, 'Name', 'Task name', 'text', 1, 20, 1, 1, 1, 1, 150);
            INSERT INTO tblModuleField (ModuleID, FieldName, FieldHeaderText, FieldType, IsUnique, IsGrid, EditMOB, FieldOrder) VALUES (1, 'Code', 'Code', 'text', 1, 1, 1, 2);
            INSERT INTO tblModuleField (ModuleID, FieldName, FieldHeaderText, FieldType, EditMOB, FieldOrder) VALUES (1, 'StartTime', 'Start', 'text', 1, 3), (1, 'EndTime', 'End', 'text', 1, 4), (1, 'Photo', 'Photo', 'image', 1, 6);
            INSERT INTO tblModuleField (ModuleID, FieldName, FieldHeaderText, FieldType, DatabaseDataType, ExpressionFormula, EditMOB, FieldOrder) VALUES (1, 'Hours', 'Hours', 'text', 'time', '({1} - {0}).TotalHours#StartTime;EndTime', 1, 5);
            INSERT INTO tblModuleField (ModuleID, FieldName, FieldHeaderText, FieldType, FieldOrder) VALUES (1, 'ID', 'ID', 'hidden', 0);
            INSERT INTO tblMenu (Name, IsTopMenu, MenuOrder) VALUES ('Work', 1, 1);
            INSERT INTO tblMenu (ParentID, ModuleID, Name, MenuOrder) VALUES (1, 1, 'Tasks', 1), (1, 2, 'Jobs', 2);
            INSERT INTO c_Task (Name, Code) VALUES ('Paint wall', 'P1'), ('Fix door', 'F1'), ('Clean floor', 'C1');
            INSERT INTO c_TaskNote (TaskID, Note) VALUES (1, 'Two coats');
            INSERT INTO c_Job (JobNo) VALUES ('J-1');", null);
        // The admin gets level 3 on all three modules and the plain user level 2 on Tasks only,
        // which can add rows but not change them.
        Exec(Db, "INSERT INTO tblModuleAccess (ModuleID, UserID, AccessLevel) VALUES (1, @p0, 3), (2, @p0, 3), (3, @p0, 3), (1, @p1, 2)", AdminID, PlainUserID);
    }

    bool Answers()
    {
        // A 502 reply or any exception counts as the site not answering.
        try { return Http.GetAsync("Login.aspx").Result.StatusCode != HttpStatusCode.BadGateway; } catch (Exception) { return false; }
    }

    static SqlCommand Command(SqlConnection c, string sql, object[] args)
    {
        var cmd = new SqlCommand(sql, c);
        for (int i = 0; args != null && i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        return cmd;
    }

    public object Scalar(string db, string sql, params object[] args)
    {
        using var c = new SqlConnection(Server + db);
        c.Open();
        // ExecuteScalar gives the first column of the first row of the first result set, such as
        // the SELECT SCOPE_IDENTITY after an INSERT.
        return Command(c, sql, args).ExecuteScalar();
    }

    public void Exec(string db, string sql, params object[] args) => Scalar(db, sql, args);

    /// <summary>
    /// SCOPE_IDENTITY comes back as a decimal, hence the conversion.
    /// </summary>
    int Id(string db, string sql, params object[] args) => Convert.ToInt32(Scalar(db, sql, args));

    /// <summary>A JSON POST to IntegrationService.svc, as the mobile app makes it.</summary>
    public JsonNode Call(string operation, object body)
    {
        // Fails the test on a non-success status; a JSON body of null parses to a null node, which
        // tests assert on.
        var response = Http.PostAsync("IntegrationService.svc/" + operation, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, text);
        return JsonNode.Parse(text);
    }

    public Dictionary<string, object> As(string user, object more = null)
    {
        // User "admin" maps to username "mob" and any other to "add"; public properties of more
        // are added last and replace same-named keys, e.g. As("user", new { moduleId = 1 }) adds
        // moduleId 1.
        var d = new Dictionary<string, object> { ["email"] = Db + "@" + user + ".example", ["username"] = user == "admin" ? "mob" : "add", ["pass"] = "pw" };
        foreach (var p in more?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0]) d[p.Name] = p.GetValue(more);
        return d;
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }
