/*
 * Returns chart data for the signed-in user's courses: it reads the user name cookie, ranks that
 * user's courses by distinct buyers in paid orders, and joins the top titles and counts into
 * comma-separated strings chosen by the type query value.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

public partial class xueshengshu : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            string user_name = "";
            try
            {
                user_name = my_b.k_cookie("user_name");
            }
            catch
            {
                Response.Write("err");
                // If the cookie cannot be read, the page answers err and stops before any query.
                Response.End();
            }
            string type = Request.QueryString["type"] ?? "";
            string biaoti = "";
            string shijian = "";
            // Doubling single quotes keeps a name such as O'Neil inside the SQL string literal.
            string safe_user_name = (user_name ?? "").Replace("'", "''");
            DataTable dt = my_c.GetTable("select *,(select count(distinct c.yonghuming) from sl_kc_cart as c,sl_kc_order as o where c.dingdanhao=o.dingdanhao and c.laiyuanbianhao=kc.id and o.zhuangtai='已付款') as shu from sl_kecheng as kc where kc.yonghuming='" + safe_user_name + "' order by shu desc");
            // i runs from 0 to 5, so at most six courses are used, highest count first.
            for (int i = 0; i <= 5&&i<dt.Rows.Count; i++)
            {
                if (biaoti == "")
                {
                    // Titles are quoted and counts are not, so two rows give 'A', 'B' and 3,1.
                    biaoti = " '" + dt.Rows[i]["biaoti"].ToString() + "'";
                    shijian = dt.Rows[i]["shu"].ToString();
                }
                else
                {
                    biaoti = biaoti + ", '" + dt.Rows[i]["biaoti"].ToString() + "'";
                    shijian = shijian + "," + dt.Rows[i]["shu"].ToString();
                }
            }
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
                // A pipe separates the two lists, and any other type writes nothing.
                Response.Write(biaoti + "|" + shijian);
            }
        }
    }
}
