/*
 * Reads a report's sort and filter settings by populating its own public fields from the posted
 * JSON. Null, empty or whitespace JSON leaves sortField and sortOrder null and filterData an empty
 * list.
 */
using BSDAL.entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BSDAL.common
{
    /// <summary>
    /// A report's sort and filter, posted as JSON: {"sortField":"..","sortOrder":"asc|desc","filterData":[{"FieldName":"..","DetailValue":".."}]}
    /// </summary>
    public class ReportFilter
    {
        public string sortField;
        public string sortOrder;
        public List<eModuleField> filterData = new List<eModuleField>();

        public ReportFilter(string json)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                JsonConvert.PopulateObject(json, this);
            }
        }
    }
}
