/*
 * Counts a user's sl_time rows in each of the last twelve calendar months for chart output. On
 * first load the name comes from a cookie, each month gets one count query, and three strings grow
 * together: month labels, comma-separated counts and a list of name/time objects. The type query
 * value picks which one is written back.
 */
using System;
using System.Data;

public partial class xuexishichang : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string name = "";
            try
            {
                name = my_b.k_cookie("user_name");
            }
            catch
            {
                // A failed cookie read writes "err" and ends the response, so no query runs.
                Response.Write("err"); Response.End();
            }


            string type = Request.QueryString["type"] ?? "";

            DateTime today = DateTime.Now;
            DateTime months = DateTime.Now;
            string fenlei = "";
            string sl = "";
            string shuju = "";
            // Single quotes are doubled because the name is placed inside a SQL string literal.
            string safeName = (name ?? "").Replace("'", "''");

            // Runs oldest month first: in March, the labels go from April of last year to March.
            for (int i = -11; i <= 0; i++)
            {
                months = today.AddMonths(i);
                // datediff(month, ...) = 0 matches rows whose dtime falls in the same calendar
                // month as months, whatever the day.
                DataTable tableall = my_c.GetTable("select * from sl_time where datediff(month, dtime ,'" + months.ToString() + "') = 0 and yonghuming='" + safeName + "'");
                // Only the first month omits the leading separator in fenlei and sl.
                if (fenlei == "")
                {
                    fenlei = " '" + months.Month + "月'";
                    sl = tableall.Rows.Count.ToString();
                    shuju = shuju + "{'name':'" + months.Month + "月','time':" + tableall.Rows.Count + "},";
                }
                else
                {
                    fenlei = fenlei + ", '" + months.Month + "月'";
                    sl = sl + "," + tableall.Rows.Count.ToString();
                    shuju = shuju + "{'name':'" + months.Month + "月','time':" + tableall.Rows.Count + "},";
                }
            }
            // Any other type, or none, writes nothing.
            if (type == "categories")
            {
                Response.Write(fenlei);

            }
            if (type == "shijian")
            {
                Response.Write(sl);

            }
            if (type == "data")
            {
                Response.Write("{'list':[" + shuju + "]}");

            }
            if (type == "all")
            {
                Response.Write(fenlei+"|"+sl);
            }
        }
    }
}
