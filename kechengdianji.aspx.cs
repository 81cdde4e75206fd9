/*
 * Returns data for the user named in the user_name cookie: up to six of their sl_kecheng rows with
 * the highest renqi, written as plain text selected by the type query value. Titles and renqi
 * values come out as two comma-separated lists in the same row order.
 */
using System;
using System.Web.UI;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class kechengdianji : System.Web.UI.Page
{
	my_basic my_b = new my_basic();
	my_conn my_c = new my_conn();
	my_html my_h= new my_html();

	protected void Page_Load(object sender, System.EventArgs e)
	{
		// Output is produced only on the first request; postbacks write nothing.
		if (!Page.IsPostBack)
		{
			string cookievalue="";
			try
			{
				cookievalue=my_b.k_cookie("user_name") ;
			}
			catch
			{
				// If reading the cookie throws, the whole response is just "err".
				Response.Write("err");
				Response.End();

			}

			string stype = Request.QueryString["type"] ?? ""; 
			string biaoti="";
			string renqi="";
			// Doubling single quotes keeps the value inside the quoted SQL literal; a null cookie
			// becomes an empty name.
			string safeUser = (cookievalue ?? "").Replace("'", "''");
			DataTable kechengTable = my_c.GetTable("select * from sl_kecheng where yonghuming='"+safeUser+"' order by renqi desc"); 
		 // i stops at 5, so at most six rows are used; with fewer rows the extra passes do
		 // nothing.
		 for(int i=0;i<=5;i++)
		 {
			   if(i<kechengTable.Rows.Count)
			   {
            	 if (biaoti=="")
            		 {
					 		// Each title is JavaScript-string-encoded and wrapped in single
					 		// quotes, so biaoti reads as the items of a JS array, e.g. 'A', 'B'.
					 		biaoti=" '"+HttpUtility.JavaScriptStringEncode(kechengTable.Rows[i]["biaoti"].ToString())+"'";
                			
					        renqi= kechengTable.Rows[i]["renqi"].ToString();
                		 }
        	      	 else
                		 {
					 		biaoti=biaoti+", '"+HttpUtility.JavaScriptStringEncode(kechengTable.Rows[i]["biaoti"].ToString())+"'";
                			
					        renqi= renqi+","+kechengTable.Rows[i]["renqi"].ToString();
               		 	 }
			   }
         }
		 		// For example, rows A/10 and B/7 with type=all give " 'A', 'B'|10,7"; any other
		 		// type writes nothing.
		 		if (stype=="categories")
			 		{
					  Response.Write(biaoti);
			 		}
		 		if (stype=="shijian")
			 		{
					  Response.Write(renqi);
			 		}
		 		if (stype=="all")
			 		{
					  Response.Write(biaoti+"|"+renqi);
			 		}


            }
	}
}
