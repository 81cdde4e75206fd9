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
            String yh = "";
            try { yh = my_b.k_cookie("user_name"); }
            catch { Response.Write("err"); }
            String kahao = my_b.c_string(Request.QueryString["kahao"].ToString());
            String fl = my_b.c_string(Request.QueryString["fenlei"].ToString());
            String type = my_b.c_string(Request.QueryString["type"].ToString());
            //查看卡号能否使用
            DataTable kc = my_c.GetTable("select * from sl_chongzhika where kahao='" + sql_str(kahao) + "' and fenlei='" + sql_str(fl) + "' and zhuangtai='未使用'");

            if (kc.Rows.Count > 0)//卡号有效
            {
                //类型区分
                if (fl == "兑换")
                {
                    //查询课程
                    String sps = "";
                    try { sps = Request.QueryString["id"].ToString(); }
                    catch { }
                    //只保留数字编号
                    sps = String.Join(",", Array.FindAll(sps.Split(','), s => { int n; return int.TryParse(s, out n); }));
                    DataTable sp_dv = my_c.GetTable("select * from sl_kecheng where id in (" + kc.Rows[0]["shipin"].ToString() + ") and id in (" + sps + ")");
                    //构建购物车并生成订单
                    if (type=="add")
                    {
                        for (int i = 0; i < sp_dv.Rows.Count; i++)
                        {
                            //定义订单号
                            String dingdanhao = my_b.bianhao;
                            //构建insert语句
                            String inser_cart = "insert into sl_kc_cart(biaoti,danjia,shuliang,xiaoji,laiyuanbianhao,zhangbianhao,jiebianhao,dingdanhao,yonghuming) values('" + sql_str(sp_dv.Rows[i]["biaoti"].ToString()) + "'," + sp_dv.Rows[i]["jiage"].ToString() + ",1," + sp_dv.Rows[i]["jiage"].ToString() + "," + sp_dv.Rows[i]["id"].ToString() + ",0,0,'" + dingdanhao + "','" + sql_str(yh) + "')";
                            //构建订单
                            String order = "insert into 	sl_kc_order(dingdanhao,yonghuming,zhifufangshi,zhuangtai,chanpinjine,jine,songfen,laoshi,chuli) values('" + dingdanhao + "','" + sql_str(yh) + "','兑换','已付款'," + sp_dv.Rows[i]["jiage"].ToString() + "," + sp_dv.Rows[i]["jiage"].ToString() + ",'否','" + sql_str(sp_dv.Rows[i]["yonghuming"].ToString()) + "','否')";

                            //执行数据库
                            my_c.genxin(inser_cart);
                            my_c.genxin(order);
                        }
                        //更改卡号状态
                        my_c.genxin("update sl_chongzhika set zhuangtai='已使用' where id=" + kc.Rows[0]["id"].ToString());
                        Response.Write("ok|" + kc.Rows[0]["shipin"].ToString());

                    }
                    else
                    {
                        Response.Write("ok|" + kc.Rows[0]["shipin"].ToString());
                    }
                }
                else { 
                    //生成财务账单
                    my_c.genxin("insert into sl_caiwu(dingdanhao,zhifufangshi,yonghuming,zhuangtai,leixing,miaoshu,jine) values('','','" + sql_str(yh) + "','已付款','兑换','卡号：" + sql_str(kahao) + "，充值" + kc.Rows[0]["mianzhi"].ToString() + "元'," + kc.Rows[0]["mianzhi"].ToString() + ")");
                    //更改卡号状态
                    my_c.genxin("update sl_chongzhika set zhuangtai='已使用' where id=" + kc.Rows[0]["id"].ToString());
                    Response.Write("ok|" + kc.Rows[0]["mianzhi"].ToString());
                }
            }
            else //卡号无效
            {
                Response.Write("err");
                Response.End();
            }



        }
    }
}
