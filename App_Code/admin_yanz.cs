using System;
using System.Web.UI;

/// <summary>
/// 后台验证：没有 admin_id cookie 时转到登录页
/// </summary>
public class admin_yanz : UserControl
{
    protected void Page_Init(object sender, EventArgs e)
    {
        if (Request.Cookies["admin_id"] == null)
        {
            Response.Redirect("/admin/login.aspx");
        }
    }
}
