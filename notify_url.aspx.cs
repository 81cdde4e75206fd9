/*
 * Handles a payment notification posted to this page and records the result against an order. All
 * posted form fields are copied into a sorted dictionary. If that dictionary is empty, only a
 * plain text message is written. Otherwise the order number and trade status are read from the
 * form. For the two success statuses, the order row is marked as paid in the table named by the
 * tablename query string, and a log row is added to sl_system. Every status then ends in a
 * redirect to a result page.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Com.Alipay;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class notify_url : System.Web.UI.Page {
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    string yonghuming = "";
    string user_ip = "";
    protected void Page_Load(object sender, EventArgs e) {
        try {
            // A missing or failing cookie read leaves the name as an empty string.
            yonghuming = my_b.k_cookie("user_name");
        }
        catch { }
        try {
            user_ip = my_b.k_cookie("user_ip");
        }
        catch { }
        // This runs only when neither cookie produced a value.
        if (yonghuming == "" && user_ip == "") { my_b.user_sta("user_name"); }
        // The log row falls back to the IP cookie value when there is no user name.
        if (yonghuming == "") {
            yonghuming = user_ip;
        }
        SortedDictionary<string, string> sArray = GetRequestPost();
        if (sArray.Count > 0)//判断是否有带返回参数
        {
            Notify aliNotify = new Notify();
            aliNotify.Verify(sArray, Request.Form["notify_id"], Request.Form["sign"]);

            string tablename = "";
            try {
                // A missing tablename makes ToString throw, which is caught, so the table name
                // stays empty and the statements target "sl_".
                tablename = Request.QueryString["tablename"].ToString();
            }
            catch { }

            //商户订单号

            string out_trade_no = Request.Form["out_trade_no"];

            //支付宝交易号

            string trade_no = Request.Form["trade_no"];

            //交易状态

            string trade_status = Request.Form["trade_status"];


            // Only this branch also calls post_duan, with a message chosen by table; TRADE_SUCCESS
            // skips it.
            if (Request.Form["trade_status"] == "TRADE_FINISHED") {
                //交易成功结束
                my_c.genxin("update sl_" + sql_name(tablename) + " set zhuangtai='已付款' where dingdanhao='" + sql_str(out_trade_no) + "'");
                my_c.genxin("insert into sl_system (u1,u2,u3,u4) values('" + sql_str(yonghuming) + "','" + sql_str(out_trade_no) + "','" + sql_str(Request.UserHostAddress.ToString()) + "','会员订单')");
                string tishi = "";
                if (tablename == "hotel_order") {
                    tishi = "酒店付款成功";
                }
                else if (tablename == "zuche_order") {
                    tishi = "租车付款成功";
                }
                else if (tablename == "qianzheng_order") {
                    tishi = "签证付款成功";
                }
                else {
                    // Any other table name, including an empty one, gets the route message.
                    tishi = "线路付款成功";
                }
                my_b.post_duan(out_trade_no, "sl_" + tablename, tishi);
                Response.Redirect("/err.aspx?err=" + "支付成功！&errurl=" + my_b.tihuan("/single.aspx?m=orderok&dingdanhao=" + out_trade_no + "&tablename=" + tablename, "&", "fzw123"));
            }
            else if (Request.Form["trade_status"] == "TRADE_SUCCESS") {
                //交易成功结束
                my_c.genxin("update sl_" + sql_name(tablename) + " set zhuangtai='已付款' where dingdanhao='" + sql_str(out_trade_no) + "'");
                my_c.genxin("insert into sl_system (u1,u2,u3,u4) values('" + sql_str(yonghuming) + "','" + sql_str(out_trade_no) + "','" + sql_str(Request.UserHostAddress.ToString()) + "','会员订单')");
                Response.Redirect("/err.aspx?err=" + "支付成功！&errurl=" + my_b.tihuan("/single.aspx?m=orderok&dingdanhao=" + out_trade_no + "&tablename=" + tablename, "&", "fzw123"));
            }
            else {
                // Any other or missing status updates nothing.
                Response.Redirect("/err.aspx?err=" + "已经支付！&errurl=" + my_b.tihuan("/", "&", "fzw123"));
            }
            Response.Write("success");  //请不要修改或删除
            return;
        }
        else//无返回参数
        {
            Response.Write("无通知参数");
        }
    }
    /// <summary>
    /// 获取支付宝POST过来通知消息，并以“参数名=参数值”的形式组成数组
    /// </summary>
    /// <returns>request回来的信息组成的数组</returns>
    public SortedDictionary<string, string> GetRequestPost() {
        int i = 0;
        SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
        NameValueCollection coll;
        //Load Form variables into NameValueCollection variable.
        coll = Request.Form;

        // Get names of all forms into a string array.
        String[] requestItem = coll.AllKeys;

        // AllKeys holds each name once, so Add never sees a duplicate key; a repeated field
        // arrives as comma-joined values.
        for (i = 0; i < requestItem.Length; i++) {
            sArray.Add(requestItem[i], Request.Form[requestItem[i]]);
        }

        return sArray;
    }
    string sql_str(string s) {
        // Doubles single quotes so "O'Neil" becomes "O''Neil"; null gives "".
        return s == null ? "" : s.Replace("'", "''");
    }
    string sql_name(string s) {
        // Keeps only ASCII letters, digits and underscore; null gives "".
        return Regex.Replace(s ?? "", "[^A-Za-z0-9_]", "");
    }
}
