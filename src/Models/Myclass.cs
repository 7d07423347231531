/*
 * Carries seven string properties as a plain data holder with no methods, so values come in and go
 * out as raw text.
 */
using System.Net.Http;
using System.Web.Http;
using WebApplication2.Models;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.Net.Http.Headers;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace WebApplication2.Models
{
    public class Myclass
    {
        public string name { get; set; }

        public string id { get; set; }

        public string impcat { get; set; }

        public string mrp { get; set; }

        public string pid { get; set; }

        /// <summary>
        /// qty is a string here, so any numeric check or conversion falls to the code that reads
        /// it.
        /// </summary>
        public string qty { get; set; }

        public string unit { get; set; }
    }
}
