/*
 * Carries one order line as string properties with no behaviour. It repeats all of Order's fields
 * except terms and adds oid, stat, SPANO, PPANO, remark and det. Values are stored as given, so
 * null, empty or non-numeric text passes through unchanged.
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
    public class Orderdet
    {
        public string pid { get; set; }

        /// <summary>
        /// Unlike Order, this class has oid and stat.
        /// </summary>
        public string oid { get; set; }
        public string qty { get; set; }

        public string price { get; set; }

        public string amt { get; set; }

        public string uid { get; set; }

        public string SPANM { get; set; }

        public string PPANM { get; set; }

        public string PNM { get; set; }

        public string spaid { get; set; }

        public string ppaid { get; set; }

        public string pkg { get; set; }

        public string pbkg { get; set; }

        public string sbkg { get; set; }

        public string pbc { get; set; }

        public string sbc { get; set; }

        public string compid { get; set; }

        public string stat { get; set; }

        /// <summary>
        /// SPANO and PPANO sit beside SPANM and PPANM as independent strings, and nothing keeps a
        /// pair consistent.
        /// </summary>
        public string SPANO { get; set; }

        public string PPANO { get; set; }

        public string brand { get; set; }

        public string wt { get; set; }
        public string remark { get; set; }
        /// <summary>
        /// det and remark are free text with no length or format rule here.
        /// </summary>
        public string det { get; set; }

        public string sdt { get; set; }

    }
}
