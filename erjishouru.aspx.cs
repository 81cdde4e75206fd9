/*
 * Builds a twelve-month referral income summary on the first load only, writes it as text and
 * ignores postbacks. Each month from eleven months ago up to the current one is summed, oldest
 * first, and the sum is added to three strings built side by side. The "type" query value picks
 * which string is written, and any other value writes nothing.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class erjishouru : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            //获取用户
            string from_user = "";
            // If reading the cookie through my_b.k_cookie throws, the response is "err" and it
            // ends there.
            try
            {
                from_user = my_b.k_cookie("user_name");
            }
            catch
            {
                Response.Write("err");
                Response.End();
            }
            // Doubling single quotes lets the name sit inside the SQL string literal, and a null
            // name becomes empty.
            from_user = (from_user ?? "").Replace("'", "''");

            string type = Request.QueryString["type"] ?? "";
            //创建变量
            DateTime dang_qian_shi_jian = System.DateTime.Now;//当前时间

            DateTime shi_jian_bian_liang = System.DateTime.Now;//时间变量
            string legend = "";
            string nian_yue_shuju = "";//年月数据
            string shuju = "";
            string jine = "";

            //循环
            for (int i = -11; i <= 0; i++)
            {
                shi_jian_bian_liang = dang_qian_shi_jian.AddMonths(i);//增加月份
                // Sums paid orders whose dtime falls in the same calendar month as the loop date,
                // counting only users whose jieshaoren is the current user.
                DataTable dt = my_c.GetTable("select sum(jine) as jine from sl_kc_order where datediff(month, dtime ,'" + shi_jian_bian_liang.ToString() + "') = 0 and zhuangtai='已付款' and yonghuming in (select yonghuming from sl_user where jieshaoren in (select yonghuming from sl_user where yonghuming='" + from_user + "'))");
                // SUM over no rows gives DBNull, whose text is empty, so it becomes 0.
                if (dt.Rows[0]["jine"].ToString() == "") 
                {
                    jine = "0";
                }
                else
                {
                    jine = dt.Rows[0]["jine"].ToString();
                }

                // On the first pass no leading comma is added; for example, when the current month
                // is March, i = -11 gives " '4月'".
                if (legend == "")
                {
                    legend = " '" + shi_jian_bian_liang.Month + "月'";
                    nian_yue_shuju = jine;
                    // Every entry ends with a comma, so the list closes with a trailing comma.
                    shuju = shuju + "{'name':'" + shi_jian_bian_liang.Month + "月','time':" + jine + "},";
                }
                else
                {
                    legend = legend + ", '" + shi_jian_bian_liang.Month + "月'";
                    nian_yue_shuju= nian_yue_shuju + "," + jine;
                    shuju = shuju + "{'name':'" + shi_jian_bian_liang.Month + "月','time':" + jine + "},";
                }

            }

            if (type == "categories")
            {
                Response.Write(legend);
            }

            if (type == "shijian")
            {
                Response.Write(nian_yue_shuju);
            }

            if (type == "data")
            {
                Response.Write("{'list':[" + shuju + "]}");
            }
            if (type == "all")
            {
                // "all" joins the month labels and the amounts with "|".
                Response.Write(legend + "|" + nian_yue_shuju);
            }
        }
    }
}
