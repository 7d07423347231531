/*
 * Groups the values for one printed record as twenty settable string properties; nothing is
 * computed or validated, so any totals must be filled in by the caller.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Printinfo
    {
        public string user { get; set; }
        public string bdt { get; set; }
        public string btm { get; set; }
        public string bloc { get; set; }
        public string jno { get; set; }
        public string mr { get; set; }
        public string refno { get; set; }
        public string mp { get; set; }
        public string grwt { get; set; }
        public string rate { get; set; }
        public string jamt { get; set; }
        public string dwt { get; set; }
        public string dc { get; set; }
        public string sc { get; set; }
        public string makec { get; set; }
        public string owt { get; set; }
        public string oc { get; set; }
        /// <summary>
        /// These totals are stored as given; the class does not derive gtot or tot from the other
        /// fields.
        /// </summary>
        public string gtot { get; set; }
        public string gst { get; set; }
        public string tot { get; set; }
    }
}
