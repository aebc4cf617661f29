/*
 * Emails a job's quote and VAT form as password-protected PDFs, then sends the password in a
 * second mail. Page_Load reads the job id from the query string and gathers recipients from the
 * job's email and its job contacts. It builds the subject from the quote number and site address,
 * then redirects to the jobs list with the outcome. SendEmailPdf generates both PDFs through
 * GeneratePDF and writes each to the job's upload folder. It then encrypts each into a new file
 * with the password read from the settings table and deletes the plain copy. The encrypted files
 * remain on disk after sending.
 */
using Lormerix.GeneratePDF;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PDF;
using iTextSharp.text.pdf;



namespace WebSite
{
    public partial class LormerixPdfMail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(Request.QueryString["ID"]))
            {
                // int.Parse throws on a non-numeric ID, and that exception is not caught here,
                // unlike failures inside SendEmailPdf.
                int id = int.Parse(Request.QueryString["ID"]);
                var db = new bsc_LormerixEntities();
                // ExecuteStoreQuery passes id as the {0} parameter; the job email and every
                // contact email end up in one list, and an address present in both is kept twice.
                var emails = db.ExecuteStoreQuery<string>("select J.Email from dbo.tblUser u (nolock) join dbo.tblJobs j (nolock) on j.UserId = u.BSUserId where j.Id = {0}", id).ToList();
                emails.AddRange(db.ExecuteStoreQuery<string>("select Email from tblJobContact where JobId = {0}", id).ToList());

                // The subject is "quote number - site address"; FirstOrDefault gives null when no
                // job matches.
                var subject = db.ExecuteStoreQuery<string>("select j.QuoteNo +' - '+ J.SiteAddress from dbo.tblUser u (nolock) join dbo.tblJobs j (nolock) on j.UserId = u.BSUserId where j.Id = {0}", id).FirstOrDefault();
                var result = SendEmailPdf(id, emails, subject);

                // res carries the bool from SendEmailPdf as text, e.g. "~/jobs?OP=email&res=True"
                // after a successful send.
                Response.Redirect(string.Format("~/jobs?OP=email&res={0}", result));
            }
        }

        protected bool SendEmailPdf(int id, List<string> emails, string subject)
        {
            try
            {
                var db = new bsc_LormerixEntities();
                // The password is the value of setting row 1 and protects both files.
                var password = db.ExecuteStoreQuery<string>("select value from dbo.tblSetting (nolock) where Id = {0}", 1).FirstOrDefault();

                // The job id is read again from the query string; when called from Page_Load it
                // equals id.
                var quoteFile = GeneratePDF(int.Parse(Request.QueryString["ID"]), "quote");
                var vatFile = GeneratePDF(int.Parse(Request.QueryString["ID"]), "vat");

                // Files are grouped per job under Config.UploadPath, e.g. job 42 writes into
                // "<UploadPath>/42", which is created on first use.
                if (!System.IO.Directory.Exists(System.Web.Hosting.HostingEnvironment.MapPath(string.Format("{0}/{1}", Config.UploadPath, id))))
                {
                    System.IO.Directory.CreateDirectory(System.Web.Hosting.HostingEnvironment.MapPath(string.Format("{0}/{1}", Config.UploadPath, id)));
                }

               

                // The stamp is day, month, year, then hour on a 12-hour clock with no AM/PM
                // marker, then minutes and seconds; two sends within the same second reuse the
                // same name and WriteAllBytes overwrites the file.
                var fileName = "quote" + DateTime.Now.ToString("ddMMyyyyhhmmss") + ".pdf";
                var path = Path.Combine(Server.MapPath(string.Format("{0}/{1}", Config.UploadPath, id)), fileName);
                System.IO.File.WriteAllBytes(path, quoteFile);

                var newFilename = "quote" + DateTime.Now.ToString("ddMMyyyyhhmmss") + "_Enc.pdf";
                var newFilepath = Path.Combine(Server.MapPath(string.Format("{0}/{1}", Config.UploadPath, id)), newFilename);

                // The plain file is read while the encrypted copy is written; the using blocks
                // close both streams before the plain file is deleted.
                using (Stream input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (Stream output = new FileStream(newFilepath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var reader = new iTextSharp.text.pdf.PdfReader(input);

                    // true selects 128-bit keys in iTextSharp; the same password serves as both
                    // user and owner password, and the last argument is the permissions value.
                    PdfEncryptor.Encrypt(reader, output, true, password, password, 3);
                }

                System.IO.File.Delete(path);

                var vatFileName = "Vat" + DateTime.Now.ToString("ddMMyyyyhhmmss") + ".pdf";
                var vatpath = Path.Combine(Server.MapPath(string.Format("{0}/{1}",  Config.UploadPath, id)), vatFileName);
                System.IO.File.WriteAllBytes(vatpath, vatFile);

                var newFilenameVat = "Vat" + DateTime.Now.ToString("ddMMyyyyhhmmss") + "_Enc.pdf";
                var newFilepathVat = Path.Combine(Server.MapPath(string.Format("{0}/{1}", Config.UploadPath, id)), newFilenameVat);

                using (Stream input = new FileStream(vatpath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (Stream output = new FileStream(newFilepathVat, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var reader = new iTextSharp.text.pdf.PdfReader(input);

                    PdfEncryptor.Encrypt(reader, output, true, password, password, 3);
                }

                System.IO.File.Delete(vatpath);
                
                // The first mail carries both encrypted files, attached as Quote.pdf and Vat.pdf,
                // with an empty HTML body.
                var Msg = new MailMessage();
                foreach (var email in emails)
                {
                    Msg.To.Add(email);
                }
                // Sender e-mail address.
                Msg.From = new MailAddress("alerts@mailer.example", "Lormerix");
                // Message subject
                Msg.IsBodyHtml = true;
                Msg.Subject = subject;
                // Message body
                Msg.Body = "";

                // Each encrypted file is copied into memory and rewound to position 0 so the
                // attachment reads it from the start.
                var stream = new MemoryStream();
                FileStream file = System.IO.File.OpenRead(newFilepath);
                file.CopyTo(stream);
                stream.Seek(0, SeekOrigin.Begin);

                Msg.Attachments.Add(new Attachment(stream, "Quote.pdf"));


                var stream2 = new MemoryStream();
                FileStream file2 = System.IO.File.OpenRead(newFilepathVat);
                file2.CopyTo(stream2);
                stream2.Seek(0, SeekOrigin.Begin);

                Msg.Attachments.Add(new Attachment(stream2, "Vat.pdf"));

                // Your SMTP server address
                SmtpClient smtp = new SmtpClient();

                // Send mail!
                smtp.Send(Msg);


                // A fresh message goes to the same recipients and carries the password in its
                // body, apart from the attachments.
                Msg = new MailMessage();
                foreach (var email in emails)
                {
                    Msg.To.Add(email);
                }
                // Sender e-mail address.
                Msg.From = new MailAddress("alerts@mailer.example", "Lormerix");
                // Message subject
                Msg.IsBodyHtml = true;
                Msg.Subject = "Password for previous correspondence";
                // Message body
                Msg.Body = "Password is: " + password;
                // The parameterless SmtpClient takes its host and credentials from the
                // application's mail configuration.
                smtp = new SmtpClient();
                smtp.Send(Msg);

                return true;
            }
            catch (Exception)
            {
                // Any failure, whether in a query, PDF generation, file I/O or SMTP, yields false,
                // which Page_Load passes on as res=False; files already written stay in place.
                return false;
            }
        }

        /// <summary>
        /// Compares type ignoring case; any value other than quote or vat returns null bytes.
        /// </summary>
        protected byte[] GeneratePDF(int jobId, string type)
        {
            PDFGenerator pdfGenerator = new PDFGenerator();
            string filename = "lormerix.pdf";
            string path = Path.Combine(Server.MapPath("Download"), filename);
            byte[] pdfBytes = null;
            if (type.Equals("quote", StringComparison.InvariantCultureIgnoreCase))
            {
                pdfBytes = pdfGenerator.QuoteToPdf(jobId, true, out filename, ConfigurationManager.AppSettings["PdfImagePath"], false).ToArray();
            }
            else if (type.Equals("vat", StringComparison.InvariantCultureIgnoreCase))
            {
                pdfBytes = pdfGenerator.VatFormToPdf(jobId, out filename, ConfigurationManager.AppSettings["PdfImagePath"]).ToArray();
            }

            return pdfBytes;
        }
    }
}
