using System.Configuration;
using System.Data.Entity.Core.Objects;

namespace WebSite
{
    /// <summary>
    /// The Lormerix customer's database (connection string bsc_LormerixEntities in Web.config).
    /// </summary>
    public class bsc_LormerixEntities : ObjectContext
    {
        public bsc_LormerixEntities() : base("name=bsc_LormerixEntities") { }
    }
}

namespace PDF
{
    public static class Config
    {
        /// <summary>The folder (app-relative) the mailed PDFs are written to, one folder a job.</summary>
        public static string UploadPath
        {
            get { return ConfigurationManager.AppSettings["UploadPath"]; }
        }
    }
}
