/*
 * Holds one item's values as nineteen settable string properties, with no logic or validation.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class tag
    {
        public string jno { get; set; }
        public string pnm { get; set; }
        /// <summary>
        /// Purity is a string, so any numeric comparison needs parsing first.
        /// </summary>
        public string purity { get; set; }
        public string pcs { get; set; }
        public string size { get; set; }
        public string grwt { get; set; }
        public string nwt { get; set; }
        public string swt { get; set; }
        public string owt { get; set; }
        public string dwt { get; set; }
        public string dc { get; set; }
        public string mr { get; set; }
        public string mc { get; set; }
        public string sc { get; set; }
        public string oc { get; set; }
        public string maker { get; set; }
        public string makec { get; set; }
        /// <summary>
        /// gst and gtot are stored exactly as assigned; the class never computes them from the
        /// other fields.
        /// </summary>
        public string gst { get; set; }
        public string gtot { get; set; }
    }
}
