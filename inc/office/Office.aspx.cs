/*
 * ASP.NET Web Forms code-behind for the Office page, which adds no behaviour of its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class inc_office_Office : System.Web.UI.Page
{
    /// <summary>
    /// Built anew with each page object, which ASP.NET creates once per request.
    /// </summary>
    my_basic my_b = new my_basic();

    /// <summary>
    /// Runs on every load, postbacks included, but has an empty body.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
