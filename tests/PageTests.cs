/*
 * Drives the web pages over HTTP as different signed-in users and checks redirects, rendered HTML
 * and what the site stores. Browser keeps its own cookie jar keyed by name and path, attaches
 * matching cookies to each request and records each Set-Cookie, so one instance stays signed in
 * across calls. Post scrapes the hidden inputs from HTML the test fetched earlier and sends them
 * back with the test's own fields, so every post needs the page it submits. The tests share the
 * Site fixture's seeded users, groups and modules.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>A browser-like client: cookies, no automatic redirects, postbacks with the page's hidden fields.</summary>
public class Browser
{
    /// <summary>
    /// Cookies are managed by this class instead of the handler, and redirects are not followed so
    /// tests can read each Location header; relative URLs resolve against the site root.
    /// </summary>
    readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { BaseAddress = new Uri(Site.Url) };
    // by name and path; a path that does not begin with "/" counts as the default path, as in a browser (RFC 6265)
    readonly Dictionary<(string Name, string Path), string> cookies = new();

    HttpResponseMessage Send(HttpRequestMessage request)
    {
        // A relative URL such as "AssignGroups/1" resolves to "/AssignGroups/1", the path that
        // stored cookie paths are compared with.
        string path = new Uri(http.BaseAddress, request.RequestUri).AbsolutePath;
        var sent = cookies.Where(c => path.StartsWith(c.Key.Path)).Select(c => c.Key.Name + "=" + c.Value).ToList();
        if (sent.Count > 0) request.Headers.Add("Cookie", string.Join("; ", sent));
        var r = http.Send(request);
        foreach (string set in r.Headers.TryGetValues("Set-Cookie", out var values) ? values : new string[0])
        {
            // The first part is name=value; of the attributes only path is read, so expiry has no
            // effect and a cookie keeps the value the server last set.
            string[] parts = set.Split(';').Select(p => p.Trim()).ToArray();
            int eq = parts[0].IndexOf('=');
            string cookiePath = parts.Skip(1).Where(a => a.StartsWith("path=", StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(5)).FirstOrDefault();
            // Default path is the request path up to its last slash, so "/AssignGroups/1" gives
            // "/AssignGroups", and "/Login.aspx" gives "/" because Math.Max keeps at least one
            // character.
            if (cookiePath == null || !cookiePath.StartsWith("/")) cookiePath = path.Substring(0, Math.Max(1, path.LastIndexOf('/')));
            cookies[(parts[0].Substring(0, eq), cookiePath)] = parts[0].Substring(eq + 1);
        }
        return r;
    }

    public HttpResponseMessage Get(string url, string host = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        // Overriding Host lets a test ask the same server for a page under another host name.
        if (host != null) request.Headers.Host = host;
        return Send(request);
    }

    /// <summary>
    /// Fails the test unless the GET answers 200, so an unexpected redirect shows up with its
    /// status and body in the message.
    /// </summary>
    public string Page(string url)
    {
        var r = Get(url);
        string html = r.Content.ReadAsStringAsync().Result;
        Assert.True(r.StatusCode == HttpStatusCode.OK, url + ": " + r.StatusCode + " " + html);
        return html;
    }

    public HttpResponseMessage Post(string url, string html, Dictionary<string, string> fields, byte[] file = null, string fileField = null)
    {
        // Only hidden inputs written with attributes in exactly the order type, name, id, value
        // are picked up; values are HTML-decoded back to the text the server rendered, and a
        // repeated name makes ToDictionary throw.
        var form = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // Test fields replace scraped ones of the same name, buttons included.
        foreach (var f in fields) form[f.Key] = f.Value;
        HttpContent content = new FormUrlEncodedContent(form);
        // With a file the body becomes multipart: each field as a string part and the bytes under
        // fileField with a fixed file name.
        if (file != null)
        {
            var multipart = new MultipartFormDataContent();
            foreach (var f in form) multipart.Add(new StringContent(f.Value), f.Key);
            multipart.Add(new ByteArrayContent(file), fileField, "signature.png");
            content = multipart;
        }
        return Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
    }

    public static string Location(HttpResponseMessage r) => r.Headers.Location?.ToString();

    /// <summary>
    /// Fetches the login page first so its hidden fields go with the post; "pw" is the password
    /// Site gives every seeded user.
    /// </summary>
    public HttpResponseMessage SignIn(string email, string login = "Login.aspx") =>
        Post(login, Page(login), new() { ["txtEmail"] = email, ["txtPassword"] = "pw", ["btnLogin"] = "Sign in" });

    public static Browser As(string email)
    {
        var b = new Browser();
        Assert.Contains("Signed in as", b.SignIn(email).Content.ReadAsStringAsync().Result);
        return b;
    }
}

[Collection("site")]
public class PageTests
{
    readonly Site site;
    public PageTests(Site site) { this.site = site; }

    string Admin => site.Db + "@admin.example";
    string Plain => site.Db + "@user.example";

    /// <summary>
    /// The bsadmin user's sign-in stops at a redirect to SMS verification, which the caller then
    /// finishes or fails.
    /// </summary>
    static (Browser, HttpResponseMessage) BSAdminSignIn()
    {
        var b = new Browser();
        var r = b.SignIn("bsadmin@admin.example");
        Assert.Equal("/SMSVerificationPage.aspx", Browser.Location(r));
        return (b, r);
    }

    static string LastSmsCode()
    {
        // Each SMS the site sends is a file in this folder; the last by file name is taken as the
        // newest.
        string dir = Path.Combine(Site.Root, "001_WebSite", "src", "WebSite", "App_Data", "sms");
        string sms = File.ReadAllText(new DirectoryInfo(dir).GetFiles().OrderBy(f => f.Name).Last().FullName);
        // The text must begin with the phone number Site gave the bsadmin user, and the code is
        // the six digits at its very end.
        Assert.StartsWith("+10001\n", sms);
        return Regex.Match(sms, @"\d{6}$").Value;
    }

    [Fact]
    public void BSAdmin_SignsInWithTheSmsCodeAndSeesCustomers()
    {
        var (b, _) = BSAdminSignIn();
        // Before the code is verified, protected pages redirect to sign-in with the escaped
        // original path as ReturnUrl.
        Assert.Equal("/Login.aspx?ReturnUrl=%2fBSCustomers.aspx", Browser.Location(b.Get("BSCustomers.aspx")));
        Assert.Equal("/Login.aspx?ReturnUrl=%2fAssignGroups%2f1", Browser.Location(b.Get("AssignGroups/1")));
        string html = b.Page("SMSVerificationPage.aspx");
        Assert.Contains("images/BSLogo.png", html);
        var r = b.Post("SMSVerificationPage.aspx", html, new() { ["txtVerificationCode"] = LastSmsCode(), ["btnVerify"] = "Verify" });
        Assert.Equal("/BSCustomers.aspx", Browser.Location(r));
        string customers = b.Page("BSCustomers.aspx");
        Assert.Contains("webServicePath = 'http://127.0.0.1:8080/WebApi/Data.asmx';", customers);
        Assert.Contains("images/BSLogo.png", customers);
        Assert.Contains(">Drivers</option>", b.Page("AssignGroups/" + site.PlainUserID));
        Assert.Contains("images/ClockmanLogoBig.png", b.Get("BSCustomers.aspx", "clockman.portal.example:8080").Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void Verification_WrongCodeOrOtherUsersGoBackToSignIn()
    {
        var (b, _) = BSAdminSignIn();
        // Seven characters cannot equal a six-digit code; the failed check also drops the
        // half-finished sign-in, as the next assertion shows.
        var r = b.Post("SMSVerificationPage.aspx", b.Page("SMSVerificationPage.aspx"), new() { ["txtVerificationCode"] = "000000x", ["btnVerify"] = "Verify" });
        Assert.Equal("/Login.aspx?BSAVCFailed=1", Browser.Location(r));
        Assert.Equal("/Login.aspx?ReturnUrl=%2fBSCustomers.aspx", Browser.Location(b.Get("BSCustomers.aspx")));
        var plain = Browser.As(Admin);
        Assert.Equal("/Login.aspx", Browser.Location(plain.Get("SMSVerificationPage.aspx")));
        Assert.Equal("/Login.aspx", Browser.Location(plain.Get("BSCustomers.aspx")));
        Assert.Contains("Wrong email or password.", new Browser().Post("Login.aspx", new Browser().Page("Login.aspx"), new() { ["txtEmail"] = Admin, ["txtPassword"] = "bad", ["btnLogin"] = "Sign in" }).Content.ReadAsStringAsync().Result);
        var anonymous = new Browser();
        Assert.Equal("/Login.aspx?ReturnUrl=%2fAssignGroups%2f1", Browser.Location(anonymous.Get("AssignGroups/1")));
        Assert.Equal("/AssignGroups/1", Browser.Location(anonymous.SignIn(Admin, "Login.aspx?ReturnUrl=%2fAssignGroups%2f1")));
    }

    [Fact]
    public void AssignGroups_AddsAndRemovesAGroup()
    {
        var b = Browser.As(Admin);
        string url = "AssignGroups/" + site.PlainUserID;
        string html = b.Page(url);
        Assert.Contains(Plain, html);
        string drivers = Regex.Match(html, "<option value=\"(\\d+)\">Drivers</option>").Groups[1].Value;
        html = b.Post(url, html, new() { ["lbAvailableGroups"] = drivers, ["btnAdd"] = "Add" }).Content.ReadAsStringAsync().Result;
        Assert.Matches("name=\"lbAssignedGroups\"[^>]*>\\s*<option value=\"" + drivers + "\">Drivers</option>\\s*</select>", html);
        html = b.Post(url, html, new() { ["lbAssignedGroups"] = drivers, ["btnRemove"] = "Remove" }).Content.ReadAsStringAsync().Result;
        Assert.Matches("name=\"lbAssignedGroups\"[^>]*>\\s*</select>", html);
        Assert.Contains("Drivers", html);
        // Add and Remove with nothing selected change nothing
        foreach (string button in new[] { "btnAdd", "btnRemove" })
        {
            // Only the button is posted, so no list value is selected; each reply must be 200 and
            // its HTML feeds the next post.
            var r = b.Post(url, html, new() { [button] = button });
            html = r.Content.ReadAsStringAsync().Result;
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        }
        Assert.Matches("name=\"lbAssignedGroups\"[^>]*>\\s*</select>", html);
        // a user of another customer is not the admin's to change
        int other = Convert.ToInt32(site.Scalar("bs_Base", "INSERT INTO tblBSCustomers (Name, DBName) VALUES ('Other', 'bsc_other'); INSERT INTO ctUser (CustomerID, Email) VALUES (SCOPE_IDENTITY(), 'someone@other.example'); SELECT SCOPE_IDENTITY()"));
        html = b.Page("AssignGroups/" + other);
        Assert.DoesNotContain("someone@other.example", html);
        Assert.DoesNotContain("lbAssignedGroups", html);
        // Page asserts 200, so the plain user's refusal comes as a normal page whose message has a
        // backslash-escaped apostrophe and no group list.
        string refused = Browser.As(Plain).Page(url);
        Assert.Contains("You don\\'t have permissions required for this action.", refused);
        Assert.DoesNotContain("lbAssignedGroups", refused);
    }

    [Fact]
    public void UserSignature_StoresTheImageThatSignatureServes()
    {
        var b = Browser.As(Admin);
        // The same ID serves both URLs because Site made the signature row's ID equal to the
        // admin's user ID.
        string url = "UserSignature/" + site.AdminID;
        string html = b.Page(url);
        Assert.Contains("value=\"J. Smith\"", html);
        Assert.Contains("<img src='http://127.0.0.1:8080/signature/" + site.AdminID + "' />", html);
        Assert.Empty(b.Get("signature/" + site.AdminID).Content.ReadAsByteArrayAsync().Result);
        byte[] image = Convert.FromBase64String(ServiceTests.Png);
        html = b.Post(url, html, new() { ["txtSignatureTyped"] = "Jane Smith", ["btnSave"] = "Save" }, image, "afuSignature").Content.ReadAsStringAsync().Result;
        Assert.Contains("Signature was successfully stored.", html);
        Assert.Contains("value=\"Jane Smith\"", html);
        Assert.Equal(image, b.Get("signature/" + site.AdminID).Content.ReadAsByteArrayAsync().Result);
        Assert.Contains("You don\\'t have permissions", Browser.As(Plain).Page(url));
    }

    /// <summary>
    /// Posts a string like "a=1&amp;b=2" as form fields to a web service method; the empty page
    /// adds no hidden fields. Values go as written without URL decoding, a part with a second '='
    /// keeps only the text before it, and a repeated key throws.
    /// </summary>
    static string Save(Browser b, string method, string form) =>
        b.Post("WebApi/Data.asmx/" + method, "", form.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1])).Content.ReadAsStringAsync().Result;

    [Fact]
    public void EditFieldsFilter_StoresTheFilterTick()
    {
        var b = Browser.As(Admin);
        string html = b.Page("EditFieldsFilter/103");
        Assert.Contains("Task notes", html);
        Assert.Contains("SaveFilterFields();", html);
        // Unticked, the checkbox tag ends with two spaces before "/>"; once ticked, "checked"
        // fills that gap, as the check after the save expects.
        string noteId = Regex.Match(html, "<td>Note</td><td><input type=\"checkbox\" id=\"(\\d+)\" onclick=\"ffChanged\\(this, 3, \\d+\\);\"  />").Groups[1].Value;
        Assert.NotEmpty(noteId);
        Assert.Contains(">true<", Save(b, "SaveField", "moduleID=3&fieldID=" + noteId + "&setting=IsFilter&value=true"));
        Assert.Contains("id=\"" + noteId + "\" onclick=\"ffChanged(this, 3, " + noteId + ");\" checked />", b.Page("EditFieldsFilter/103"));
        var plain = Browser.As(Plain);
        html = plain.Page("EditFieldsFilter/103");
        Assert.Contains("Only Customer Administrators can manage fields!", html);
        Assert.DoesNotContain("SaveFilterFields();", html);
        Assert.Contains(">false<", Save(plain, "SaveField", "moduleID=3&fieldID=" + noteId + "&setting=IsFilter&value=false"));
    }

    [Fact]
    public void EditFieldsGrid_StoresTheGridTickAndTheOrder()
    {
        var b = Browser.As(Admin);
        string html = b.Page("EditFieldsGrid/103");
        string[] Order(string page) => Regex.Matches(page, "<tr><td>\\d+</td><td>(\\w+)</td>").Select(m => m.Groups[1].Value).ToArray();
        // The initial order follows the FieldOrder values seeded for module 3.
        Assert.Equal(new[] { "Task", "Note", "Author" }, Order(html));
        string authorId = Regex.Match(html, "<td>Author</td><td><input type=\"checkbox\" id=\"(\\d+)\"").Groups[1].Value;
        Assert.Contains(">true<", Save(b, "SaveField", "moduleID=3&fieldID=" + authorId + "&setting=IsGrid&value=true"));
        // Author moves up past Note; Task, already first in the list, cannot move up and the
        // service answers false.
        Assert.Contains(">true<", Save(b, "MoveField", "moduleID=3&fieldID=" + authorId + "&up=true"));
        Assert.Contains(">false<", Save(b, "MoveField", "moduleID=3&fieldID=" + Regex.Match(html, "<td>Task</td><td><input type=\"checkbox\" id=\"(\\d+)\"").Groups[1].Value + "&up=true"));
        html = b.Post("EditFieldsGrid/103", html, new() { ["btnReload"] = "Reload" }).Content.ReadAsStringAsync().Result;
        Assert.Equal(new[] { "Task", "Author", "Note" }, Order(html));
        Assert.Contains("id=\"" + authorId + "\" onclick=\"gfChanged(this, 3, " + authorId + ");\" checked", html);
    }

    [Fact]
    public void PDFExport_ShowsTheFilteredRowsInTheAskedOrder()
    {
        var b = Browser.As(Admin);
        string html = b.Page("PDFExport/101?params=" + Uri.EscapeDataString("{\"sortField\":\"Name\",\"sortOrder\":\"desc\",\"filterData\":[{\"FieldName\":\"Name\",\"DetailValue\":\"oor\"}]}"));
        Assert.Contains("Tasks Report", html);
        Assert.Contains("<div class=\"well\">Task name: oor</div>", html);
        Assert.Contains("<tr><th>Task name</th><th>Code</th></tr>", html);
        var names = Regex.Matches(html, "<tr><td>([^<]*)</td>").Select(m => m.Groups[1].Value).ToList();
        // Of the seeded tasks only "Fix door" and "Clean floor" contain "oor", and descending by
        // name puts "Fix door" first.
        Assert.Equal(new[] { "Fix door", "Clean floor" }, names);
    }
}
