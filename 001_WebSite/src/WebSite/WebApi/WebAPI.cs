/*
 * Plain data classes that the web API serializes as JSON. ServiceResponse carries a result flag,
 * an error and a record ID. NameValue carries a pair. GridResult carries one page of rows with the
 * page number, total pages and total records, and each row holds an id and its cell strings.
 * DetailJSON carries a record's module, template, fields and rendered HTML. The lower-case
 * property names serve as the JSON keys.
 */
using BSDAL.entities;
using System.Collections.Generic;

namespace WebSite.WebAPI
{
    public class ServiceResponse
    {
        public bool Processed { get; set; }
        public string ErrorMessage { get; set; }
        public int RecordId { get; set; }
    }

    public class NameValue
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// One page of grid rows in the jqGrid JSON shape.
    /// </summary>
    public class GridResult
    {
        public int page { get; set; }
        public int total { get; set; }
        public int records { get; set; }
        public List<GridRow> rows { get; set; }
    }

    public class GridRow
    {
        public int id { get; set; }
        public List<string> cell { get; set; }
    }

    public class DetailJSON
    {
        public int ID { get; set; }
        public int moduleID { get; set; }
        public int templateID { get; set; }
        public List<eModuleField> fields { get; set; }
        public string HTMLResponse { get; set; }
    }
}
