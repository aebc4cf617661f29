/*
 * Describes one grid column: its name and index, width, formatter, and whether it is hidden,
 * resizable or sortable.
 */
namespace Lantalio.MobileIntegration.objects
{
    public class colModel
    {
        public string name { get; set; }
        public string index { get; set; }
        public int width { get; set; }
        public bool hidden { get; set; }
        public string formatter { get; set; }
        public bool resizable { get; set; }
        public bool sortable { get; set; }
    }
}
