/*
 * Runs the second step of a site installer as an ASP.NET page. It refuses to run unless the
 * web.config appSettings key "install" is "0". On submit, it writes the form's site and database
 * settings into web.config and checks that the chosen database can be opened. For Access it first
 * creates the database file. It then runs a setup script against that database, split into
 * separate statements on the marker "sqlnextsql", and redirects to setup3.aspx.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Xml;
using System.Data.OleDb;
using System.IO;
using System.Text.RegularExpressions;
using ADOX;
using System.Text;


public partial class install_setup2 : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();

    /// <summary>
    /// Edits web.config under the application's physical path in place by swapping t_v into the
    /// XPath for the matching appSettings add element. If no element has that key, SelectSingleNode
    /// returns null and the next line throws a NullReferenceException.
    /// </summary>
    public void set_xml(string t_v, string w_v)//写xml
    {
        XmlDocument doc = new XmlDocument();
        string path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "\\web.config";
        string xpath = "/configuration/appSettings/add[@key='?']";

        doc.Load(path);
        XmlNode xnode = doc.SelectSingleNode(xpath.Replace("?", t_v));
        xnode.Attributes["value"].InnerText = w_v;
        doc.Save(path);

    }

    /// <summary>
    /// Runs one non-query statement on a fresh SqlConnection. The using block disposes the
    /// connection even when ExecuteNonQuery throws, and the exception still reaches the caller.
    /// </summary>
    public void genxin(string sql_str, string sql_conn)
    {
        using (SqlConnection conn = new SqlConnection())
        {
            conn.ConnectionString = sql_conn;
            conn.Open();
            SqlCommand comm = new SqlCommand(sql_str, conn);

            comm.ExecuteNonQuery();

            conn.Close();
        }
    }

    /// <summary>
    /// Serves only as a connectivity check: Open throws if the connection string is bad or the
    /// server is unreachable, and otherwise the connection is closed at once.
    /// </summary>
    public void set_conn(string conn)
    {
        SqlConnection connection = new SqlConnection();
        connection.ConnectionString = conn;
        connection.Open();
        connection.Close();
    }

    /// <summary>
    /// access_conn is a path relative to the application root, so "data\db.mdb" becomes the Jet 4.0
    /// data source "&lt;root&gt;data\db.mdb".
    /// </summary>
    public void access_genxin(string sql_str,string access_conn)
    {
        using (OleDbConnection conn = new OleDbConnection())
        {
            conn.ConnectionString = "provider=microsoft.jet.oledb.4.0;data source=" + System.Web.HttpContext.Current.Request.PhysicalApplicationPath + access_conn;

            conn.Open();
            OleDbCommand comm = new OleDbCommand(sql_str, conn);

            comm.ExecuteNonQuery();

            conn.Close();
        }
    }

    /// <summary>
    /// Builds the same Jet connection string as access_genxin and only opens and closes it, so a
    /// missing or unreadable file surfaces as an exception.
    /// </summary>
    public void access_set_conn(string access_conn)
    {
        OleDbConnection conn = new OleDbConnection();

        string connstr = "provider=microsoft.jet.oledb.4.0;data source=" + System.Web.HttpContext.Current.Request.PhysicalApplicationPath + access_conn;
        conn.ConnectionString = connstr;


        conn.Open();
        conn.Close();
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        //提交安装表单时也要检查
        if (System.Configuration.ConfigurationSettings.AppSettings["install"].ToString() != "0")
        {
            // Response.Redirect with one argument ends the response, so nothing after it runs for
            // an installed site. A missing "install" key would make ToString throw here.
            Response.Redirect("/admin/err.aspx?err=你已经安装过本系统，要重新安装请手动装修根目录下Web.config中install的值设为0！&errurl=" + my_b.tihuan("/admin/login.aspx", "&", "fzw123"));
        } 
        if (!Page.IsPostBack)
        {
            // Ensures the template folder exists; CreateDirectory does nothing if it is already
            // there.
            Directory.CreateDirectory(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "template/");

            if (System.Configuration.ConfigurationSettings.AppSettings["install"].ToString() != "0")
            {
                Response.Redirect("/admin/err.aspx?err=你已经安装过本系统，要重新安装请手动装修根目录下Web.config中install的值设为0！&errurl=" + my_b.tihuan("/admin/login.aspx", "&", "fzw123"));
            }
        }

    }

    /// <summary>
    /// Handles the install form submit. Only the "Sql Server" option sets conn_type to "1"; any
    /// other choice takes the Access branch.
    /// </summary>
    protected void ImageButton1_Click1(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        string gs_name = my_b.c_string(TextBox1.Text);
        string web_url = my_b.c_string(TextBox2.Text);
        string conn_type = "0";
        if (RadioButtonList1.SelectedItem.Value == "Sql Server")
        {
            conn_type = "1";
        }
        string access_conn = my_b.c_string(TextBox3.Text);
        string sql_conn = "server='" + my_b.c_string(TextBox4.Text) + "'; database='" + my_b.c_string(TextBox5.Text) + "';uid=" + my_b.c_string(TextBox6.Text) + ";pwd=" + my_b.c_string(TextBox7.Text);
        // Afterward, "" or "-1" here means no uploaded script, and the default script is used.
        string file_path = my_b.shangchuang(FileUpload1, ".txt");

        if (conn_type == "1")
        {
            // The settings are saved before the connection test, so they stay in web.config even
            // if set_conn below throws.
            set_xml("gs_name", gs_name);
            set_xml("web_url", web_url);
            set_xml("conn_type", conn_type);
            set_xml("access_conn", access_conn);
            set_xml("sql_conn", sql_conn);
            set_xml("Prefix", my_b.c_string(TextBox8.Text));

            // A failure here is not caught, so the exception ends the request before any script
            // runs.
            set_conn(sql_conn);//检测链接数据库
            if (file_path == "" || file_path == "-1")
            {
                if(RadioButtonList2.SelectedValue == "企业网站")
                    file_path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "install/msql.txt";
                else
                    file_path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "install/msql_shop.txt";
            }
            else
            {
                file_path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + file_path;
            }
            //读取txt把文本内容转换为一段字符串 
            string sql_read_txt = File.ReadAllText(file_path,Encoding.UTF8).Replace("$Prefix$",my_b.c_string(TextBox8.Text));
            // Every "$Prefix$" has already become the TextBox8 prefix, so a script "A sqlnextsql
            // B" yields the two statements "A " and " B".
            string[] sqlnextsql_str = Regex.Split(sql_read_txt, "sqlnextsql");
            for (int x = 0; x < sqlnextsql_str.Length; x++)
            {
                // Each statement's errors are swallowed so that one failing statement, such as a
                // blank trailing chunk, does not stop the rest.
                try
                {
                    //执行每个拆分开的语句
                    genxin(sqlnextsql_str[x].ToString(), sql_conn);
                }
                catch
                {
                }
            }
            
            my_b.del_pic(file_path);
             Response.Redirect("setup3.aspx");
        }
        else
        {
            set_xml("gs_name", gs_name);
            set_xml("web_url", web_url);
            set_xml("conn_type", conn_type);
            set_xml("access_conn", access_conn);
            set_xml("sql_conn", sql_conn);
            set_xml("Prefix", my_b.c_string(TextBox8.Text));
                            
            ADOX.Catalog newcatalog = new ADOX.Catalog();
            //创建Access数据库   
            string newdbpath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + access_conn;
            // Creates the folder that will hold the .mdb. Because the application path ends in a
            // backslash, LastIndexOf always finds one; for "App_Data\site.mdb" this creates
            // "<root>App_Data".
            Directory.CreateDirectory(newdbpath.Substring(0, newdbpath.LastIndexOf("\\")));
            // Errors from Create, for example when the file already exists, are ignored. The open
            // check below then decides whether the database is usable.
            try
            {
                //在指定的物理路径下创建数据库     
                newcatalog.Create("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + newdbpath + ";Jet OLEDB:Engine Type=5");
            }
            catch
            {
            }
            // If the file cannot be opened, the user is sent to the error page, which quotes the
            // TextBox5 database name.
            try
            {
                access_set_conn(access_conn);
            }
            catch
            {
                Response.Redirect("/admin/err.aspx?err=请确认是否存在" + my_b.c_string(TextBox5.Text) + "数据库！&errurl=" + my_b.tihuan("/install/default.aspx", "&", "fzw123"));
            }
            if (file_path == "" || file_path == "-1")
            {
                if (RadioButtonList2.SelectedValue == "企业网站")
                    file_path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "install/access.txt";
                else
                    file_path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "install/access_shop.txt";
            }
            else
            {
                file_path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + file_path;
            }
            //读取txt
            string access_read_txt = File.ReadAllText(file_path, Encoding.UTF8).Replace("$Prefix$", my_b.c_string(TextBox8.Text));
            string[] accessnextsql_str = Regex.Split(access_read_txt, "sqlnextsql");
            for (int x = 0; x < accessnextsql_str.Length; x++)
            {
                // As in the SQL Server branch, a failing statement is skipped and the remaining
                // ones still run.
                try
                {
                    //执行每个拆分开的语句
                    access_genxin(accessnextsql_str[x].ToString(), access_conn);
                }
                catch
                {
                }
            }
            
            my_b.del_pic(file_path);

             Response.Redirect("setup3.aspx");

        }
        

        
    }
}
