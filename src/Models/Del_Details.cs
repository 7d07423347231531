/*
 * Holds one record of text fields with no behaviour. Every property is a plain auto-property that
 * keeps whatever string it is given, so any parsing or checking of these values happens wherever
 * they are read.
 */
using System.Web;

namespace WebApplication2.Models
{
    /// <summary>
    /// Nothing is validated on set, so null, empty or non-numeric text is stored unchanged.
    /// </summary>
    public class Del_Details
    {
        public string tno { get; set; }
        public string tdate { get; set; }

        public string billdate { get; set; }

        public string billno { get; set; }

        public string seller { get; set; }

        public string purchaser { get; set; }

        public string qty { get; set; }

        public string wt { get; set; }

        /// <summary>
        /// qty1/wt1 and qty2/wt2 repeat the qty/wt pair as separate strings, and nothing keeps
        /// their values in step.
        /// </summary>
        public string qty1 { get; set; }
        public string wt1 { get; set; }

        public string qty2 { get; set; }

        public string wt2 { get; set; }

        public string vno { get; set; }

        public string rate { get; set; }

        public string amt { get; set; }
        public string ono { get; set; }

        public string item { get; set; }

        public string bhada { get; set; }

        public string bhadatype { get; set; }

        public string oexp { get; set; }


        public string bdt { get; set; }

        public string brand { get; set; }

        public string odate { get; set; }

        public string pkg { get; set; }

        public string bamt { get; set; }

        public string paidamt { get; set; }

        public string dedamt { get; set; }

        public string vatav { get; set; }

        public string freight { get; set; }

        public string other { get; set; }

        public string remark { get; set; }

        public string schdt { get; set; }

    }
}
