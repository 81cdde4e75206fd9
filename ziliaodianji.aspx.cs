/*
 * Answers a request with a short text summary of the current user's sl_wendang rows, ranked by
 * renqi from highest down. The user name comes from a cookie, and up to six rows are turned into
 * two comma-separated lists: quoted, JavaScript-escaped biaoti values and raw renqi values. The
 * type query value picks which list is written, or both joined by "|".
 */
using System;
using System.Data;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class ziliaodianji : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    private my_basic my_b = new my_basic();
    private my_conn my_c = new my_conn();
    private my_html my_h = new my_html();

    protected void Page_Load(object sender, System.EventArgs e) {
        if (!Page.IsPostBack)
        {
            string user_name = "";
            try
            {
                user_name = my_b.k_cookie("user_name");
            }
            catch
            {
                // If reading the cookie throws, the client gets the plain text "err" and the
                // response stops.
                Response.Write("err");
                Response.End();
            }
            string type = Request.QueryString["type"] ?? "";
            string str_categories = "";
            string str_shijian = "";
            // Doubling single quotes keeps the name inside the SQL literal; a null name becomes
            // empty.
            System.Data.DataTable dt1 = my_c.GetTable("select * from sl_wendang where yonghuming='" + (user_name ?? "").Replace("'", "''") + "' order by renqi desc");
            // The bound i <= 5 caps output at six rows.
            for (int i = 0; i <= 5 && i < dt1.Rows.Count; i++) {
                if (str_categories == "")
                {
                    // The first item has no leading comma, so titles A and B give " 'A', 'B'".
                    str_categories = " '" + HttpUtility.JavaScriptStringEncode(dt1.Rows[i]["biaoti"].ToString()) + "'";
                    str_shijian = dt1.Rows[i]["renqi"].ToString();
                }
                else
                {
                    str_categories = str_categories + ", '" + HttpUtility.JavaScriptStringEncode(dt1.Rows[i]["biaoti"].ToString()) + "'";
                    str_shijian = str_shijian + "," + dt1.Rows[i]["renqi"].ToString();
                }
            }
            // Any other type value, including none, writes nothing.
            if (type == "categories")
            {
                Response.Write(str_categories);
            }
            if (type == "shijian")
            {
                Response.Write(str_shijian);
            }
            if (type == "all")
            {
                Response.Write(str_categories + "|" + str_shijian);
            }
        }
    }
}
