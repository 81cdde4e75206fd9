using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Default2 : System.Web.UI.Page
{
    my_basic my_b;
    my_conn my_c;

    /// <summary>
    /// Each request gets a fresh page, so both helpers are created anew per request.
    /// </summary>
    public Default2()
    {
        my_b = new my_basic();
        my_c = new my_conn();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
        }
    }
}
