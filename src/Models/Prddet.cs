/*
 * Carries one product's details as settable string properties, with no logic or checks.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Prddet
    {
        public string name { get; set; }
        public string id { get; set; }
        public string size { get; set; }
        public string metal { get; set; }
        public string finish { get; set; }
        public string qty { get; set; }
        /// <summary>
        /// Price, like qty, is text, so callers must parse it before any arithmetic.
        /// </summary>
        public string price { get; set; }
        public string unit { get; set; }
        public string description { get; set; }
        public string imgurl { get; set; }
    }
}
