/*
 * Describes one field of a module: its column name, header, types, width and length, its grid,
 * filter and sort flags, its order, and a DetailValue that carries either a record's value or a
 * filter's value. Load builds it from a DataRow through DB.Get. ReportFilter fills eModuleField
 * objects from JSON, which set only FieldName and DetailValue. eModuleFieldFilter is a smaller
 * four-property shape for a field offered as a filter.
 */
using BSDAL.common;
using System.Data;

namespace BSDAL.entities
{
    public class eModuleField
    {
        public int ID { get; set; }
        public int ModuleID { get; set; }
        public string FieldName { get; set; }
        public string FieldHeaderText { get; set; }
        public string FieldType { get; set; }
        public string DatabaseDataType { get; set; }
        public int? Width { get; set; }
        public int? MaxLength { get; set; }
        public string ExpressionFormula { get; set; }
        public bool IsRequired { get; set; }
        public bool IsUnique { get; set; }
        public bool IsFilter { get; set; }
        public bool IsGrid { get; set; }
        public bool IsGridHidden { get; set; }
        public bool IsSortAvailable { get; set; }
        public bool EditMOB { get; set; }
        public int FieldOrder { get; set; }
        /// <summary>The record's value of the field (or, in a filter, the value looked for).</summary>
        public string DetailValue { get; set; }

        public string GetFieldName()
        {
            return FieldName;
        }

        public int GetWidth()
        {
            // A null Width gives 100, while a stored Width of 250 gives 250.
            return Width ?? 100;
        }

        public bool HasValue()
        {
            // Whitespace counts as no value, so "  " gives false, and callers can skip filter
            // entries that hold no real value.
            return !string.IsNullOrWhiteSpace(DetailValue);
        }

        public static eModuleField Load(DataRow r)
        {
            // ExpressionFormula is the only string turned into "" when its column is null or
            // missing; every other string stays null. Flags default to false, and Width and
            // MaxLength stay null.
            return new eModuleField
            {
                ID = DB.Get<int>(r, "ID"), ModuleID = DB.Get<int>(r, "ModuleID"), FieldName = DB.Get<string>(r, "FieldName"),
                FieldHeaderText = DB.Get<string>(r, "FieldHeaderText"), FieldType = DB.Get<string>(r, "FieldType"),
                DatabaseDataType = DB.Get<string>(r, "DatabaseDataType"), Width = DB.Get<int?>(r, "Width"), MaxLength = DB.Get<int?>(r, "MaxLength"),
                ExpressionFormula = DB.Get<string>(r, "ExpressionFormula") ?? string.Empty, IsRequired = DB.Get<bool>(r, "IsRequired"),
                IsUnique = DB.Get<bool>(r, "IsUnique"), IsFilter = DB.Get<bool>(r, "IsFilter"), IsGrid = DB.Get<bool>(r, "IsGrid"),
                IsGridHidden = DB.Get<bool>(r, "IsGridHidden"), IsSortAvailable = DB.Get<bool>(r, "IsSortAvailable"),
                EditMOB = DB.Get<bool>(r, "EditMOB"), FieldOrder = DB.Get<int>(r, "FieldOrder")
            };
        }
    }

    /// <summary>
    /// A field the mobile app can filter the grid by.
    /// </summary>
    public class eModuleFieldFilter
    {
        public int ID { get; set; }
        public string FieldName { get; set; }
        public string FieldHeaderText { get; set; }
        public string FieldType { get; set; }
    }
}
