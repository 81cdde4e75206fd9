public partial class admin_show_auto_table
{
    protected global::System.Web.UI.WebControls.Table Table1;
    protected global::System.Web.UI.WebControls.TextBox TextBox1;
}
