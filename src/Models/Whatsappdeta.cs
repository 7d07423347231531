/*
 * Carries seventeen settable string properties about the seller, purchaser and product, with no
 * behaviour or validation.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Whatsappdeta
    {
        /// <summary>
        /// All values default to null until set, and the class requires none of them.
        /// </summary>
        public string ono { get; set; }
        public string odt { get; set; }
        public string seller { get; set; }
        public string purchase { get; set; }
        public string puradd { get; set; }
        public string purcnt { get; set; }
        public string purgstno { get; set; }
        public string purfssaino { get; set; }
        public string productnm { get; set; }
        public string brand { get; set; }
        public string pkg { get; set; }
        /// <summary>
        /// Price, qty and wt are text, so they must be parsed before any arithmetic.
        /// </summary>
        public string price { get; set; }
        public string qty { get; set; }
        public string wt { get; set; }
        public string sdt { get; set; }
        public string terms { get; set; }
        public string shtype { get; set; }
    }
}
