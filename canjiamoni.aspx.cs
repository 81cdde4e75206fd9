/*
 * On a first request, reads the user name from a cookie, counts the distinct question banks that
 * user recorded as tests in each of the last twelve calendar months, and writes those counts as
 * text. The query string "type" chooses the output: month labels, comma-separated counts, a list
 * of name and count objects, or labels and counts joined; any other value writes nothing.
 */
using System;
using System.Data;

public partial class canjiamoni : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            string yonghuming = "";//用户名

            try
            {
                // If reading the cookie throws, the response becomes "err" and ends.
                yonghuming = my_b.k_cookie("user_name");
            }
            catch
            {
                Response.Write("err");
                Response.End();
            }
            string type = Request.QueryString["type"] ?? "";

            DateTime today = DateTime.Now;
            DateTime months;
            string categories = "";
            string shijian = "";
            string djson = "";
            // Single quotes are doubled because the name is placed inside an SQL string literal.
            string safeYonghuming = (yonghuming ?? "").Replace("'", "''");
       
            // Offsets -11 to 0 give twelve months, oldest first; in March the first label is "4月".
            for (int i = -11; i <= 0; i++)
            {
         
                months = today.AddMonths(i);

                // A month difference of zero matches records in the same calendar month, and
                // DISTINCT counts each bank once.
                DataTable dataTable = my_c.GetTable("select DISTINCT tikubianhao from sl_zuotijilu where datediff(month, dtime ,'" + months + "') = 0 and yonghuming='" + safeYonghuming + "' and leixing='测试'");


               
                // Only the first month's entry is written without a leading comma.
                if (categories == "")
                {
                    categories = " '" + months.Month + "月'";
                    shijian = dataTable.Rows.Count.ToString();
                    djson = djson + "{'name':'" + months.Month + "月','time':" + dataTable.Rows.Count + "},";

                }
                else
                {
                    categories = categories + ", '" + months.Month + "月'";
                    shijian = shijian + "," + dataTable.Rows.Count;
                    djson = djson + "{'name':'" + months.Month + "月','time':" + dataTable.Rows.Count + "},";

                }



            }

            if (type == "categories")
            {
                Response.Write(categories);

            }
            if (type == "shijian")
            {
                Response.Write(shijian);

            }

            if (type=="data")
            {
                Response.Write("{'list':["+djson+"]"); 
            }

         

            if (type == "all")
            {
                // The "|" separates the label list from the count list.
                Response.Write(categories + "|" + shijian);

            }


        }
    }
}
