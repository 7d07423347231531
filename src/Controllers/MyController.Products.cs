/*
 * Serves product listings, counts and per-product detail rows over HTTP GET. Each action reads SQL
 * Server tables through a connection string taken from configuration and maps the rows onto
 * Myclass or Prddet records. Where a single lookup may fail, an empty catch leaves a default value
 * in place. Any exception that reaches the outer catch appends one record whose name comes from
 * Fault(ex) and whose id is empty, after any records already added, and the finally block closes
 * the connection on every path. Paged actions take a row offset, and the actions that take uid
 * discount prices by the percentage stored for that vendor and category.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Data.SqlClient;
using System.Data;
using WebApplication2.Models;

namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// Returns the three products with the highest numeric pid from the storedb database.
        /// CONVERT(INT, pid) makes the ordering numeric, so pid 10 ranks above 9, where text
        /// ordering would put "9" first. A pid that cannot convert makes SQL Server raise an error,
        /// which ends in the outer catch.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> frontprdfetch()
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;
                cmd.Connection = con;

                string sql = "SELECT TOP  3 CONVERT(INT,Pid) AS PID , productname,pcode FROM productMAster ORDER BY CONVERT(INT,pid) desc";
                SqlCommand sql1 = new SqlCommand(sql, con);

                con.Open();
                IDataReader read = sql1.ExecuteReader();
                while (read.Read())
                {
                    // Columns are read by position: 0 is the converted PID, 1 is productname, and
                    // 2 is pcode, which is stored in impcat.
                    records.Add(new Models.Myclass()
                    {

                        id = read[0].ToString(),
                        name = read[1].ToString(),
                        impcat = read[2].ToString()



                    });
                }
                read.Close();
                con.Close();
                con.Open();
            }
            catch (Exception ex)
            {
                // Records already read before the failure stay in the list, and this error record
                // follows them.
                records.Add(new Models.Myclass()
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
        /// Lists every product of the category whose id is given, ordered by product name, with no
        /// paging. The category's Name is looked up first and copied into impcat of each record, so
        /// each product carries its category name.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> regprdlistfetch(string id, int recnt)
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string Str = "";
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                try
                {
                    // If no category matches, ExecuteScalar returns null and ToString throws; the
                    // empty catch leaves Str as "" and the listing still runs.
                    cmd.CommandText = "SELECT Name FROM categorymaster where id=@id";
                    // A null id is replaced with an empty string so the parameter carries a string
                    // rather than null.
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    Str = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                con.Close();

                // The connection is closed before this point; SqlDataAdapter.Fill opens a closed
                // connection itself and closes it again afterwards.
                string sql = "SELECT * FROM Productmaster where category=@category  order by Productname";
                da = new SqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@category", id ?? "");

                i++;
                // The table is named "tab1" because i has just gone from 0 to 1, and the loop
                // below reads the table back by that same name.
                da.Fill(ds, "tab" + i.ToString());

                // Rows are mapped by column name; a missing pid or Productname column throws
                // inside the loop, and the outer catch appends the error record after the rows
                // already added.
                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {
                    records.Add(new Models.Myclass()
                    {

                        id = dr["pid"].ToString(),
                        name = dr["Productname"].ToString(),
                        impcat = Str,
                    });

                }
                con.Close();
            }
            catch (Exception ex)
            {
                records.Add(new Models.Myclass()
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
        /// Returns one page of up to six products in the given category, ordered by name, with
        /// pcode in impcat. cnt is the number of rows skipped, so cnt 12 yields the 13th to 18th
        /// products.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> guestprdlistfetch(string id, int cnt)
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
                cmd.Connection = con;
                try
                {
                }
                catch
                {
                }
                // OFFSET ... FETCH requires the ORDER BY before it. A negative cnt makes SQL
                // Server reject the statement, which ends in the outer catch with a single error
                // record.
                string sql = "SELECT * FROM Productmaster where category=@category  order by Productname  OFFSET " + cnt + " ROWS FETCH NEXT 6 ROWS ONLY";
                da = new SqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@category", id ?? "");

                i++;
                da.Fill(ds, "tab" + i.ToString());

                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {
                    records.Add(new Models.Myclass()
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
                records.Add(new Models.Myclass()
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
        /// Returns the same page of six products as guestprdlistfetch, plus a discounted price,
        /// quantity and unit for vendor uid. The discount percentage for this vendor and category
        /// is read once, before the page is fetched, and applied to every row.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> regprdlistfetch(string id, int cnt,string uid)
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                try
                {
                   
                }
                catch
                {
                }

               double disc=0.0;
               try
               {
                   // If no vendorCategory_master row matches, ToString on the null scalar throws.
                   // If disc is null or not numeric, the conversion fails. In either case disc
                   // stays 0 and prices come out at full MRP.
                   cmd.CommandText = "SELECT disc FROM vendorCategory_master where vid=@uid and cid=@cid";
                   cmd.Parameters.AddWithValue("@uid", uid ?? "");
                   cmd.Parameters.AddWithValue("@cid", id ?? "");
                   disc = Convert.ToDouble(cmd.ExecuteScalar().ToString());
               }
               catch
               {
               }
                con.Close();
                // Because the connection was closed just above, Fill opens and closes it on its
                // own.
                string sql = "SELECT * FROM Productmaster where category=@category  order by Productname  OFFSET " + cnt + " ROWS FETCH NEXT 6 ROWS ONLY";
                da = new SqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@category", id ?? "");
                i++;
                da.Fill(ds, "tab" + i.ToString());

                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {

                    double ds1 = 0.0;

                    try
                    {
                        // MRP 250 with disc 10 gives 250 * 90 / 100 = 225, formatted below as
                        // "225.00". A non-numeric MRP leaves ds1 at 0, giving "0.00".
                        ds1 = Convert.ToDouble(dr["MRP"].ToString()) * (100 - disc) / 100;
                    }
                    catch
                    {
                    }

                    // qty falls back to 1 when the column is empty or not an integer.
                    int qty=1;
                    try
                    {
                        qty = Convert.ToInt32(dr["qty"].ToString());
                    }
                    catch
                    {
                    
                    }
                    records.Add(new Models.Myclass()
                    {

                        id = dr["pid"].ToString(),
                        name = dr["Productname"].ToString(),
                        impcat = dr["pcode"].ToString(),
                        mrp=ds1.ToString("0.00"),
                        qty=qty.ToString(),
                        unit=dr["punit"].ToString()
                    });

                }
                con.Close();
            }
            catch (Exception ex)
            {
                records.Add(new Models.Myclass()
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
        /// Pages through every product whose category has a vendorCategory_master row for uid, four
        /// rows at a time from offset cnt. The comma join matches pm.category to vm.cid, so a
        /// product appears once for each matching row of this vendor, and each row carries its own
        /// disc.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> allregprdlistfetch(int cnt, string uid)
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string Str = "";
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
                cmd.Connection = con;
               


                string sql = "SELECT pm.pid, pm.MRP, pm.Productname, pm.pcode, vm.disc, pm.qty, pm.punit FROM Productmaster pm, vendorCategory_master vm where vm.cid=pm.category and vm.vid=@uid  order by Productname  OFFSET " + cnt + " ROWS FETCH NEXT 4 ROWS ONLY";
                da = new SqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@uid", uid ?? "");

                i++;
                da.Fill(ds, "tab" + i.ToString());

                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {

                    // disc comes from the joined row; an empty or non-numeric value leaves it at
                    // 0, meaning no discount. The price then follows the same rule, so MRP 250 at
                    // disc 10 gives "225.00".
                    double disc = 0.0;
                    try
                    {
                        disc = Convert.ToDouble(dr["disc"].ToString());
                    }
                    catch
                    {
                    }
                    double ds1 = 0.0;

                    try
                    {
                        ds1 = Convert.ToDouble(dr["MRP"].ToString()) * (100 - disc) / 100;
                    }
                    catch
                    {
                    }

                    int qty=1;
                    try
                    {
                        qty = Convert.ToInt32(dr["qty"].ToString());
                    }
                    catch
                    {
                    
                    }
                    string unit=dr["punit"].ToString();
                    records.Add(new Models.Myclass()
                    {

                        id = dr["pid"].ToString(),
                        name = dr["Productname"].ToString(),
                        impcat = dr["pcode"].ToString(),
                        mrp=ds1.ToString("0.00"),
                        qty=qty.ToString(),
                        unit=unit
                    });

                }
                con.Close();
            }
            catch (Exception ex)
            {
                records.Add(new Models.Myclass()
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
        /// Pages through all products regardless of category, five rows from offset cnt, ordered by
        /// name. No uid is taken, so no prices are returned.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> allguestprdlistfetch(int cnt)
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string Str = "";
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
              
                // The connection is never opened here; Fill opens it for the query and closes it
                // again.
                string sql = "SELECT * FROM Productmaster   order by Productname  OFFSET " + cnt + " ROWS FETCH NEXT 5 ROWS ONLY";
                da = new SqlDataAdapter(sql, con);

                i++;
                da.Fill(ds, "tab" + i.ToString());

                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {
                    records.Add(new Models.Myclass()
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
                records.Add(new Models.Myclass()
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
        /// Returns a single record holding the number of products in category id: id echoes the
        /// argument and impcat carries the count as text, such as "14". If the count query fails,
        /// impcat is "0" rather than an error record.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> productcnt(string id)
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                try
                {
                    


                }
                catch
                {
                }


                int cnt = 0;
                try
                {
                    cmd.CommandText = "SELECT count(*) FROM Productmaster where category=@category ";
                    cmd.Parameters.AddWithValue("@category", id ?? "");
                    // COUNT(*) returns one row even for an unknown category, so ExecuteScalar
                    // yields 0 there instead of null.
                    cnt = Convert.ToInt32(cmd.ExecuteScalar());

                }
                catch
                {
                }

                
                records.Add(new Models.Myclass()
                {

                    id = id,
                    name = "",
                    impcat = cnt.ToString(),


                });
                con.Close();


            }
            catch (Exception ex)
            {
                records.Add(new Models.Myclass()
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
        /// Uses the same single-record shape as productcnt, but counts the whole Productmaster
        /// table and leaves id and name empty.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> allproductcnt()
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string Str = "";
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
                cmd.Connection = con;
                con.Open();
            






                int cnt = 0;
                try
                {
                    cmd.CommandText = "SELECT count(*) FROM Productmaster ";
                    cnt = Convert.ToInt32(cmd.ExecuteScalar());

                }
                catch
                {
                }


                records.Add(new Models.Myclass()
                {

                    id = "",
                    name = "",
                    impcat = cnt.ToString(),


                });
                con.Close();


            }
            catch (Exception ex)
            {
                records.Add(new Models.Myclass()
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
        /// Builds the detail view of one product from storedb: first a header record, then one
        /// record per Productdet_master row that shares the product's category and name. The
        /// header's id is pcode and its name is the GST tag. Its size, metal, finish, price and qty
        /// hold "True" or "False", depending on whether any detail row has a non-empty value in
        /// that column. Each following record is one variant, with its price discounted for vendor
        /// uid and rounded to a whole number.
        /// </summary>
        [HttpGet]

        public IEnumerable<Prddet> prddetfetch(string id,string uid)
        {
            List<Prddet> records = new List<Prddet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string category="";
            string pname = "";
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["storedb"].ConnectionString;
                cmd.Connection = con;
                // @id is added once and reused by the four Productmaster lookups below, each of
                // which only swaps CommandText.
                cmd.Parameters.AddWithValue("@id", id ?? "");
                 con.Open();
                // Each lookup leaves its variable at "" when the product is missing, because
                // ToString on a null scalar throws into the empty catch.
                try
                {
                    cmd.CommandText = "SELECT category FROM Productmaster where pid=@id";
                    category = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                try
                {
                    cmd.CommandText = "SELECT Productname FROM Productmaster where pid=@id";
                    pname = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                string pcode = "";
                try
                {
                    cmd.CommandText = "SELECT pcode FROM Productmaster where pid=@id";
                    pcode = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                string gst = "";
                try
                {
                    // The value 'Select GST status' is excluded, so a product still carrying it
                    // gets an empty GST tag in the header, the same as a product with no row.
                    cmd.CommandText = "SELECT gsttag FROM Productmaster where pid=@id and gsttag!='Select GST status'";
                    gst = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }

                bool size=false;
                bool metal = false;
                bool finish= false;
                bool qty = false;
                bool price= false;

                string sp = "";

                // These parameters join @id on the command; the flag queries below reference only
                // @category and @pname.
                cmd.Parameters.AddWithValue("@category", category);
                cmd.Parameters.AddWithValue("@pname", pname);

                try
                {
                    cmd.CommandText = "Select size from Productdet_master where category=@category AND Productname=@pname and size!=''";
                    sp = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                // sp is "" either when no detail row has a non-empty size or when the query fails,
                // and size becomes true only when a value came back. The same reset, query and
                // test steps repeat for metal, finish, qty and price.
                if (sp == "")
                {
                    size = false;

                }
                else
                {
                    size = true;
                }


                // sp is reset before each query because a failed query would otherwise keep the
                // previous column's value and set this flag wrongly.
                sp = "";
                try
                {
                    cmd.CommandText = "Select metal from Productdet_master where category=@category AND Productname=@pname and metal!=''";
                    sp = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                if (sp == "")
                {
                    metal = false;

                }
                else
                {
                    metal = true;
                }



                sp = "";
                try
                {
                    cmd.CommandText = "Select finish from Productdet_master where category=@category AND Productname=@pname and finish!=''";
                    sp = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                if (sp == "")
                {
                    finish = false;

                }
                else
                {
                    finish = true;
                }


                sp = "";
                try
                {
                    cmd.CommandText = "Select qty from Productdet_master where category=@category AND Productname=@pname and qty!=''";
                    sp = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                if (sp == "")
                {
                    qty = false;

                }
                else
                {
                    qty = true;
                }


                sp = "";
                try
                {
                    cmd.CommandText = "Select price from Productdet_master where category=@category AND Productname=@pname and price!=''";
                    sp = cmd.ExecuteScalar().ToString();

                }
                catch
                {
                }
                if (sp == "")
                {
                    price = false;

                }
                else
                {
                    price = true;
                }
             
                con.Close();
                // The connection is reopened and left open because Fill keeps an already open
                // connection open, and the ExecuteScalar calls inside the loop below need it open.
                con.Open();

                // The header record goes first, and the detail rows are appended after it in id
                // order.
                records.Add(new Prddet()
                {
                    id = pcode,
                    name = gst,
                    size = size.ToString(),
                    metal = metal.ToString(),
                    finish = finish.ToString(),
                    price = price.ToString(),
                    qty = qty.ToString()

                });

                // convert(int, id) orders the variants numerically, so id 10 follows 9.
                string sql = "SELECT * FROM Productdet_master where category=@category AND Productname=@pname  order by convert(int,id)";
                da = new SqlDataAdapter(sql, con);
                da.SelectCommand.Parameters.AddWithValue("@category", category);
                da.SelectCommand.Parameters.AddWithValue("@pname", pname);

                i++;
                da.Fill(ds, "tab" + i.ToString());

                foreach (DataRow dr in ds.Tables["tab" + i.ToString()].Rows)
                {


                    double disc = 0.0;
                    try
                    {
                        // The parameters are cleared and replaced with this row's category and
                        // uid, which also drops the @id, @category and @pname used above.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@category", dr["category"].ToString());
                        cmd.Parameters.AddWithValue("@uid", uid ?? "");
                        cmd.CommandText = "SELECT disc FROM Vendorcategory_MAster where cid =(SELECT id FROM categoryMAster where id =@category) and vid=@uid";
                        disc = Convert.ToDouble(cmd.ExecuteScalar());

                    }
                    catch
                    {
                    }
                    double price2 = 0.0;
                    try
                    {
                        price2 = Convert.ToDouble(dr["price"].ToString());
                    }
                    catch
                    {
                    }
                    // Price 125 with disc 10 gives 112.5. Math.Round rounds half to even by
                    // default, so the text is "112", while 113.5 would become "114". A missing or
                    // non-numeric price yields "0".
                    price2=price2*(100-disc)/100;
                    string price1 = "";
                    price1 = Math.Round(price2, 0).ToString("0");
                    // When punit is non-empty it is appended, so 112 with punit "box" reads "112 /
                    // box".
                    if (dr["punit"].ToString() != "")
                    {
                        price1 = price1 + " / " + dr["punit"].ToString();
                    }
                    records.Add(new Prddet()
                    {
                        id = pcode,
                        name = dr["Productname"].ToString(),
                        size = dr["size"].ToString(),
                        metal = dr["metal"].ToString(),
                        finish = dr["Finish"].ToString(),
                        price = price1,
                        qty = dr["qty"].ToString()
                    });

                
                   
                }
                con.Close();
            }
            catch (Exception ex)
            {
                records.Add(new Models.Prddet()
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
        /// Counts products whose category name or product name contains crieteria. It returns one
        /// record with the count as text in impcat, leaving id and name unset.
        /// </summary>
        [HttpGet]

        public IEnumerable<Myclass> prdsearchlistcnt(string crieteria)
        {
            List<Myclass> records = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string Str = "";
            try
            {
                bool check = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["shopdb"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                int cnt=0;
                try
                {
                    // The pattern is built as '%' + @crieteria + '%', so the value stays a
                    // parameter. An empty crieteria gives '%%', which matches any non-null name,
                    // and % or _ in crieteria act as wildcards. A product matching both conditions
                    // is counted once.
                    cmd.CommandText = "SELECT COUNT(*) FROM Productmaster where category  IN (SELECT id FROM CATEGORYmaSTER WHERE NAME like '%' + @crieteria + '%')  or Productname like '%' + @crieteria + '%'";
                    cmd.Parameters.AddWithValue("@crieteria", crieteria ?? "");
                    cnt = Convert.ToInt32(cmd.ExecuteScalar());

                }
                catch
                {
                }
                con.Close();
                records.Add(new Models.Myclass()
                {
                    
                    impcat = cnt.ToString(),
                });

                con.Close();
            }
            catch (Exception ex)
            {
                records.Add(new Models.Myclass()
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
    }
}
