// iTextSharp stand-in: NOT iTextSharp (the package is not served here). Only what LormerixPdfMail calls:
// PdfReader over a PDF stream and PdfEncryptor.Encrypt, which encrypts the PDF with the passwords through PDFsharp.
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal readonly PdfDocument Document;

        public PdfReader(Stream input)
        {
            Document = PdfSharp.Pdf.IO.PdfReader.Open(input, PdfDocumentOpenMode.Modify);
        }
    }

    public static class PdfEncryptor
    {
        /// <summary>strength: 128-bit key (else 40-bit); permissions: the PDF permission bits (print 4, modify 8, copy 16, annotate 32).</summary>
        public static void Encrypt(PdfReader reader, Stream os, bool strength, string userPassword, string ownerPassword, int permissions)
        {
            PdfDocument document = reader.Document;
            if (strength)
            {
                document.SecurityHandler.SetEncryptionToV2With128Bits();
            }
            else
            {
                document.SecurityHandler.SetEncryptionToV1();
            }
            document.SecuritySettings.UserPassword = userPassword;
            document.SecuritySettings.OwnerPassword = ownerPassword;
            document.SecuritySettings.PermitPrint = (permissions & 4) != 0;
            document.SecuritySettings.PermitModifyDocument = (permissions & 8) != 0;
            document.SecuritySettings.PermitExtractContent = (permissions & 16) != 0;
            document.SecuritySettings.PermitAnnotations = (permissions & 32) != 0;
            document.Save(os, false);
        }
    }
}
