/*
 * Builds simple text-only PDFs for one job: a quote, a VAT declaration and a job pack. Each public
 * method loads the job row through Job and sets the download file name from QuoteNo. It then
 * assembles plain lines from Heading, its own text and, if asked, Prices, and hands them to Pdf.
 * Pdf draws an optional logo and a bold title, then lays the lines out top to bottom with
 * PDFsharp, starting a new page when a line would cross the bottom margin. The static constructor
 * makes PDFsharp load its fonts through the nested resolver, which reads DejaVu TrueType files
 * from a fixed folder.
 */
using BSDAL.common;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity.Core.EntityClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Hosting;

namespace Lormerix.GeneratePDF
{
    /// <summary>
    /// The PDFs of a Lormerix job (quote, VAT form, job pack), made from the job's data in the Lormerix database.
    /// </summary>
    public class PDFGenerator
    {
        /// <summary>
        /// Runs once per process before the class is first used; it installs the resolver only when
        /// none is set, so a resolver installed earlier elsewhere is kept.
        /// </summary>
        static PDFGenerator()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        static string ConString
        {
            // The config entry is an Entity Framework connection string, so only its inner
            // provider string is taken out and passed to DB.Query.
            get { return new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["bsc_LormerixEntities"].ConnectionString).ProviderConnectionString; }
        }

        static DataRow Job(int jobId)
        {
            // The LEFT JOIN keeps a job that has no matching tblUser row; UserName is then DBNull,
            // and the "Prepared by: " line ends up blank.
            DataTable dt = DB.Query(ConString, "SELECT j.*, u.Name AS UserName FROM tblJobs j LEFT JOIN tblUser u ON u.BSUserId = j.UserId WHERE j.Id = @p0", jobId);
            if (dt.Rows.Count == 0)
            {
                throw new ArgumentException("Job " + jobId + " was not found.");
            }
            return dt.Rows[0];
        }

        /// <summary>
        /// Multiplies Price by rate and formats it with thousands separators and two decimals,
        /// whatever the server culture: Price 1000 gives "1,000.00" at rate 1, "200.00" at 0.2 and
        /// "1,200.00" at 1.2.
        /// </summary>
        static string Money(DataRow job, decimal rate = 1)
        {
            return (DB.Get<decimal>(job, "Price") * rate).ToString("N2", CultureInfo.InvariantCulture);
        }

        static List<string> Heading(DataRow job)
        {
            return new List<string> { "Customer: " + job["CustomerName"], "Site address: " + job["SiteAddress"], "Prepared by: " + job["UserName"], "" };
        }

        static List<string> Prices(DataRow job)
        {
            decimal rate = DB.Get<decimal>(job, "VatRate");
            // VatRate is a percentage, so it is divided by 100: at 20 the lines read "VAT 20%:
            // 200.00" and "Total: 1,200.00"; the 0.## format drops trailing zeros, so 17.50 prints
            // as 17.5.
            return new List<string> { "", "Price: " + Money(job), string.Format(CultureInfo.InvariantCulture, "VAT {0:0.##}%: {1}", rate, Money(job, rate / 100)), "Total: " + Money(job, 1 + rate / 100) };
        }

        public MemoryStream QuoteToPdf(int jobId, bool showPrices, out string fileName, string imagePath, bool draft)
        {
            DataRow job = Job(jobId);
            fileName = "Quote_" + job["QuoteNo"] + ".pdf";
            List<string> lines = Heading(job);
            lines.Add(Convert.ToString(job["Description"]));
            // With showPrices false an empty list is concatenated, so the quote ends at the
            // description.
            return Pdf("Quote " + job["QuoteNo"], lines.Concat(showPrices ? Prices(job) : new List<string>()), imagePath, draft);
        }

        public MemoryStream VatFormToPdf(int jobId, out string fileName, string imagePath)
        {
            DataRow job = Job(jobId);
            fileName = "VAT_" + job["QuoteNo"] + ".pdf";
            List<string> lines = Heading(job);
            lines.Add(string.Format(CultureInfo.InvariantCulture, "I declare that the work at the above address for quote {0} qualifies for VAT at {1:0.##}%.", job["QuoteNo"], DB.Get<decimal>(job, "VatRate")));
            lines.AddRange(new[] { "", "Signed: ____________________", "Date: ____________________" });
            return Pdf("VAT declaration " + job["QuoteNo"], lines, imagePath, false);
        }

        public MemoryStream PackToPdf(int jobId, bool showPrices, out string fileName, string imagePath, bool draft)
        {
            DataRow job = Job(jobId);
            fileName = "Pack_" + job["QuoteNo"] + ".pdf";
            List<string> lines = Heading(job);
            lines.Add(Convert.ToString(job["Description"]));
            lines.Add("");
            lines.Add("Contacts: " + job["Email"]);
            // Each extra contact is indented by ten spaces so it lines up under the first address,
            // which follows the ten-character "Contacts: " label; ORDER BY Id keeps the order in
            // which contacts were added.
            lines.AddRange(DB.Query(ConString, "SELECT Email FROM tblJobContact WHERE JobId = @p0 ORDER BY Id", jobId).Rows.Cast<DataRow>().Select(r => "          " + r["Email"]));
            return Pdf("Job pack " + job["QuoteNo"], lines.Concat(showPrices ? Prices(job) : new List<string>()), imagePath, draft);
        }

        static MemoryStream Pdf(string title, IEnumerable<string> lines, string imagePath, bool draft)
        {
            var document = new PdfDocument();
            document.Info.Title = title;
            PdfPage page = document.AddPage();
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                double y = 50;
                // A path starting with "~" is app-relative and is mapped to disk; any other path
                // is used as given. The logo is skipped when no path is given or the file is
                // missing.
                string logo = string.IsNullOrEmpty(imagePath) ? null : Path.Combine(imagePath.StartsWith("~") ? HostingEnvironment.MapPath(imagePath) : imagePath, "BSLogo.png");
                if (logo != null && File.Exists(logo))
                {
                    using (XImage image = XImage.FromFile(logo))
                    {
                        gfx.DrawImage(image, 50, y, 120, 36);
                    }
                    y += 50;
                }
                // y is raised by 20 inside the call because DrawString places the text baseline
                // there: 70 without a logo, or 120 below it.
                gfx.DrawString(title + (draft ? " (DRAFT)" : ""), new XFont("DejaVu Sans", 18, XFontStyleEx.Bold), XBrushes.Black, 50, y += 20);
                var font = new XFont("DejaVu Sans", 11);
                var text = new XTextFormatter(gfx);
                y += 20;
                foreach (string line in lines)
                {
                    // Estimates the wrapped height: the text width at 11pt divided by the usable
                    // width (page width less two 50pt margins), rounded up, at least one line,
                    // times 15pt. A 1000pt line on a 495pt-wide column takes ceil(2.02) = 3 lines,
                    // or 45pt. An empty line still takes 15pt, which is how blank spacer lines
                    // work.
                    double height = Math.Max(1, Math.Ceiling(gfx.MeasureString(line, font).Width / (page.Width.Point - 100))) * 15;
                    if (y + height > page.Height.Point - 50)
                    {
                        // the line goes on a new page
                        page = document.AddPage();
                        // Later lines draw through a formatter on the new page, while measuring
                        // still uses the first page's graphics, which only supply font metrics.
                        text = new XTextFormatter(XGraphics.FromPdfPage(page));
                        y = 50;
                    }
                    // The formatter wraps the text inside the 50pt-margined rectangle whose height
                    // was estimated above.
                    text.DrawString(line, font, XBrushes.Black, new XRect(50, y, page.Width.Point - 100, height));
                    y += height;
                }
            }
            var ms = new MemoryStream();
            // Passing false leaves the stream open so the caller can read the PDF from it.
            document.Save(ms, false);
            return ms;
        }

        class DejaVuFontResolver : IFontResolver
        {
            const string Folder = "/usr/share/fonts/truetype/dejavu/";

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                // Every family name resolves to DejaVuSans, or to DejaVuSans-Bold when bold is
                // asked for; the italic flag does not change the face.
                return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
            }

            public byte[] GetFont(string faceName)
            {
                // The face name from ResolveTypeface plus ".ttf" is read from the folder; a
                // missing file throws here, while the PDF is being drawn.
                return File.ReadAllBytes(Folder + faceName + ".ttf");
            }
        }
    }
}
