/*
 * Pairs two string values with no logic; both accept any text, including null.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Material
    {
        public string shape { get; set; }

        public string wt { get; set; }
    }
}
