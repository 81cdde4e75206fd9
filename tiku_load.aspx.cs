/*
 * Scores a submitted answer on first load: it fetches the question by id, then its answer rows via
 * the question's daan value, and writes the summed fenshu of every answer whose biaoti occurs in
 * the request's biaoti.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;





public partial class tiku_load : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();

    protected void Page_Load(object sender, EventArgs e)
    {

        if (!this.Page.IsPostBack)
        {

            // Kept when the request has no id, since ToString on the missing value throws.
            string id = "5";
            try
            {
                id = Request["id"].ToString();
            }
            catch
            {
            }
            long idValue;
            // A non-numeric id skips the query, leaving an empty table and a response of 0.
            DataTable dataTable = long.TryParse(id, out idValue) ? my_c.GetTable("select* from sl_tiku_timu where id=" + idValue) : new DataTable();
            float fen = 0;
            if (dataTable.Rows.Count > 0)
            {

                long daanValue;
                DataTable dataTable_daan = long.TryParse(dataTable.Rows[0]["daan"].ToString(), out daanValue) ? my_c.GetTable("select* from sl_tiku_daan where laiyuanbianhao=" + daanValue) : new DataTable();


                for (int i = 0; i < dataTable_daan.Rows.Count; i++)
                {
                    string biaoti = "";
                    try
                    {
                        biaoti = Request["biaoti"].ToString();
                    }
                    catch
                    {

                    }

                    // Substring match: for biaoti "AC", answers "A" and "C" both score; an empty
                    // answer biaoti always matches.
                    if (biaoti.IndexOf(dataTable_daan.Rows[i]["biaoti"].ToString()) > -1)
                    {
                        // A non-numeric fenshu makes float.Parse throw.
                        fen += float.Parse(dataTable_daan.Rows[i]["fenshu"].ToString());

                    }

                }
            }

            Response.Write(fen);







        }
    }
}
