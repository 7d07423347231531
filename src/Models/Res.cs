/*
 * Wraps a single string result value that stays null until set.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Res
    {
        public string reasult { get; set; }
    }
}
