/*
 * Integration tests that drive the running site over HTTP for the job printing and PDF mail pages.
 * Each test creates its own job in the customer database, with a quote number unique to the test
 * instance. The tests then read the returned or mailed PDFs as text through the pdftotext tool.
 * The shared "site" collection fixture provides the site, database access and signed-in browsers.
 */
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class LormerixTests
{
    readonly Site site;
    /// <summary>
    /// Ticks make the quote number unique to each test instance, so file names and mail subjects
    /// from different tests do not clash.
    /// </summary>
    readonly string quoteNo = "Q-" + DateTime.Now.Ticks;
    const string Password = "S3cret-pdf";

    public LormerixTests(Site site) { this.site = site; }

    Browser SignedIn => Browser.As(site.Db + "@admin.example");

    int Job(string email, params string[] contacts)
    {
        // A random user ID keeps each inserted tblUser row from colliding with earlier runs.
        int user = Random.Shared.Next(1, int.MaxValue);
        // The setting with Id 1 is inserted only when missing, and the password tests later open
        // the mailed PDFs with Password, so they rely on that row holding it.
        site.Exec("bsc_Lormerix", "INSERT INTO tblSetting (Id, value) SELECT 1, @p0 WHERE NOT EXISTS (SELECT 1 FROM tblSetting WHERE Id = 1); INSERT INTO tblUser (BSUserId, Name) VALUES (@p1, 'Ann Estimator')", Password, user);
        // A price of 1000.00 at VAT rate 20 gives the expected "Total: 1,200.00".
        int id = Convert.ToInt32(site.Scalar("bsc_Lormerix", "INSERT INTO tblJobs (UserId, QuoteNo, SiteAddress, Email, CustomerName, Description, Price, VatRate) VALUES (@p0, @p1, '1 High Street', @p2, 'Bob Client', 'Replace the roof', 1000.00, 20); SELECT SCOPE_IDENTITY()", user, quoteNo, email));
        foreach (string c in contacts) site.Exec("bsc_Lormerix", "INSERT INTO tblJobContact (JobId, Email) VALUES (@p0, @p1)", id, c);
        return id;
    }

    static (int, string) PdfText(byte[] pdf, string password = null)
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, pdf);
        // -upw passes the user password, empty when none is given, and "-" writes the text to
        // stdout. A PDF that cannot be opened gives a non-zero exit code.
        var p = Process.Start(new ProcessStartInfo("pdftotext") { ArgumentList = { "-upw", password ?? "", file, "-" }, RedirectStandardOutput = true, RedirectStandardError = true });
        string text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, text);
    }

    [Fact]
    public void Print_DownloadsEachPdfOfTheJob()
    {
        int id = Job("bob@client.example", "site@client.example");
        // An anonymous request is sent to the login page with the original address URL-encoded in
        // ReturnUrl.
        Assert.Equal("/Login.aspx?ReturnUrl=%2fLormerixPrint.aspx%3fID%3d" + id + "%26type%3dquote", Browser.Location(new Browser().Get("LormerixPrint.aspx?ID=" + id + "&type=quote")));
        var b = SignedIn;
        string Pdf(string type, string name, Browser other = null)
        {
            var r = (other ?? b).Get("LormerixPrint.aspx?ID=" + id + "&type=" + type);
            Assert.Equal("application/pdf", r.Content.Headers.ContentType.MediaType);
            // The attachment name must be the document prefix, an underscore and the quote number.
            Assert.Equal("attachment; filename=" + name + "_" + quoteNo + ".pdf", string.Join("", r.Content.Headers.GetValues("Content-Disposition")));
            var (code, text) = PdfText(r.Content.ReadAsByteArrayAsync().Result);
            Assert.Equal(0, code);
            Assert.Contains("Bob Client", text);
            Assert.Contains("1 High Street", text);
            return text;
        }
        string quote = Pdf("quote", "Quote");
        Assert.Contains("Quote " + quoteNo, quote);
        Assert.Contains("Total: 1,200.00", quote);
        Assert.Contains("for VAT at 20%.", Pdf("vat", "VAT"));
        string pack = Pdf("pack", "Pack");
        Assert.Contains("site@client.example", pack);
        // downloads at the same time, each in its own session, each get their own PDF
        var users = Enumerable.Range(0, 8).Select(_ => SignedIn).ToArray();
        // Eight separate sessions download at once, alternating quote and VAT form; each response
        // must carry its own document's text.
        Parallel.For(0, 8, i => Assert.Contains(i % 2 == 0 ? "Total: 1,200.00" : "for VAT at 20%.", Pdf(i % 2 == 0 ? "quote" : "vat", i % 2 == 0 ? "Quote" : "VAT", users[i])));
        // The pack downloaded earlier must not show any prices.
        Assert.DoesNotContain("Total:", pack);
        // Without a job ID the page must not return a PDF body.
        Assert.DoesNotContain("%PDF", b.Page("LormerixPrint.aspx"));
    }

    [Fact]
    public void Print_PackOfManyContactsGoesOnToMorePages()
    {
        // Eighty contact lines after the heading are more than one page can hold.
        int id = Job("bob@client.example", Enumerable.Range(1, 80).Select(i => "contact" + i + "@client.example").ToArray());
        var (code, text) = PdfText(SignedIn.Get("LormerixPrint.aspx?ID=" + id + "&type=pack").Content.ReadAsByteArrayAsync().Result);
        Assert.Equal(0, code);
        Assert.Contains("contact80@client.example", text);
        // pdftotext separates pages with a form feed; after trailing ones are trimmed, a form feed
        // that remains means at least two pages.
        Assert.Contains("\f", text.TrimEnd('\f'));
    }

    static byte[] Attachment(string mail, string name) =>
        Convert.FromBase64String(Regex.Match(mail, "name=\"?" + Regex.Escape(name) + "\"?[\\s\\S]*?\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+)").Groups[1].Value.Replace("\r", "").Replace("\n", ""));

    [Fact]
    public void PdfMail_SendsTheEncryptedPdfsThenThePassword()
    {
        int id = Job("bob@client.example", "site@client.example");
        Assert.Equal("/Login.aspx?ReturnUrl=%2fLormerixPdfMail.aspx%3fID%3d" + id, Browser.Location(new Browser().Get("LormerixPdfMail.aspx?ID=" + id)));
        var r = SignedIn.Get("LormerixPdfMail.aspx?ID=" + id);
        Assert.Equal("/jobs?OP=email&res=True", Browser.Location(r));
        // The first mail's subject is the quote number, " - " and the site address.
        string mail = Mail.WaitFor(quoteNo + " - 1 High Street");
        Assert.Contains("site@client.example", mail);
        byte[] quote = Attachment(mail, "Quote.pdf");
        // Opening the attachment without a password must fail, which shows it is encrypted.
        Assert.NotEqual(0, PdfText(quote).Item1);
        Assert.Contains("Quote " + quoteNo, PdfText(quote, Password).Item2);
        Assert.Contains("for VAT at 20%.", PdfText(Attachment(mail, "Vat.pdf"), Password).Item2);
        // The password arrives in a separate, second mail sent to the job's address.
        string second = Mail.WaitFor("Password is: " + Password);
        Assert.Contains("bob@client.example", second);
    }

    [Fact]
    public void PdfMail_WithoutAnAddressReportsFailure()
    {
        // A job with no email address makes the mail page redirect with res=False.
        int id = Job(null);
        Assert.Equal("/jobs?OP=email&res=False", Browser.Location(SignedIn.Get("LormerixPdfMail.aspx?ID=" + id)));
    }
}
