/*
 * Streams a job's quote, VAT form or pack as a downloadable PDF, chosen by the "type" and "ID"
 * query values. GeneratePDF writes the bytes to a uniquely named temporary file under Download and
 * sends that file as an attachment under the name the generator returns. It then deletes the
 * temporary file and ends the response.
 */
using log4net;
using Lormerix.GeneratePDF;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class LormerixPrint : System.Web.UI.Page
    {
        public ILog logger = LogManager.GetLogger("LormerixPrint");
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing type becomes "N/A", which matches no branch in GeneratePDF.
            var type = Request.QueryString["type"] ?? "N/A";

            if (!string.IsNullOrWhiteSpace(Request.QueryString["ID"]))
            {
                GeneratePDF(int.Parse(Request.QueryString["ID"]), type);
            }
        }

        protected void GeneratePDF(int jobId, string type)
        {
            PDFGenerator pdfGenerator = new PDFGenerator();
            string filename = "lormerix.pdf";
            // A GUID prefix of 32 hex digits keeps concurrent requests from writing to the same
            // temporary file.
            string path = Path.Combine(Server.MapPath("Download"), Guid.NewGuid().ToString("N") + "_" + filename);
            byte[] pdfBytes = null;
            if(type.Equals("quote", StringComparison.InvariantCultureIgnoreCase))
            {
                pdfBytes = pdfGenerator.QuoteToPdf(jobId, true, out filename, ConfigurationManager.AppSettings["PdfImagePath"], false).ToArray();
            }
            else if(type.Equals("vat", StringComparison.InvariantCultureIgnoreCase))
            {
                pdfBytes = pdfGenerator.VatFormToPdf(jobId, out filename, ConfigurationManager.AppSettings["PdfImagePath"]).ToArray();
            }
            else if (type.Equals("pack", StringComparison.InvariantCultureIgnoreCase))
            {
                pdfBytes = pdfGenerator.PackToPdf(jobId, false, out filename, ConfigurationManager.AppSettings["PdfImagePath"], false).ToArray();
            }

            File.WriteAllBytes(path, pdfBytes);
            Response.ContentType = "application/pdf";

            // When a branch ran, filename holds the name the generator returned through its out
            // parameter rather than the initial "lormerix.pdf".
            Response.AppendHeader("Content-Disposition", string.Format("attachment; filename={0}", filename));
            // WriteFile with readIntoMemory true loads the whole file, so the delete on the next
            // line happens after the bytes are buffered.
            Response.WriteFile(path, true);
            File.Delete(path);
            Response.End();
        }
    }
}
