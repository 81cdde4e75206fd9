/*
 * On the first request (not a postback), reads the user name from a cookie and loads that user's
 * sl_kecheng rows, each with a count of the sl_time rows that reference it. It then writes up to
 * six titles and counts as comma-separated text, chosen by the type query parameter, with both
 * lists in the same order.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class xueshengtime : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            string user_name = "";
            try
            {
                user_name = my_b.k_cookie("user_name");
            }
            catch
            {
                // If reading the cookie throws, the response ends here with "err".
                Response.Write("err");
                Response.End();
            }
            string type = Request.QueryString["type"] ?? "";
            string biaoti = "";
            string shijian = "";
            // Doubling single quotes keeps the name inside the SQL string literal it is joined
            // into.
            string safeUser = (user_name ?? "").Replace("'", "''");
            DataTable table = my_c.GetTable("select *,(select count(id) from sl_time as t where t.laiyuanbianhao=kc.id) as shu from sl_kecheng as kc where kc.yonghuming='" + safeUser + "' order by shu desc");
            // With i <= 5, at most six rows are used, taken in descending count order.
            for (int i = 0; (i <= 5) && (i < table.Rows.Count); i++)
            {
                // An empty biaoti marks the first row, which gets no leading comma.
                if (biaoti == "")
                {
                    biaoti = " '" + HttpUtility.JavaScriptStringEncode(table.Rows[i]["biaoti"].ToString()) + "'";
                    shijian = table.Rows[i]["shu"].ToString();
                }
                else
                {
                    biaoti = biaoti + ", '" + HttpUtility.JavaScriptStringEncode(table.Rows[i]["biaoti"].ToString()) + "'";
                    shijian = shijian + "," + table.Rows[i]["shu"].ToString();
                }
            }
            // A missing or unknown type writes nothing. With "all", the two lists are joined by a
            // pipe, for example " 'A', 'B'|3,1".
            if (type == "categories")
            {
                Response.Write(biaoti);
            }
            if (type == "shijian")
            {
                Response.Write(shijian);
            }
            if (type == "all")
            {
                Response.Write(biaoti + "|" + shijian);
            }
        }
    }
}
