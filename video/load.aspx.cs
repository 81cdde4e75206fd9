/// <summary>
/// Writes "ok" when the user named in the cookie has a paid order covering the requested id, either
/// for the whole sl_kecheng row or for this sl_jie row alone. Page_Load reads the sl_jie row, finds
/// the sl_kecheng row whose kechengjie equals its laiyuanbianhao, then checks two sl_kc_cart
/// lookups against sl_kc_order status. Otherwise nothing is written, and "ok" appears twice when
/// both checks pass.
/// </summary>
public class video_Load : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    /// <summary>
    /// Doubles single quotes so the value can sit inside a quoted SQL literal; null becomes an
    /// empty string.
    /// </summary>
    private static string SqlText(string value) {
        if (value == null) {
            return "";
        }
        return value.Replace("'", "''");
    }
    protected void Page_Load(object sender, System.EventArgs e) {
        if (!Page.IsPostBack) {
            string user_name = "";
            // If reading the cookie throws, user_name stays empty and the lookups run with an
            // empty user name.
            try {
                user_name = my_b.k_cookie("user_name");
            }
            catch {
                Response.Write("");
            }
            string id = my_b.c_string(Request.QueryString["id"].ToString());
            long id_number;
            // A non-numeric id ends with an empty response; reformatting the parsed number (e.g.
            // "007" becomes "7") lets it be concatenated unquoted.
            if (!long.TryParse(id, out id_number)) {
                return;
            }
            id = id_number.ToString();
            string safe_user_name = SqlText(user_name);
            System.Data.DataTable jie_dt = my_c.GetTable("select * from sl_jie where id=" + id);
            if (jie_dt.Rows.Count > 0) {
                System.Data.DataTable kc_dt = my_c.GetTable("select * from sl_kecheng where kechengjie='" + SqlText(jie_dt.Rows[0]["laiyuanbianhao"].ToString()) + "'");
                if (kc_dt.Rows.Count > 0) {
                    // jiebianhao=0 matches cart entries for the whole sl_kecheng row; the next
                    // query matches entries for this id only.
                    System.Data.DataTable cartkc_dt = my_c.GetTable("select * from sl_kc_cart where laiyuanbianhao=" + kc_dt.Rows[0]["id"].ToString() + " and jiebianhao=0 and (dingdanhao is not null or dingdanhao<>'') and yonghuming='"
                                    + safe_user_name + "'");
                    System.Data.DataTable cartjie_dt = my_c.GetTable("select * from sl_kc_cart where laiyuanbianhao=" + kc_dt.Rows[0]["id"].ToString() + " and jiebianhao=" + id + " and (dingdanhao is not null or dingdanhao<>'') and yonghuming='"
                                    + safe_user_name + "'");
                    // Only the first matching cart row's order number is checked.
                    if (cartkc_dt.Rows.Count > 0
                                && my_c.GetTable("select * from sl_kc_order where dingdanhao='" + SqlText(cartkc_dt.Rows[0]["dingdanhao"].ToString()) + "' and zhuangtai='已付款'").Rows.Count > 0) {
                        Response.Write("ok");
                    }
                    if (cartjie_dt.Rows.Count > 0
                                && my_c.GetTable("select * from sl_kc_order where dingdanhao='" + SqlText(cartjie_dt.Rows[0]["dingdanhao"].ToString()) + "' and zhuangtai='已付款'").Rows.Count > 0) {
                        Response.Write("ok");
                    }
                }
            }
        }
    }
    private my_basic my_b = new my_basic();
    private my_conn my_c = new my_conn();
    private my_html my_h = new my_html();
}
