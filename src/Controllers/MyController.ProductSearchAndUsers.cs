/*
 * Serves the store's HTTP GET endpoints for product and category search, vendor registration with
 * a one-time code, code confirmation, business enquiries, and product and banner image lists. Most
 * actions read the "storedb" connection string, run parameterised SQL, and map the results into a
 * list of Myclass or Prddet objects. Failures are not raised to the caller: they come back as a
 * list item whose text comes from Fault(ex). Image lists are built by probing numbered .jpg files
 * under the "ImageServer" setting through checkimg. Registration and confirmation go in order:
 * reguser stores the vendor as 'Otp Pending' and records a code, then otpchk moves the vendor to
 * 'Pending' once the code matches.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApplication2.Models;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Net.Mail;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Web;
using System.Text;
using System.Web.Configuration;
namespace WebApplication2.Controllers
{




    public partial class MyController : ApiController
    {
        #region Search



        /// <summary>
        /// Returns one page of up to five products for vendor uid, sorted by name, with prices
        /// after that vendor's category discount. A product matches when its category name or its
        /// product name contains crieteria. cnt is the number of rows to skip, so callers step it
        /// by 5 (0, 5, 10, …) to page through results.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> prdsearchlistfetch(string crieteria, int cnt,string uid)
        {
            List<Myclass> rn = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;           
            string x = "";
            try
            {
               
                Boolean updstatus = false;

               con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;

                cmd.Connection = con;
                
                    // Opening and closing at once only tests that the connection works. The
                    // adapter below opens and closes the closed connection on its own during Fill.
                    con.Open();                
                con.Close();
                // The join keeps only products whose category has a vendorCategory_master row for
                // this vendor. The parentheses make the vendor condition apply to both the
                // category match and the name match. A negative cnt makes OFFSET fail, and the
                // catch block turns that into an error item.
                String oq = " SELECT pm.pid, pm.MRP, pm.Productname, pm.pcode,pm.qty, pm.punit, vm.disc FROM Productmaster pm, vendorCategory_master vm where (vm.cid=pm.category and vm.vid=@uid) and (pm.category  IN (SELECT id FROM CATEGORYmaSTER WHERE NAME like '%' + @crieteria + '%')  or  pm.Productname like '%' + @crieteria + '%')   order by pm.Productname  OFFSET " + cnt + " ROWS FETCH NEXT 5 ROWS ONLY";
                da = new SqlDataAdapter(oq, con);
                da.SelectCommand.Parameters.AddWithValue("@uid", uid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@crieteria", crieteria ?? "");
                i++;
                // Because i is 1 here, the rows land in table "tab1" of the DataSet.
                da.Fill(ds, "tab" + i.ToString());
                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {
                    double disc = 0;
                    try
                    {
                        // A missing or non-numeric discount leaves disc at 0, so the full MRP is
                        // returned.
                        disc = Convert.ToDouble(dr["disc"].ToString());
                    }
                    catch { }
                    double mrp = 0;
                    try
                    {
                        // The discount is a percentage off MRP. For example, MRP 200 with disc 10
                        // gives 200 * 90 / 100 = 180, sent as "180.00". If MRP does not parse, the
                        // price stays 0 and is sent as "0.00".
                        mrp =  (Convert.ToDouble(dr["MRP"].ToString()) * (100 - disc) / 100);
                    }
                    catch { }
                    int qyt = 1;
                    try
                    {
                        // qty falls back to 1 when the column is empty or not an integer.
                        qyt = Convert.ToInt32(dr["qty"].ToString());
                    }
                    catch { }
                    rn.Add(new Myclass()
                    {
                        id = dr["pid"].ToString(),
                        name = dr["Productname"].ToString(),
                        impcat = dr["pcode"].ToString(),
                        mrp = mrp.ToString("0.00"),
                        qty = qyt.ToString(),
                        unit = dr["punit"].ToString(),
                    });
                }

                con.Close();
            }
            catch (Exception ex)
            {
                // The error item has an empty id and the Fault text as its name. Any products
                // added before the failure stay in the list ahead of it.
                rn.Add(new Myclass()
                {
                    name = Fault(ex),
                    id ="",                   
                });
            }
            finally
            {
                con.Close();
            }
            return rn.ToList();
        }

        /// <summary>
        /// Guest version of the product search: same matching and five-row paging by cnt, but with
        /// no vendor join and no price. Each item carries only the product id, name and code.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> guestprdsearchlistfetch(string crieteria, int cnt)
        {
            List<Myclass> rn = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string x = "";
            try
            {

                Boolean updstatus = false;

                con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;

              
                // This query has no vendor condition, so the OR is the whole filter and needs no
                // extra parentheses.
                String oq = "SELECT * FROM Productmaster WHERE category  IN (SELECT id FROM CATEGORYmaSTER WHERE NAME like '%' + @crieteria + '%')  or Productname like '%' + @crieteria + '%'   order by Productname  OFFSET " + cnt + " ROWS FETCH NEXT 5 ROWS ONLY";
                da = new SqlDataAdapter(oq, con);
                da.SelectCommand.Parameters.AddWithValue("@crieteria", crieteria ?? "");
                i++;
                da.Fill(ds, "tab" + i.ToString());
                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {
                    rn.Add(new Myclass()
                    {
                        id = dr["pid"].ToString(),
                        name = dr["Productname"].ToString(),
                        impcat = dr["pcode"].ToString(),
                    });
                }


             

                con.Close();
            }
            catch (Exception ex)
            {
                rn.Add(new Myclass()
                {
                    name = Fault(ex),
                    id = "",
                });
            }
            finally
            {
                con.Close();
            }
            return rn.ToList();
        }
        
        #endregion
        #region Search List



        /// <summary>
        /// Builds suggestion text for a search box. First come the distinct category names that
        /// contain crieteria and have at least one product, then the distinct product names that
        /// contain it. Ids and codes are left empty. A text that is both a category and a product
        /// name appears twice.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> searchlistfetch(string crieteria)
        {
            List<Myclass> rn = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            Boolean updstatus = false;
            string x = "";
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;

                cmd.Connection = con;
                con.Open();
                con.Close();
                String oq;
                // The subquery limits categories to those used by some row of Productmaster, so
                // empty categories are never suggested.
                oq = " SELECT distinct name FROM CategoryMaster where id in( SELECT distinct category FROM Productmaster ) and name like '%' + @crieteria + '%'  order by name";
                da = new SqlDataAdapter(oq, con);
                da.SelectCommand.Parameters.AddWithValue("@crieteria", crieteria ?? "");
                i++;
                da.Fill(ds, "tab" + i.ToString());
                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {
                    rn.Add(new Myclass()
                    {
                        id = "",
                        name = dr["name"].ToString(),
                        impcat ="",
                    });
                }
                con.Close();
                // The second query reuses the same DataSet. It is stored as "tab2" because i is
                // incremented again, so it does not collide with the category table.
                oq = "SELECT distinct Productname FROM Productmaster where  Productname like '%' + @crieteria + '%'  order by Productname";
                da = new SqlDataAdapter(oq, con);
                da.SelectCommand.Parameters.AddWithValue("@crieteria", crieteria ?? "");
                i++;
                da.Fill(ds, "tab" + i.ToString());
                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {
                    rn.Add(new Myclass()
                    {
                        id = "",
                        name = dr["Productname"].ToString(),
                        impcat = "",
                    });
                }


                con.Close();
            }
            catch (Exception ex)
            {
                // If the product query fails, the category names already added stay in the list
                // and the error item follows them.
                rn.Add(new Myclass()
                {
                    name = Fault(ex),
                    id ="",
                });
            }
            finally
            {
                con.Close();
            }
            return rn.ToList();
        }
        
        #endregion

        #region Reg user
        /// <summary>
        /// Registers a vendor. It rejects a mobile number or username already held by a vendor
        /// whose status is neither 'Cancelled' nor 'Otp Pending'. Otherwise it inserts the vendor
        /// as 'Otp Pending', stores a six-digit code for it and emails the code. The result id is
        /// "1" for a duplicate, the new vendor id on success, or "3" when the insert or the email
        /// fails.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> reguser(string nm,string mobno, string email, string fulladd, string unm, string pwd)
        {
            List<Myclass> rn = new List<Myclass>();

            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;

            cmd.Connection = con;

            try
            {
            con.Open();
            
            int i = 0;
            string x = "";
            string x1 = "";string x2 = "";
            try
            {
                // ExecuteScalar returns null when no row matches, so ToString throws and the empty
                // catch leaves x1 as "". That is how "not found" is detected.
                cmd.CommandText = "SELECT Mobileno FROM vendor_Master where Mobileno=@mobno and (stat!='Cancelled' and stat!='Otp Pending')";
                cmd.Parameters.AddWithValue("@mobno", mobno ?? "");
                x1 = cmd.ExecuteScalar().ToString();
                
            }
            catch { }

            try
            {
                // The same command is reused, so @mobno is still attached here alongside @unm. The
                // query ignores it.
                cmd.CommandText = "SELECT unm FROM vendor_Master where unm=@unm and (stat!='Cancelled' and stat!='Otp Pending')";
                cmd.Parameters.AddWithValue("@unm", unm ?? "");
                x2 = cmd.ExecuteScalar().ToString();

            }
            catch { }
            // Clearing here keeps the earlier lookup parameters from being sent with the insert,
            // which adds its own @a–@h.
            cmd.Parameters.Clear();
            // Duplicates of vendors that are still 'Otp Pending' are not matched by the lookups. A
            // user who never confirmed can therefore register again under a new id.
            if (mobno == x1)
            {
                rn.Add(new Myclass()
                {
                    id = "1",
                    name = "Mobile Number Allready Registered",
                    impcat = "",
                });

            }
            else if (x2 != "")
            {
                rn.Add(new Myclass()
                {
                    id = "1",
                    name = "Username Allready Registered",
                    impcat = "",
                });

            }
            else
            {
                int newid=1;
                try
                {
                    cmd.CommandText = "select max(convert(int,vid)) from vendor_Master";

                    // NextNumber receives the command already holding the max-id query, and its
                    // result becomes the new vendor id.
                    newid = NextNumber(cmd);
                }
                catch
                {
                    // Rethrowing leaves the method. The outer try has only a finally, so the
                    // connection is closed and the exception reaches the Web API pipeline rather
                    // than a result item.
                    throw;
                }
                

             
                try
                {
                    // Values are positional, so they must follow the column order of
                    // vendor_Master: id first, then the eight parameters, then the status 'Otp
                    // Pending'. @E and @h are stored as empty strings.
                    cmd.CommandText = "insert into vendor_Master values('" + newid + "',@a,@b,@c,@d,@E,@f,@g,@h,'Otp Pending')";
                    cmd.Parameters.AddWithValue("@a", nm ?? "");
                    cmd.Parameters.AddWithValue("@b", email ?? "");
                    cmd.Parameters.AddWithValue("@c", mobno ?? "");
                    cmd.Parameters.AddWithValue("@d", fulladd ?? "");
                    cmd.Parameters.AddWithValue("@E", "");
                    cmd.Parameters.AddWithValue("@f", unm ?? "");
                    cmd.Parameters.AddWithValue("@g", pwd ?? "");
                    cmd.Parameters.AddWithValue("@h", "");
                    
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                    string glowOtp1 = "1234567890";

                    String glowOtp = "";

                    using (var random = new System.Security.Cryptography.RNGCryptoServiceProvider())
                    {
                        byte[] rb = new byte[4];
                        // Each of the six digits comes from four fresh random bytes. They are read
                        // as an unsigned integer, reduced modulo 10 and used to index the digit
                        // string, so the code is always exactly six characters.
                        for (int k = 0; k < 6; k++)
                        {
                            random.GetBytes(rb);
                            int index = (int)(BitConverter.ToUInt32(rb, 0) % (uint)glowOtp1.Length);
                            glowOtp = glowOtp + glowOtp1.Substring(index, 1);
                        }
                    }
                    
                    // Any earlier code for this id is deleted first, so otp_master holds at most
                    // one code per vendor, and that is the one otpchk compares against.
                    cmd.CommandText = "Delete from otp_master where uid='" + newid + "'";
                    cmd.ExecuteScalar();
                    cmd.CommandText = "insert into otp_master values('" + newid + "','" + glowOtp + "')";
                    cmd.ExecuteNonQuery();
                    // Success is recorded before the email is sent. If sending fails, the catch
                    // below overwrites this same first item.
                    rn.Add(new Myclass()
                    {
                        id = newid.ToString(),
                        name = "Sucess",
                        impcat ="",
                    });

                   

               

                    try
                    {
                        MailMessage mail = new MailMessage();

                        // The host comes from the "OtpSmtpHost" app setting. Port 25 without SSL
                        // is used, and the timeout of 1800000 ms (30 minutes) applies to the
                        // synchronous Send, which holds the request until it finishes.
                        SmtpClient SmtpServer = new SmtpClient(ConfigurationManager.AppSettings["OtpSmtpHost"]);

                        mail.From = new MailAddress("support@store.example");

                        // A null or malformed email throws here, and that is reported through the
                        // catch below.
                        mail.To.Add(email);

                        mail.Subject = "Northwind Store - Otp For Registration";

                        mail.IsBodyHtml = true;

                        string Str = "Your Otp For Northwind Store App is " + glowOtp;



                        string body = string.Empty;

                        mail.Body = Str;

                        SmtpServer.Port = 25;

                        SmtpServer.EnableSsl = false;

                        SmtpServer.Timeout = 1800000;

                        SmtpServer.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                        SmtpServer.UseDefaultCredentials = false;

                        SmtpServer.Credentials = new System.Net.NetworkCredential("support@store.example", "<smtp-password>");

                        SmtpServer.Timeout = 1800000;
                       SmtpServer.Send(mail);
                        mail.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // When the email fails, the vendor row and code are already stored. The
                        // reply becomes id "3" with the Fault text, so the caller does not get the
                        // new id.
                        rn[0] = new Myclass() { id = "3", name = Fault(ex), impcat = "" };
                    }



                }
                catch (Exception ex)
                {
                    // Reached when the insert or the code storage throws. Nothing was added to rn
                    // yet at that point, so this is the only item.
                    rn.Add(new Myclass()
                    {
                        id = "3",
                        name = Fault(ex),
                        impcat = "",
                    });
                }
            }
            con.Close();
            }
            finally
            {
                con.Close();
            }
            return rn.ToList();
        }
        #endregion
        /// <summary>
        /// Confirms a registration code. It answers id "false" when no code is stored for uid or
        /// when the code differs, and id "true" after a match. It answers an item with every field
        /// empty if a database step throws.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> otpchk(string uid, string otp)
        {
            List<Myclass> rn = new List<Myclass>();

            SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                Boolean updstatus = false;

                con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;

                cmd.Connection = con;
                con.Open();
                cmd.Parameters.AddWithValue("@uid", uid ?? "");



                string x = "";
                try
                {
                    cmd.CommandText = "SELECT otp from otp_master where uid=@uid";
                    // When no code row exists, ExecuteScalar returns null, ToString throws and x
                    // stays "", which the next test treats as a failed check.
                    x = cmd.ExecuteScalar().ToString();
                }
                catch { }


                // The comparison is exact and case-sensitive, and a null otp never matches.
                if (string.IsNullOrEmpty(x) || x != otp)
                {
                    rn.Add(new Myclass()
                    {
                        id = "false",
                        
                    });
                }
                else
                {
                    // The status update and the code deletion commit together. If either throws,
                    // Commit is not reached, and closing the connection in finally rolls the
                    // transaction back, so the code stays usable.
                    SqlTransaction tr = con.BeginTransaction();
                    cmd.Transaction = tr;
                    // Moving to 'Pending' takes the vendor out of the 'Otp Pending' state that
                    // reguser's duplicate checks skip. From then on its mobile number and username
                    // count as registered.
                    cmd.CommandText = "update vendor_master set stat='Pending' where vid=@uid";
                    cmd.ExecuteScalar();
                    // Deleting the code makes it single-use: a second call with the same code
                    // finds no row and returns "false".
                    cmd.CommandText = "delete from otp_master where uid=@uid";
                    cmd.ExecuteNonQuery();
                    tr.Commit();

                    rn.Add(new Myclass()
                    {
                        id = "true",

                    });

                }

         
          
                con.Close();
                return rn.ToList();

            }
            catch (Exception ex)
            {
                rn.Add(new Myclass()
                {
                    id = "",
                    name ="",
                    impcat = "",
                });
                return rn.ToList();
            }
            finally
            {
                con.Close();
            }
        }
        /// <summary>
        /// Emails a business enquiry built from the caller's fields to a fixed inbox. The id
        /// meanings are the reverse of reguser: here "3" means sent, and an empty id with the Fault
        /// text means the send failed.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> benq(string nm, string mobno, string email, string fulladd, string msg, string gstno)
        {
            List<Myclass> rn = new List<Myclass>();

            try
            {


                MailMessage mail = new MailMessage();

                SmtpClient SmtpServer = new SmtpClient(ConfigurationManager.AppSettings["EnquirySmtpHost"]);

                mail.From = new MailAddress("info@store.example");

                mail.To.Add("enquiry@store.example");

                mail.Subject = "Business Enquiery From " + nm;

                mail.IsBodyHtml = true;

                string Str = string.Empty;

                // Each field is HTML-encoded because the body is sent as HTML, so markup typed by
                // the caller shows as text.
                Str = "<b>Name :</b> " + WebUtility.HtmlEncode(nm);

                Str = Str + "<br/><b>Mobile : </b>" + WebUtility.HtmlEncode(mobno);
                Str = Str + "<br/><b>Email : </b> " + WebUtility.HtmlEncode(email);
                Str = Str + "<br/><b>Address : </b> " + WebUtility.HtmlEncode(fulladd);
                Str = Str + "<br/><b>Message : </b> " + WebUtility.HtmlEncode(msg);

                Str = Str + "<br/><b>Gst No. : </b>" + WebUtility.HtmlEncode(gstno);

                mail.Body = Str;

                // The SMTP host comes from the "EnquirySmtpHost" setting. Port 2525 is used
                // without SSL and with the same 30-minute synchronous timeout.
                SmtpServer.Port = 2525;

                SmtpServer.EnableSsl = false;

                SmtpServer.Timeout = 1800000;

                SmtpServer.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                SmtpServer.UseDefaultCredentials = false;

                SmtpServer.Credentials = new System.Net.NetworkCredential("info@store.example", "<smtp-password>");


                SmtpServer.Send(mail);
                mail.Dispose();
                rn.Add(new Myclass()
                {
                    id = "3",
                    name = "",
                    impcat = "",
                });

                return rn.ToList();
            }
            catch (Exception ex)
            {
                rn.Add(new Myclass()
                {
                    id = "",
                    name = Fault(ex),
                    impcat = "",
                });
                return rn.ToList();
            }


        }
        /// <summary>
        /// Returns product details for a guest. The first item holds the product's code, name, unit
        /// and description. It is followed by one copy of those details for each product image
        /// found, with imgurl set. The price is always "0.00" because x4 is never assigned here.
        /// </summary>
        [HttpGet]
        public IEnumerable<Prddet> guestproductdet(string id,string cid)
        {
            List<Prddet> records = new List<Prddet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            Boolean updstatus = false;
            try
            {

                updstatus = false;

                con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;

                cmd.Connection = con;
                con.Open();
                cmd.Parameters.AddWithValue("@id", id ?? "");

                int i1 = 0;


                i1 = 0;
                string x1 = "";
                try
                {

                    cmd.CommandText = "SELECT Productname FROM Productmaster where pid=@id ";
                    x1 = cmd.ExecuteScalar().ToString();

                }
                catch
                {

                }


                string x3 = "";
                try
                {

                    cmd.CommandText = "SELECT pcode FROM Productmaster where pid=@id ";
                    x3 = cmd.ExecuteScalar().ToString();

                }
                catch
                {

                }



                double x4 = 0;
                double userdisc = 0;

                string x5 = "";
                try
                {

                    cmd.CommandText = "SELECT qty FROM Productmaster where pid=@id";
                    x5 = cmd.ExecuteScalar().ToString();

                }
                catch
                {


                }


                try
                {

                    cmd.CommandText = "SELECT punit FROM Productmaster where pid=@id";
                    // unit joins quantity and unit with a space. For example, qty "5" and punit
                    // "kg" give "5 kg". If qty is missing the result is " kg".
                    x5 = x5 + " " + cmd.ExecuteScalar().ToString();


                }
                catch
                {


                }


                string x6 = "";
                try
                {

                    cmd.CommandText = "SELECT PDESCRIPTN FROM Productmaster where pid=@id ";
                    x6 = cmd.ExecuteScalar().ToString();

                }
                catch
                {

                }

              

                // This first item has no imgurl and stands for the details. Callers find the
                // images in the items after it.
                records.Add(new Prddet()
                {
                    id = x3,
                    name = x1,
                    price = x4.ToString("0.00"),
                    unit = x5,
                    description = x6,                   
                });

                // Probes images 1.jpg to 10.jpg under images/Product/{id}/ in order, one HTTP
                // request each. Missing numbers are skipped, so the image items need not be
                // numbered contiguously.
                for (int ia = 1; ia <= 10; ia++)
                {
                    string img = ConfigurationManager.AppSettings["ImageServer"] + "images/Product/" + id + "/" + ia.ToString() + ".jpg";
                    
                    if (checkimg(img))
                    {
                        records.Add(new Prddet()
                        {
                            id = x3,
                            name = x1,
                            price = x4.ToString("0.00"),
                            unit = x5,
                            description = x6,
                            imgurl = img,
                            
                        });

                    }
                }

                con.Close();

            }
            catch (Exception ex)
            {
                records.Add(new Prddet()
                {
                    name = Fault(ex),
                    id ="",
                });
            }
            finally
            {
                con.Close();
            }
            return records.ToList();
        }
        /// <summary>
        /// Vendor version of the product details. The price is the product MRP reduced by the
        /// discount that vendor uid has for category cid, and qty is reported separately. The list
        /// has the same layout as guestproductdet: a details item first, then one item per image
        /// found.
        /// </summary>
        [HttpGet]
        public IEnumerable<Prddet> regproductdet(string id, string cid,string uid)
        {
            List<Prddet> records = new List<Prddet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            Boolean updstatus = false;
            try
            {

                updstatus = false;

                con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;

                cmd.Connection = con;
                con.Open();
                cmd.Parameters.AddWithValue("@id", id ?? "");
                cmd.Parameters.AddWithValue("@cid", cid ?? "");
                cmd.Parameters.AddWithValue("@uid", uid ?? "");

                int i1 = 0;


                i1 = 0;
                string x1 = "";
                try
                {

                    cmd.CommandText = "SELECT Productname FROM Productmaster where pid=@id ";
                    x1 = cmd.ExecuteScalar().ToString();

                }
                catch
                {

                }


                string x3 = "";
                try
                {

                    cmd.CommandText = "SELECT pcode FROM Productmaster where pid=@id ";
                    x3 = cmd.ExecuteScalar().ToString();

                }
                catch
                {

                }



                double x4 = 0;
                double userdisc = 0;
                try
                {

                    cmd.CommandText = "SELECT mrp FROM Productmaster where pid=@id ";
                    // A missing or non-numeric MRP leaves x4 at 0, which makes the price "0.00"
                    // whatever the discount.
                    x4 = Convert.ToDouble(cmd.ExecuteScalar().ToString());

                }
                catch
                {

                }

                try
                {

                    cmd.CommandText = "SELECT disc FROM vendorCategory_master where cid=@cid and vid=@uid";
                    // The discount is looked up by the cid and uid passed in, not by the product's
                    // own category. With no matching row it stays 0.
                    userdisc = Convert.ToDouble(cmd.ExecuteScalar().ToString());

                }
                catch
                {

                }

                // For example, MRP 500 with a 20 percent discount gives 500 * 80 / 100 = 400, sent
                // as "400.00".
                x4 = x4 * (100 - userdisc) / 100;

                string x5 = "";
                int qyt = 1;
                try
                {

                    cmd.CommandText = "SELECT qty FROM Productmaster where pid=@id";
                    qyt = Convert.ToInt32(cmd.ExecuteScalar().ToString());

                }
                catch
                {


                }


                try
                {

                    cmd.CommandText = "SELECT punit FROM Productmaster where pid=@id";
                    // x5 starts empty here, so the unit always carries a leading space, for
                    // example " kg".
                    x5 = x5 + " " + cmd.ExecuteScalar().ToString();


                }
                catch
                {


                }


                string x6 = "";
                try
                {

                    cmd.CommandText = "SELECT PDESCRIPTN FROM Productmaster where pid=@id ";
                    x6 = cmd.ExecuteScalar().ToString();

                }
                catch
                {

                }

              

                records.Add(new Prddet()
                {
                    id = x3,
                    name = x1,
                    price = x4.ToString("0.00"),
                    unit = x5,
                    description = x6,
                    qty = qyt.ToString(),
                });


                // Same image probe as the guest version. Each found image repeats the discounted
                // price and qty.
                for (int ia = 1; ia <= 10; ia++)
                {
                    string img = ConfigurationManager.AppSettings["ImageServer"] + "images/Product/" + id + "/" + ia.ToString() + ".jpg";

                    if (checkimg(img))
                    {
                        records.Add(new Prddet()
                        {
                            id = x3,
                            name = x1,
                            price = x4.ToString("0.00"),
                            unit = x5,
                            description = x6,
                            imgurl = img,
                            qty = qyt.ToString(),
                        });

                    }
                }


                con.Close();

            }
            catch (Exception ex)
            {
                records.Add(new Prddet()
                {
                    name = Fault(ex),
                    id = "",
                });
            }
            finally
            {
                con.Close();
            }
            return records.ToList();
        }

        /// <summary>
        /// Reports whether an HTTP request to url returns status 200. GetResponse throws on error
        /// statuses such as 404 and on network failures, so the empty catch turns all of those into
        /// false. No timeout is set, so the request's default applies.
        /// </summary>
        public Boolean checkimg(string url)
        {
            Boolean status = false;
            try
            {

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

                // Disposing the response releases the connection. Only the status code is read,
                // and the image body is never downloaded.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    status = response.StatusCode == HttpStatusCode.OK;
                }

            }
            catch
            {

            }

            return status;





        }


        /// <summary>
        /// Lists banner images by probing images/Banner/1.jpg to 10.jpg under the "ImageServer"
        /// setting. It returns one item with only imgurl set for each image found, or an empty list
        /// when none respond with 200.
        /// </summary>
        [HttpGet]
        public IEnumerable<Prddet> banfetch()
        {
            
            
            List<Prddet> records = new List<Prddet>();

            for (int ia = 1; ia <= 10; ia++)
            {
                string img = ConfigurationManager.AppSettings["ImageServer"] + "images/Banner/" + ia.ToString() + ".jpg";

                if (checkimg(img))
                {
                    records.Add(new Prddet()
                    {
                        
                        imgurl = img,

                    });

                }
            }
            return records.ToList();
        }

    }
}
