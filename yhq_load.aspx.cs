/*
 * Redeems a card on the first, non-postback GET: it looks up an unused sl_chongzhika row matching
 * the query's kahao and fenlei, then either books matching courses or records a sl_caiwu payment,
 * and answers in plain text. Both booking branches mark the card used and reply "ok|" plus a card
 * column; a preview request replies without changing the card, and a card with no match gets
 * "err".
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
    
public partial class yhq_load : System.Web.UI.Page
{
    private my_basic my_b = new my_basic();
    private my_conn my_c = new my_conn();
    private my_html my_h = new my_html();
    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil becomes
    /// O''Neil; null becomes an empty string.
    /// </summary>
    private static String sql_str(String s)
    {
        return s == null ? "" : s.Replace("'", "''");
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        //未提交时执行
        if (!Page.IsPostBack)
        {
            //获取登录账户
            String yonghuming = "";
            // On failure "err" is written but execution goes on with an empty user name, so the
            // response may hold "err" followed by a later "ok|" reply.
            try { yonghuming = my_b.k_cookie("user_name"); }
            catch { Response.Write("err"); }
            // Each of these three query values must be present, since ToString on a missing key
            // throws.
            String kahao = my_b.c_string(Request.QueryString["kahao"].ToString());
            String fenlei = my_b.c_string(Request.QueryString["fenlei"].ToString());
            String type = my_b.c_string(Request.QueryString["type"].ToString());
            //查看卡号能否使用
            DataTable chongzhika = my_c.GetTable("select * from sl_chongzhika where kahao='" + sql_str(kahao) + "' and fenlei='" + sql_str(fenlei) + "' and zhuangtai='未使用'");

            // Only the first matching card row is read below.
            if (chongzhika.Rows.Count > 0)//卡号有效
            {
                //类型区分
                if (fenlei == "兑换")
                {
                    //查询课程
                    String kecheng_ids = "";
                    try { kecheng_ids = Request.QueryString["id"].ToString(); }
                    catch { }
                    //只保留数字编号
                    kecheng_ids = String.Join(",", Array.FindAll(kecheng_ids.Split(','), s => { int n; return int.TryParse(s, out n); }));
                    // Selects courses that are both listed in the card's shipin column and
                    // requested by id.
                    DataTable kecheng = my_c.GetTable("select * from sl_kecheng where id in (" + chongzhika.Rows[0]["shipin"].ToString() + ") and id in (" + kecheng_ids + ")");
                    //构建购物车并生成订单
                    if (type=="add")
                    {
                        // Each course gets its own order number, read once per loop pass and
                        // shared by its cart row and order row.
                        for (int i = 0; i < kecheng.Rows.Count; i++)
                        {
                            //定义订单号
                            String dingdanhao = my_b.bianhao;
                            //构建insert语句
                            String insert_cart = "insert into sl_kc_cart(biaoti,danjia,shuliang,xiaoji,laiyuanbianhao,zhangbianhao,jiebianhao,dingdanhao,yonghuming) values('" + sql_str(kecheng.Rows[i]["biaoti"].ToString()) + "'," + kecheng.Rows[i]["jiage"].ToString() + ",1," + kecheng.Rows[i]["jiage"].ToString() + "," + kecheng.Rows[i]["id"].ToString() + ",0,0,'" + dingdanhao + "','" + sql_str(yonghuming) + "')";
                            //构建订单
                            String order = "insert into 	sl_kc_order(dingdanhao,yonghuming,zhifufangshi,zhuangtai,chanpinjine,jine,songfen,laoshi,chuli) values('" + dingdanhao + "','" + sql_str(yonghuming) + "','兑换','已付款'," + kecheng.Rows[i]["jiage"].ToString() + "," + kecheng.Rows[i]["jiage"].ToString() + ",'否','" + sql_str(kecheng.Rows[i]["yonghuming"].ToString()) + "','否')";

                            //执行数据库
                            my_c.genxin(insert_cart);
                            // The course price jiage fills unit price, subtotal and both order
                            // amounts; laoshi comes from the course's yonghuming column.
                            my_c.genxin(order);
                        }
                        //更改卡号状态
                        my_c.genxin("update sl_chongzhika set zhuangtai='已使用' where id=" + chongzhika.Rows[0]["id"].ToString());
                        // The card is marked used after the loop even when no course matched.
                        Response.Write("ok|" + chongzhika.Rows[0]["shipin"].ToString());

                    }
                    else
                    {
                        // Any type other than "add" only reports the card's shipin list and leaves
                        // the card unused.
                        Response.Write("ok|" + chongzhika.Rows[0]["shipin"].ToString());
                    }
                }
                else { 
                    //生成财务账单
                    my_c.genxin("insert into sl_caiwu(dingdanhao,zhifufangshi,yonghuming,zhuangtai,leixing,miaoshu,jine) values('','','" + sql_str(yonghuming) + "','已付款','兑换','卡号：" + sql_str(kahao) + "，充值" + chongzhika.Rows[0]["mianzhi"].ToString() + "元'," + chongzhika.Rows[0]["mianzhi"].ToString() + ")");
                    //更改卡号状态
                    my_c.genxin("update sl_chongzhika set zhuangtai='已使用' where id=" + chongzhika.Rows[0]["id"].ToString());
                    // The reply carries the card's face value mianzhi, also used as the sl_caiwu
                    // amount.
                    Response.Write("ok|" + chongzhika.Rows[0]["mianzhi"].ToString());
                }
            }
            else //卡号无效
            {
                Response.Write("err");
                // Ends the response so nothing more is written after "err".
                Response.End();
            }



        }
    }
}
