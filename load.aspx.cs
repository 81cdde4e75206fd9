/*
 * On first load, looks up a record by numeric id and writes its file location(s) as plain text,
 * but only when the cookie's user has a matching order whose status is 已付款. The type value
 * "kepuzhishi" picks the video tables; any other value uses the document tables.
 */
using System;
using System.Data;

public partial class load : System.Web.UI.Page {
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();
    protected void Page_Load(object sender, EventArgs e) {
        if (!Page.IsPostBack) {
            string u_name = "";
            try {
                // If reading the cookie throws, u_name stays empty and the order query runs with
                // an empty user name.
                u_name = my_b.k_cookie("user_name");
            } catch {
                Response.Write("");
            }
            string bh = my_b.c_string(Request.QueryString["id"].ToString());
            string type = my_b.c_string(Request.QueryString["type"].ToString());
            long bhValue;
            // A non-numeric id ends the request with an empty response; otherwise the reparsed
            // number replaces bh in the SQL, so "007" becomes "7".
            if (!long.TryParse(bh, out bhValue)) {
                return;
            }
            bh = bhValue.ToString();
            // Doubling single quotes keeps the name inside its SQL string literal, so O'Neil
            // becomes O''Neil.
            string safeName = (u_name ?? "").Replace("'", "''");
            if (type == "kepuzhishi") { //科普知识视频
                DataTable ziliao = my_c.GetTable("select * from sl_kepuzhishi where id=" + bh);
                DataTable order = my_c.GetTable("select * from sl_zhishi_order where yonghuming='" + safeName + "' and laiyuanbianhao=" + bh + " and zhuangtai='已付款'");
                if (order.Rows.Count > 0) {
                    // Writes the document and video addresses joined by "|", as in "a.pdf|b.mp4".
                    Response.Write(ziliao.Rows[0]["wendangdizhi"].ToString() + "|" + ziliao.Rows[0]["shipindizhi"].ToString());
                }
            } else {
                DataTable ziliao = my_c.GetTable("select * from sl_wendang where id=" + bh);
                DataTable order = my_c.GetTable("select * from sl_wd_order where yonghuming='" + safeName + "' and laiyuanbianhao=" + bh + " and zhuangtai='已付款'");
                if (order.Rows.Count > 0) {
                    // Writes only the wenjian column, with no separator.
                    Response.Write(ziliao.Rows[0]["wenjian"].ToString());
                }
            }
        }
    }
}
