/*
 * Lets the user named in the user_name cookie claim a coupon through the query string, and
 * otherwise renders a page from a template. On a first, non-postback request with type=add, the
 * coupon row is read from sl_youhuiquan. A claim row with the coupon's expiry and an unused status
 * is then added to sl_user_yhq, and the user is redirected to /err.aspx with a message and a
 * return URL. All SQL is built by string concatenation, with quotes doubled by Sql.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

public partial class erweima : System.Web.UI.Page
{
    private my_basic my_b = new my_basic();
    private my_conn my_c = new my_conn();
    private my_html my_h = new my_html();

    /// <summary>
    /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Brien
    /// becomes O''Brien; null is returned unchanged.
    /// </summary>
    private static string Sql(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            string type = "";
            // With no type parameter the indexer returns null and ToString throws; the empty catch
            // leaves type as "" so the page simply renders.
            try
            {
                type = Request.QueryString["type"].ToString();
            }
            catch { }
            if (type == "add")
            {
                DataTable dt = my_c.GetTable("select * from sl_youhuiquan where youhuiquanbianhao='" + Sql(Request.QueryString["youhuiquanbianhao"].ToString()) + "'");
                // Coupons of these two general types may be held by many users, one claim each;
                // any other type may be claimed only once in total.
                if (dt.Rows[0]["leixing"].ToString() == "通用" || dt.Rows[0]["leixing"].ToString() == "通用多次")
                {
                    if (my_c.GetTable("select * from sl_user_yhq where youhuiquanbianhao='" + Sql(Request.QueryString["youhuiquanbianhao"].ToString()) + "'  and yonghuming='" + Sql(my_b.k_cookie("user_name")) + "' ").Rows.Count == 0)
                    {
                        my_c.genxin("insert into sl_user_yhq (youhuiquanbianhao,yonghuming,youxiaoqi,zhuangtai) values('" + Sql(dt.Rows[0]["youhuiquanbianhao"].ToString()) + "','" + Sql(my_b.k_cookie("user_name")) + "','" + Sql(dt.Rows[0]["youxiaoqi"].ToString()) + "','未使用')");
                        // Response.Redirect ends the response, so every branch under type=add
                        // stops here and the template below is written only when no claim was
                        // attempted.
                        Response.Redirect("/err.aspx?err=获取优惠券成功！&errurl=" + my_b.tihuan("/single.aspx?m=user_yhq&zhuangtai=未使用", "&", "fzw123"));
                    }
                    else
                    {
                        Response.Redirect("/err.aspx?err=此优惠券您已申请！&errurl=" + my_b.tihuan("/", "&", "fzw123"));
                    }
                }
                else
                {
                    // For single-claim coupons, an existing claim by any user blocks a new one.
                    if (my_c.GetTable("select * from sl_user_yhq where youhuiquanbianhao='" + Sql(Request.QueryString["youhuiquanbianhao"].ToString()) + "'").Rows.Count > 0)
                    {
                        Response.Redirect("/err.aspx?err=此优惠券已有人申请！&errurl=" + my_b.tihuan("/single.aspx?m=user_yhq&zhuangtai=未使用", "&", "fzw123"));
                    }
                    else
                    {
                        if (my_c.GetTable("select * from sl_user_yhq where youhuiquanbianhao='" + Sql(Request.QueryString["youhuiquanbianhao"].ToString()) + "' and yonghuming='" + Sql(my_b.k_cookie("user_name")) + "'").Rows.Count == 0)
                        {
                            my_c.genxin("insert into sl_user_yhq (youhuiquanbianhao,yonghuming,youxiaoqi,zhuangtai) values('" + Sql(dt.Rows[0]["youhuiquanbianhao"].ToString()) + "','" + Sql(my_b.k_cookie("user_name")) + "','" + Sql(dt.Rows[0]["youxiaoqi"].ToString()) + "','未使用')");
                            Response.Redirect("/err.aspx?err=获取优惠券成功！&errurl=" + my_b.tihuan("/single.aspx?m=user_yhq&zhuangtai=未使用", "&", "fzw123"));
                        }
                        else
                        {
                            Response.Redirect("/err.aspx?err=此优惠券您已申请！&errurl=" + my_b.tihuan("/", "&", "fzw123"));
                        }
                    }
                }

            }
            // The template folder comes from the "template" app setting; the file is read with the
            // system default encoding and expanded by Single_page before being written.
            string template = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "/template/" + ConfigurationSettings.AppSettings["template"].ToString() + "/erweima.html", Encoding.Default);
            Response.Write(my_h.Single_page(template));
        }
    }
}
