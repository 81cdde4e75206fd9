using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

public partial class kechengshouru : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();
    protected void Page_Load(object sender, EventArgs e)
    {

        if (!Page.IsPostBack)
        {
            string user_name = "";
            // If reading the cookie throws, the response is just err and ends, so no query runs.
            try
            {
                user_name = my_b.k_cookie("user_name");
            }
            catch
            {
                Response.Write("err");
                Response.End();
            }
            string type = Request.QueryString["type"] ?? "";//维度
            string biaoti = "";
            string shuju = "";
            // Single quotes are doubled because the name is concatenated into the SQL literal
            // below; a null name becomes empty.
            string safeUser = (user_name ?? "").Replace("'", "''");
            // For each course owned by the user, shu sums jine over orders with the given status
            // whose cart rows point back to the course id; the largest totals come first.
            DataTable dt = my_c.GetTable("select *,(select sum(o.jine) from sl_kc_order as o,sl_kc_cart as c where o.dingdanhao=c.dingdanhao and o.zhuangtai='已付款' and c.laiyuanbianhao=kc.id) as shu from sl_kecheng as kc where kc.yonghuming='" + safeUser + "' order by shu desc");
            // i <= 5 caps the lists at the top six courses.
            for (int i = 0; i <= 5 && i < dt.Rows.Count; i++)
            {
                // The first item gets no leading comma, so titles A and B with totals 30 and 12
                // give 'A', 'B' and 30,12.
                if (biaoti == "")
                {
                    biaoti = " '" + HttpUtility.JavaScriptStringEncode(dt.Rows[i]["biaoti"].ToString()) + "'";
                    shuju = dt.Rows[i]["shu"].ToString();
                }
                else
                {
                    biaoti = biaoti + ", '" + HttpUtility.JavaScriptStringEncode(dt.Rows[i]["biaoti"].ToString()) + "'";
                    shuju = shuju + "," + dt.Rows[i]["shu"].ToString();
                }
            }
            // type picks the output: titles, totals, or both joined by |; any other value writes
            // nothing.
            if (type == "categories")
            {
                Response.Write(biaoti);
            }
            if (type == "shijian")
            {
                Response.Write(shuju);
            }
            if (type == "all")
            {
                Response.Write(biaoti + "|" + shuju);
            }
        }
    }
}
