/*
 * Holds twelve string values that describe an account, each exposed as a public property over its
 * own private field. The properties only get and set, with no checks, so null or any text is
 * stored and returned unchanged.
 */
using System.Web;

namespace WebApplication2.Models
{
    public class Accdetails
    {
        /// <summary>
        /// Each backing field's name is its property's name followed by 1. Renaming one means
        /// updating the get and set of its property.
        /// </summary>
        private string id1;
        private string name1;
        private string address1;
        private string email1;
        private string mobno1;
        private string compnm1;
        private string bnm1;
        private string accno1;
        private string gstno1;
        private string panno1;
        private string fssaino1;
        private string state1;

        public string id { get => id1; set => id1 = value; }
        public string name { get => name1; set => name1 = value; }
        public string address { get => address1; set => address1 = value; }
        public string email { get => email1; set => email1 = value; }
        public string mobno { get => mobno1; set => mobno1 = value; }
        public string compnm { get => compnm1; set => compnm1 = value; }
        public string bnm { get => bnm1; set => bnm1 = value; }
        public string accno { get => accno1; set => accno1 = value; }
        public string gstno { get => gstno1; set => gstno1 = value; }
        public string panno { get => panno1; set => panno1 = value; }
        public string fssaino { get => fssaino1; set => fssaino1 = value; }
        public string state { get => state1; set => state1 = value; }
    }
}
