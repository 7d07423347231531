/*
 * Holds one row of twenty string values in generically numbered columns, with no logic; which
 * value goes in which column is decided entirely by the code that fills it.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Trip_Deatails
    {
        /// <summary>
        /// Every column starts as null, so unfilled columns stay null rather than empty.
        /// </summary>
        public string col1 { get; set; }
        public string col2 { get; set; }
        public string col3 { get; set; }
        public string col4 { get; set; }
        public string col5 { get; set; }
        public string col6 { get; set; }
        public string col7 { get; set; }
        public string col8 { get; set; }
        public string col9 { get; set; }
        public string col10 { get; set; }
        public string col11 { get; set; }
        public string col12 { get; set; }
        public string col13 { get; set; }
        public string col14 { get; set; }
        public string col15 { get; set; }
        public string col16 { get; set; }
        public string col17 { get; set; }
        public string col18 { get; set; }
        public string col19 { get; set; }
        public string col20 { get; set; }
    }
}
