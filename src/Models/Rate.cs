/*
 * Holds gold, silver and platinum rates as strings, unparsed and unchecked.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Rate
    {
        public string gold { get; set; }
        public string silver { get; set; }
        public string platinum { get; set; }
    }
}
