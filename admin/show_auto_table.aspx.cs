/*
 * Shows one record of a model's data table as a label/value grid and lets the user approve or
 * reject it with a note. On the first request, Page_Load reads the model's field definitions and
 * the record, then adds one two-cell row per field, with set_kj_edit drawing the value cell. Both
 * click handlers look up the table name again and set the record's renzhengzhuangtai and
 * shenheshuoming. Approval also updates the matching sl_user row.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

public partial class admin_show_auto_table : System.Web.UI.Page
{

       my_conn my_c = new my_conn();
    my_basic my_b=new my_basic();




    /// <summary>
    /// Picks how to draw user_value from the field type. Each matching branch returns early, so
    /// exactly one control is added to the cell.
    /// </summary>
    public void set_kj_edit(TableCell c,string type,string id,string txt_value,string user_value) {


     #region 文件框

        if (type == "文件框")
        {

            Literal lc = new Literal();
            // The same encoded path is shown as text and used as the link target.
            lc.Text = HttpUtility.HtmlEncode(user_value) + "&nbsp;&nbsp;<a href='" + HttpUtility.HtmlEncode(user_value) + "' target='_blank'>下载文件</a>";
            c.Controls.Add(lc);
            return;

        }

        #endregion

        #region 缩略图
        if ( type == "缩略图" || type=="头像")
        {

            Literal lc = new Literal();
            // The path is URL-encoded for the query string and then HTML-encoded for the
            // attribute. If the image fails to load, onerror swaps in images/nopic.jpg.
            lc.Text = "<a href='showpic.aspx?url=" + HttpUtility.HtmlEncode(HttpUtility.UrlEncode(user_value)) + "' target=_blank><img onerror=\"this.src='images/nopic.jpg';\"  src='" + HttpUtility.HtmlEncode(user_value) + "' height='160px'></a>";


            c.Controls.Add(lc);
            return;

        }

        #endregion
      

        #region 备注

        {

            // Any type other than "文件框", "缩略图" or "头像" falls through to here as plain encoded
            // text.
            Literal lc = new Literal();
            lc.Text = HttpUtility.HtmlEncode(user_value);
            c.Controls.Add(lc);

        }

        #endregion

      


    }


    protected void Page_Load(object sender, EventArgs e)
    {





     // The grid is built only on the first request, not on postbacks from the buttons.
     if (this.Page.IsPostBack == false)
        {


            // Fields are ordered by u9 and then id, which sets the row order on screen. int.Parse
            // throws if Model_id is missing or not numeric.
            DataTable dt0 = my_c.GetTable("select * from "+ ConfigurationSettings.AppSettings["Prefix"].ToString() +"Field where Model_id="+int.Parse(Request.QueryString["Model_id"].ToString())+"  order by u9,id");


           
            // The table name is the u1 value of the Model row. The record is then fetched from
            // that table by the id query value.
            DataTable dt2 = my_c.GetTable("select * from "+my_b.get_value("u1",ConfigurationSettings.AppSettings["Prefix"].ToString() +"Model","where id="+int.Parse(Request.QueryString["Model_id"].ToString()))+" where id="+int.Parse(Request.QueryString["id"].ToString()));
            
            int row, col;
            int _row, _col;
            // With row = 1 and col = 2, each field yields one row of two cells.
            row = 1;
            col = 2;
            for (_row = 0; _row < dt0.Rows.Count && dt2.Rows.Count > 0; _row++)
            {

                for (_col = 0; _col < row; _col++)
                {
                    TableRow TableRow0 = new TableRow();
                    int k;



                    for (k = 0; k < col; k++)
                    {
                        TableCell TableCell0 = new TableCell();



                        if (k == 0)
                        {
                            // Column 0 holds the field's caption from u2, right-aligned through
                            // the tRight class.
                            TableCell0.Controls.Add(new LiteralControl(dt0.Rows[_row]["u2"].ToString()));
                            TableCell0.CssClass = "tRight";



                        }
                        else if (k == 1)
                        {


                            // dt2.Rows[0] is the record; without one the loop above shows no rows.
                            this.set_kj_edit(TableCell0, dt0.Rows[_row]["u6"].ToString(), dt0.Rows[_row]["u1"].ToString(), dt0.Rows[_row]["u8"].ToString(), dt2.Rows[0][dt0.Rows[_row]["u1"].ToString()].ToString());


                        }


                        TableRow0.Cells.Add(TableCell0);
                    }




                    this.Table1.Rows.Add(TableRow0);
                }
            }






        }



    }
    /// <summary>
    /// Approves the record. The table name is fetched again because Page_Load skips its work on
    /// postback.
    /// </summary>
    protected void LinkButton1_Click(object sender, EventArgs e)
    {
        


        string _name=my_b.get_value("u1",ConfigurationSettings.AppSettings["Prefix"].ToString() +"Model","where id="+int.Parse(Request.QueryString["Model_id"].ToString()));
        DataTable dt2 = my_c.GetTable("select * from "+_name+" where id="+int.Parse(Request.QueryString["id"].ToString()));

        if (dt2.Rows.Count > 0) {
            // This runs only if the record exists. Quotes in yonghuming are doubled before being
            // placed in the SQL literal.
            my_c.genxin("update	sl_user set shenhe='通过',leixing='老师' where yonghuming='" + dt2.Rows[0]["yonghuming"].ToString().Replace("'", "''") + "'");
        }

        // This status update runs even when no record was found.
        my_c.genxin("update "+_name +" set renzhengzhuangtai='已通过' , shenheshuoming='"+my_b.c_string(TextBox1.Text)+"' where id="+int.Parse(Request.QueryString["id"].ToString()));

        Response.Write("<script>alert('操作成功');window.close();</script>");
    }
    /// <summary>
    /// Rejects the record. It works like LinkButton1_Click but sets '未通过' and leaves sl_user
    /// untouched.
    /// </summary>
    protected void LinkButton2_Click(object sender, EventArgs e)
    {

        

        string _name=my_b.get_value("u1",ConfigurationSettings.AppSettings["Prefix"].ToString() +"Model","where id="+int.Parse(Request.QueryString["Model_id"].ToString()));
        
        my_c.genxin("update "+_name +" set renzhengzhuangtai='未通过' , shenheshuoming='"+my_b.c_string(TextBox1.Text)+"' where id="+int.Parse(Request.QueryString["id"].ToString()));

        // Shows an alert and closes the window once the update has run.
        Response.Write("<script>alert('操作成功');window.close();</script>");
        
    }
}
