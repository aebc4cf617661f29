/*
 * Calls the JSON integration service as the mobile client does, signing each call with a seeded
 * user's credentials merged with the operation's own arguments, and checks answers and database
 * effects. Call defaults to the admin user; Form turns alternating names and values into the
 * name/value list that SaveData takes. Tests share Site's customer database, so counts and orders
 * are asserted in ways that tolerate rows added by other tests.
 */
using System.Text.Json.Nodes;
using Xunit;

[Collection("site")]
public class ServiceTests
{
    readonly Site site;
    public ServiceTests(Site site) { this.site = site; }

    JsonNode Call(string operation, object more = null, string user = "admin") => site.Call(operation, site.As(user, more));

    /// <summary>
    /// Pairs alternating arguments: Form("ID", "-1", "Name", "X") gives two objects; an odd count
    /// leaves a chunk of one and p[1] throws.
    /// </summary>
    static object[] Form(params string[] nameValues) => nameValues.Chunk(2).Select(p => new { name = p[0], value = p[1] }).ToArray();

    [Fact]
    public void LinkAccount_AuthorizesOnlyAKnownUser()
    {
        Assert.True((bool)Call("LinkAccount")["Processed"]);
        var wrong = site.Call("LinkAccount", new { email = site.Db + "@admin.example", username = "mob", pass = "bad" });
        Assert.False((bool)wrong["Processed"]);
        Assert.Equal("User was not authorized.", (string)wrong["ErrorMessage"]);
        Assert.Equal("User was not authorized.", (string)site.Call("LinkAccount", new { email = "", username = "mob", pass = "pw" })["ErrorMessage"]);
        // With a bad password GetMenuItems answers JSON null rather than an error.
        Assert.Null(site.Call("GetMenuItems", new { email = site.Db + "@admin.example", username = "mob", pass = "bad" }));
    }

    [Fact]
    public void GetMenuItems_GivesTopMenuWithTheUsersModules()
    {
        var items = Call("GetMenuItems").AsArray();
        var top = items.Single(i => (string)i["Name"] == "Work");
        Assert.Equal(3, (int)top["AccessLevel"]);
        Assert.Equal(new[] { "Tasks", "Jobs" }, top["SubMenuItems"].AsArray().Select(s => (string)s["Name"]));
        // The plain user has access to Tasks only, so its single top menu lists one item.
        var plain = Call("GetMenuItems", user: "user").AsArray().Single()["SubMenuItems"].AsArray();
        Assert.Equal("Tasks", (string)plain.Single()["Name"]);
    }

    [Fact]
    public void GetGridFields_DescribesTheGrid()
    {
        var g = Call("GetGridFields", new { moduleId = 1 });
        // Only IsGrid fields become columns, and only Name is seeded as a filter field, so fields
        // holds that one entry.
        Assert.Equal(new[] { "Task name", "Code" }, g["colNames"].AsArray().Select(n => (string)n));
        Assert.Equal(150, (int)g["colModel"][0]["width"]);
        Assert.Equal("Name", (string)g["fields"].AsArray().Single()["FieldName"]);
        Assert.Equal(2, (int)g["gridRowNum"]);
        // No access to module 2 gives null for the plain user.
        Assert.Null(Call("GetGridFields", new { moduleId = 2 }, "user"));
    }

    [Fact]
    public void GetGridList_PagesSortsAndFilters()
    {
        var r = Call("GetGridList", new { moduleId = 1, numRows = 2, page = 1, sortField = "Name", sortOrder = "desc", isSearch = false });
        // At least three, since other tests may add rows to the shared table.
        Assert.True((int)r["records"] >= 3);
        Assert.Equal(2, r["rows"].AsArray().Count);
        var names = r["rows"].AsArray().Select(x => (string)x["cell"][0]).ToList();
        // The page must already be in descending ordinal order by name.
        Assert.Equal(names.OrderByDescending(n => n, StringComparer.Ordinal), names);
        var f = Call("GetGridList", new { moduleId = 1, isSearch = true, filterData = new[] { new { FieldName = "Name", DetailValue = "door" } } });
        Assert.Equal("Fix door", (string)f["rows"].AsArray().Single()["cell"][0]);
    }

    [Fact]
    public void GetDetailData_GivesTheRecordsValues()
    {
        // Record 2 is the second seeded task.
        var d = Call("GetDetailData", new { moduleId = 1, recordId = 2 });
        Assert.Equal(2, (int)d["ID"]);
        Assert.Equal("Fix door", (string)d["fields"].AsArray().Single(f => (string)f["FieldName"] == "Name")["DetailValue"]);
    }

    [Fact]
    public void DeleteData_DeletesOrNamesTheReferencingTable()
    {
        int id = Convert.ToInt32(site.Scalar(site.Db, "INSERT INTO c_Task (Name, Code) VALUES ('Old', 'O9'); SELECT SCOPE_IDENTITY()"));
        Assert.True((bool)Call("DeleteData", new { moduleId = 1, recordId = id })["Processed"]);
        Assert.Equal(0, Convert.ToInt32(site.Scalar(site.Db, "SELECT COUNT(*) FROM c_Task WHERE ID = @p0", id)));
        // Task 1 has a note referring to it, so the delete is refused and the error names
        // TaskNote.
        var refused = Call("DeleteData", new { moduleId = 1, recordId = 1 });
        Assert.False((bool)refused["Processed"]);
        Assert.Equal("Object cannot be deleted because it has associated data in TaskNote. The statement has been terminated.", (string)refused["ErrorMessage"]);
    }

    [Fact]
    public void SaveData_InsertsComputesTimeAndUpdates()
    {
        // ID -1 means insert; Hours is left empty and computed from the times, and an end before
        // the start counts across midnight, giving 3.5.
        var saved = Call("SaveData", new { moduleId = 1, formVars = Form("ID", "-1", "Name", "Mow lawn", "Code", "M1", "StartTime", "22:00", "EndTime", "01:30", "Hours", "") });
        Assert.True((bool)saved["Processed"], (string)saved["ErrorMessage"]);
        int id = (int)saved["RecordId"];
        Assert.Equal("3.5", site.Scalar(site.Db, "SELECT Hours FROM c_Task WHERE ID = @p0", id));
        var updated = Call("SaveData", new { moduleId = 1, formVars = Form("ID", id.ToString(), "Name", "Mow lawns", "Code", "M1") });
        Assert.True((bool)updated["Processed"], (string)updated["ErrorMessage"]);
        Assert.Equal("Mow lawns", site.Scalar(site.Db, "SELECT Name FROM c_Task WHERE ID = @p0", id));
    }

    [Fact]
    public void SaveData_ValidatesRequiredMaxLengthAndUnique()
    {
        string Error(params string[] form) => (string)Call("SaveData", new { moduleId = 1, formVars = Form(form) })["ErrorMessage"];
        // Saving a record with its own unchanged values passes, so the unique check on Code skips
        // the record itself.
        Assert.Null(Error("ID", "1", "Name", "Paint wall", "Code", "P1"));
        // Row count before the failing saves, compared after them.
        object rows = site.Scalar(site.Db, "SELECT COUNT(*) FROM c_Task");
        Assert.Equal("Task name is required.", Error("ID", "-1", "Name", ""));
        Assert.Equal("Max length of Task name is 20.", Error("ID", "-1", "Name", "A name far too long for it"));
        Assert.Equal("`P1` value is already used for Code.", Error("ID", "-1", "Name", "Again", "Code", "P1"));
        Assert.Equal("Task name is required.", Error("ID", "2", "Name", ""));
        // nothing is written when the record is not valid
        Assert.Equal(rows, site.Scalar(site.Db, "SELECT COUNT(*) FROM c_Task"));
        Assert.Equal("Fix door", site.Scalar(site.Db, "SELECT Name FROM c_Task WHERE ID = 2"));
    }

    [Fact]
    public void SaveData_AddLevelInsertsButCannotUpdate()
    {
        // The plain user has level 2 on Tasks: inserting succeeds, while updating its own new row
        // is refused and leaves the name as it was.
        var added = site.Call("SaveData", site.As("user", new { moduleId = 1, formVars = Form("ID", "-1", "Name", "Added") }));
        Assert.True((bool)added["Processed"]);
        var refused = site.Call("SaveData", site.As("user", new { moduleId = 1, formVars = Form("ID", added["RecordId"].ToString(), "Name", "Changed") }));
        Assert.StartsWith("This action require higher permissions!", (string)refused["ErrorMessage"]);
        Assert.Equal("Added", site.Scalar(site.Db, "SELECT Name FROM c_Task WHERE ID = @p0", (int)added["RecordId"]));
    }

    /// <summary>
    /// Base64 image content, also decoded and uploaded by the page tests.
    /// </summary>
    public const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

    [Fact]
    public void SaveImage_WritesTheFileAndAppendsItsName()
    {
        object Image(bool append) => new { moduleId = 1, recordId = 3, fieldName = "Photo", imageContent = Png, imageFileType = "png", appendFile = append };
        Assert.True((bool)Call("SaveImage", Image(false))["Processed"]);
        string first = (string)site.Scalar(site.Db, "SELECT Photo FROM c_Task WHERE ID = 3");
        // Stored as a path relative to the customer's files folder: record ID, a slash, twelve
        // digits, and a count ending in _1.
        Assert.Matches(@"^3/\d{12}_1\.png$", first);
        Assert.True(File.Exists(Path.Combine(site.Files, first)));
        Assert.True((bool)Call("SaveImage", Image(true))["Processed"]);
        string both = (string)site.Scalar(site.Db, "SELECT Photo FROM c_Task WHERE ID = 3");
        // Appending keeps the first name and adds a second, ';'-separated, ending in _2.
        Assert.StartsWith(first + ";3/", both);
        Assert.EndsWith("_2.png", both);
        // Empty image content is reported as a failure.
        Assert.StartsWith("Store image failed", (string)Call("SaveImage", new { moduleId = 1, recordId = 3, fieldName = "Photo", imageContent = "", imageFileType = "png" })["ErrorMessage"]);
    }

    [Fact]
    public void SaveGPSData_SetsThePrefixedColumnsOrRefusesABadDate()
    {
        // Writes the Start_-prefixed latitude, longitude and date-time columns of job 1; the date
        // text is parsed with the given format, day first.
        var ok = Call("SaveGPSData", new { moduleId = 2, recordId = 1, prefix = "Start", latitude = 51.5072m, longitude = -0.1276m, processedOn = "10/12/2026 14:30", processedOnFormat = "dd/MM/yyyy HH:mm" });
        Assert.True((bool)ok["Processed"], (string)ok["ErrorMessage"]);
        Assert.Equal(51.5072m, Convert.ToDecimal(site.Scalar(site.Db, "SELECT Start_Latitude FROM c_Job WHERE ID = 1")));
        Assert.Equal(-0.1276m, Convert.ToDecimal(site.Scalar(site.Db, "SELECT Start_Longitude FROM c_Job WHERE ID = 1")));
        Assert.Equal(new DateTime(2026, 12, 10, 14, 30, 0), site.Scalar(site.Db, "SELECT Start_DateTime FROM c_Job WHERE ID = 1"));
        // Day 32 cannot be parsed, and the reply carries the error text.
        var bad = Call("SaveGPSData", new { moduleId = 2, recordId = 1, prefix = "Start", latitude = 1m, longitude = 1m, processedOn = "32/12/2026", processedOnFormat = "dd/MM/yyyy" });
        Assert.Equal("Invalid date value", (string)bad["ErrorMessage"]);
    }

    [Fact]
    public void SendEmail_MailsSupport()
    {
        // A GUID in the subject lets this mail be told apart from earlier messages.
        string subject = "MOB error " + Guid.NewGuid();
        Assert.True((bool)Call("SendEmail", new { subject, body = "Stack trace here" })["Processed"]);
        string mail = Mail.WaitFor(subject);
        Assert.Contains("support1@company.example", mail);
        Assert.Contains("Stack trace here", mail);
    }
}

public static class Mail
{
    /// <summary>The local SMTP server's message holding the text.</summary>
    public static string WaitFor(string text)
    {
        string dir = Path.Combine(Site.Root, "run", "mail", "new");
        // Scans every file up to 50 times, 200 ms apart, about ten seconds in all; a missing
        // folder counts as empty, and no match throws.
        for (int i = 0; i < 50; i++, Thread.Sleep(200))
        {
            foreach (string f in Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
            {
                string m = File.ReadAllText(f);
                if (m.Contains(text)) return m;
            }
        }
        throw new Exception("no mail with " + text);
    }
}
