/*
 * Carries a module's grid setup: its fields, column headers and per-column settings, plus the
 * template id, rows per page, and default sort column and order.
 */
using BSDAL.entities;
using log4net;
using Newtonsoft.Json;
using QRCoder;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using WebSite.WebAPI;

namespace Lantalio.MobileIntegration.objects
{
    public class GridJSON
    {
        public List<eModuleFieldFilter> fields { get; set; }
        public List<string> colNames { get; set; }
        public List<colModel> colModel { get; set; }

        public int templateID { get; set; }
        public int gridRowNum { get; set; }
        public string defaultSortColumn { get; set; }
        public string defaultSortOrder { get; set; }
    }
}
