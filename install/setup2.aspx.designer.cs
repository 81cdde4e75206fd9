public partial class install_setup2
{
    protected global::System.Web.UI.WebControls.TextBox TextBox1;
    protected global::System.Web.UI.WebControls.TextBox TextBox2;
    protected global::System.Web.UI.WebControls.TextBox TextBox3;
    protected global::System.Web.UI.WebControls.TextBox TextBox4;
    protected global::System.Web.UI.WebControls.TextBox TextBox5;
    protected global::System.Web.UI.WebControls.TextBox TextBox6;
    protected global::System.Web.UI.WebControls.TextBox TextBox7;
    protected global::System.Web.UI.WebControls.TextBox TextBox8;
    protected global::System.Web.UI.WebControls.RadioButtonList RadioButtonList1;
    protected global::System.Web.UI.WebControls.RadioButtonList RadioButtonList2;
    protected global::System.Web.UI.WebControls.FileUpload FileUpload1;
}
