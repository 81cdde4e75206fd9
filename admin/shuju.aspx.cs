/*
 * Code-behind for an admin page whose Page_Load only tests for a postback.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;

public partial class admin_shuju : System.Web.UI.Page
{
    /// <summary>
    /// Both fields are created again on every request, because ASP.NET builds a new page object
    /// each time.
    /// </summary>
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
        }
    }
}
