/*
 * Builds a back-office form for adding, editing and deleting records of a content table. The table
 * and its fields are described by rows of the Prefix+"Field" table for the Model_id in the query
 * string. Page_Load reads the type query value and branches three ways: "del" deletes records and
 * their files, "edit" renders each field pre-filled through set_kj_edit, and anything else renders
 * an empty form through set_kj. Button1_Click1 walks the same Model_dt rows and calls get_kj once
 * per field to get a SQL value expression, then runs an update or insert with the collected
 * sql_canshu parameters. It then calls set_html, and after an insert it writes an entry to the
 * system table. The controls must be rebuilt in Page_Load on every request, postbacks included, so
 * that the click handlers can find them with FindControl and read the posted values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;
using System.IO;

public class admin_product_table_add : System.Web.UI.Page
{
    /// <summary>
    /// Controls declared in the page markup. Table1 receives one generated row per field, and form1
    /// is the container that get_kj and the button handlers search with FindControl for the
    /// dynamically created controls.
    /// </summary>
    protected HtmlHead Head1;
    protected admin_yanz Yanz1;
    protected Literal Literal4;
    protected Table Table1;
    protected Button Button1;
    protected HtmlForm form1;
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    /// <summary>
    /// Field rows for the current Model_id, ordered by u9 and then id. Page_Load fills it and
    /// Button1_Click1 reads it in the same request, so one ordering drives the form rows, the
    /// insert column list and the value list. That keeps each column name aligned with its get_kj
    /// value.
    /// </summary>
    DataTable Model_dt = new DataTable();
    /// <summary>
    /// Holds the type query value, such as "edit" or "del". It stays empty when the key is missing
    /// because every read of it is wrapped in a try/catch that ignores the exception.
    /// </summary>
    string type = "";
    /// <summary>
    /// Accumulator filled by Parameter_class. Callers clear it before each call, so each
    /// multi-select dropdown field gets a list built only from its own parameter tree.
    /// </summary>
    string parameter_list = "";
    //数字和货币字段的值，作为sql参数@p0、@p1…
    List<object> sql_canshu = new List<object>();
    my_html my_h = new my_html();
    string pic_m = "";
    /// <summary>
    /// item_index is the running insert position that ListBox_set shares across its recursive
    /// calls, and callers reset it to 0 before filling a list box. The field i is reused as a loop
    /// counter by the 列表框 branches of set_kj_edit and get_kj.
    /// </summary>
    private int item_index = 0, i;
    //循环得到参数

    public void Parameter_class(string classid, int level)
    {
        DataTable zd_dt;
        // Reads the direct children of classid from the Parameter table, ordered by u3 and then
        // id. Recursing on each child before the next sibling produces a depth-first list, so each
        // entry is followed at once by its own descendants. For example, root 5 with children 7
        // (which has child 9) and 8 gives "{k:7,v:'A'}|{k:9,v:'—C'}|{k:8,v:'B'}".
        zd_dt = my_c.GetTable("select id,u1 from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Parameter where classid=" + classid + "  order by u3 asc,id asc");
        if (zd_dt.Rows.Count > 0)
        {
            for (int k = 0; k < zd_dt.Rows.Count; k++)
            {
                string t = "";
                // Indent prefix of one "—" per level of depth: level 0 gives no prefix and level 2
                // gives "——". It is written inside the single-quoted v value, in front of the u1
                // text.
                for (int t1 = 0; t1 < level; t1++)
                {
                    t = t + "—";
                }
                // Entries are joined with "|". The first entry written after a reset gets no
                // leading separator, which is why callers clear parameter_list before calling. The
                // text is later read on the client as the data of the MultDropList plugin.
                if (parameter_list == "")
                {
                    parameter_list = "{k:" + zd_dt.Rows[k]["id"].ToString() + ",v:'" + t + zd_dt.Rows[k]["u1"].ToString() + "'}";
                }
                else
                {
                    parameter_list = parameter_list + "|{k:" + zd_dt.Rows[k]["id"].ToString() + ",v:'" + t + zd_dt.Rows[k]["u1"].ToString() + "'}";
                }
                item_index++;
                // Descends one level with the child id as the new parent. The walk stops at nodes
                // whose query returns no rows.
                Parameter_class(zd_dt.Rows[k]["id"].ToString(), level + 1);
            }
        }
    }
    //-----
    //递归下拉框
    public void ListBox_set(string classid, int level, ListBox listb)
    {
        DataTable zd_dt;
        // Same tree walk as Parameter_class, but filling a ListBox directly. This query has no
        // order by clause, so sibling order is whatever order the database returns.
        zd_dt = my_c.GetTable("select id,u1 from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Parameter where classid=" + classid + " ");
        if (zd_dt.Rows.Count > 0)
        {
            for (int k = 0; k < zd_dt.Rows.Count; k++)
            {
                string t = "";
                for (int t3 = 0; t3 < level; t3++)
                {
                    // The indent here is "— " per level, with a trailing space, unlike the
                    // Parameter_class prefix.
                    t = t + "— ";
                }
                // Inserts at item_index and then advances it, so the list is built in depth-first
                // order. For a root with children A (child A1) and B, the positions run A=0, A1=1,
                // B=2. The caller must reset item_index to 0 first, or the new items are inserted
                // at a stale offset.
                listb.Items.Insert(item_index, t + zd_dt.Rows[k]["u1"].ToString());
                listb.Items[item_index].Value = zd_dt.Rows[k]["id"].ToString();
                item_index++;
                ListBox_set(zd_dt.Rows[k]["id"].ToString(), level + 1, listb);
            }
        }
    }
    //-----
    //生成静态页面
    public void set_html(string id, string path, string classid, string table, string filepath)
    {
        // Static pages are written only when my_b.set_mode() returns "静态网站". In every other mode
        // this call does nothing.
        if (my_b.set_mode() == "静态网站")
        {
            try
            {
                // classid comes from query_id, so it may be a comma list. Only the first sort row
                // returned is used after this.
                DataTable dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id in (" + classid + ")");
                // u6 of that sort row names the template file. The output directories are created
                // only when u6 is non-empty. Both callers pass the same value as path and
                // filepath.
                if (my_b.c_string(dt.Rows[0]["u6"].ToString()) != "")
                {
                    System.IO.Directory.CreateDirectory(HttpContext.Current.Request.PhysicalApplicationPath + path);
                    try
                    {
                        System.IO.Directory.CreateDirectory(HttpContext.Current.Request.PhysicalApplicationPath + filepath);
                    }
                    catch
                    { }
                }
                // Reads the template from /template/<template setting>/<u6> under the application
                // root as UTF-8 and hands it to my_h.set_content with the table name, record id
                // and path. The surrounding catch means a missing sort row, an empty u6 or a
                // missing file skips page generation without any message.
                my_h.set_content(System.IO.File.ReadAllText(HttpContext.Current.Request.PhysicalApplicationPath + "/template/" + System.Configuration.ConfigurationSettings.AppSettings["template"].ToString() + "/" + dt.Rows[0]["u6"].ToString(), System.Text.Encoding.UTF8), table, id, path);
            }
            catch
            { }
        }
    }
    //--
    public void get_bianjiqi(TableCell c)
    {
        DataTable web_config;

        // Site settings are read from /upfile/data/web_config.xml. Column u37 of the first row is
        // searched for each option's label text, and a checkbox starts checked only when that
        // label appears in u37.
        web_config = my_c.read_xml("/upfile/data/web_config.xml", "web_config");

        {
            // The three checkboxes get the fixed IDs tu1, tu2 and tu3. get_kj looks them up by
            // these IDs: tu1 and tu2 in the 编辑器 branch and tu3 in the 缩略图 branch. The 缩略图 branch
            // depends on tu3 existing, which only happens when an 编辑器 field has been rendered.
            if (web_config.Rows[0]["u37"].ToString().IndexOf("远程抓图") > -1)
            {
                CheckBox tu1 = new CheckBox();
                tu1.ID = "tu1";
                tu1.Checked = true;
                tu1.Text = "远程抓图";
                c.Controls.Add(tu1);
            }
            else
            {
                CheckBox tu1 = new CheckBox();
                tu1.ID = "tu1";
                tu1.Text = "远程抓图";
                c.Controls.Add(tu1);
            }
        }
        {
            if (web_config.Rows[0]["u37"].ToString().IndexOf("自动改变图片大小") > -1)
            {
                CheckBox tu2 = new CheckBox();
                tu2.ID = "tu2";
                tu2.Checked = true;
                tu2.Text = "自动改变图片大小";
                c.Controls.Add(tu2);
            }
            else
            {
                CheckBox tu2 = new CheckBox();
                tu2.ID = "tu2";
                tu2.Text = "自动改变图片大小";
                c.Controls.Add(tu2);
            }
        }
        {
            if (web_config.Rows[0]["u37"].ToString().IndexOf("设置第一张为缩略图") > -1)
            {
                CheckBox tu3 = new CheckBox();
                tu3.ID = "tu3";
                tu3.Checked = true;
                tu3.Text = "设置第一张为缩略图";
                c.Controls.Add(tu3);
            }
            else
            {
                CheckBox tu3 = new CheckBox();
                tu3.ID = "tu3";
                tu3.Text = "设置第一张为缩略图";
                c.Controls.Add(tu3);
            }
        }
    }
    //--------------
    //根据ubb标签得到相应内容
    public string get_ubb(string type, string content)
    {
        // Finds the first "{type...}" tag using a non-greedy match with Singleline, so the match
        // ends at the first closing brace. The code then strips the type text, braces and colons.
        // For content "News{color:#f00}{b:yes}", type "color" yields "#f00" and type "b" yields
        // "yes". When there is no match the result is empty. Replace removes every occurrence of
        // the type text in the match, not only the leading one.
        Regex regex1 = new Regex("{" + type + ".*?}", RegexOptions.Singleline);
        Match m1 = regex1.Match(content);
        string str = m1.ToString().Replace(type, "").Replace("{", "").Replace("}", "").Replace(":", "");
        return str;
    }
    //设置标题
    public void get_biaoti(TableCell c, string neirong)
    {
        string ys = "";
        string jc = "";

        // An empty stored value leaves both settings blank, so the add form starts with no color
        // and bold unchecked. get_kj's 标题 branch writes these settings back as
        // "{color:...}{b:yes}" tags, which this parser reads on the next edit.
        if (neirong != "")
        {
            ys = get_ubb("color", neirong);
            jc = get_ubb("b", neirong);
        }
        //字体颜色
        {
            TextBox fzw_yanse = new TextBox();
            fzw_yanse.ID = "fzw_yanse";
            fzw_yanse.Width = 100;
            fzw_yanse.Text = ys;
            // The color box uses the fixed ID fzw_yanse and the bold box uses fzw_jiacu. get_kj
            // finds them by these IDs when it assembles the title value.
            fzw_yanse.Attributes.Add("onClick", "Jcolor(this).color();");
            c.Controls.Add(new LiteralControl("&nbsp;&nbsp;颜色："));
            c.Controls.Add(fzw_yanse);
        }
        //--
        //字体加粗
        {
            CheckBox fzw_jiacu = new CheckBox();
            fzw_jiacu.ID = "fzw_jiacu";
            fzw_jiacu.Text = "加粗";
            {
                // Bold is checked only when the b tag's value is exactly "yes", which is the only
                // value get_kj ever writes.
                if (jc == "yes")
                {
                    fzw_jiacu.Checked = true;
                }
            }
            c.Controls.Add(fzw_jiacu);
        }
        //--
    }
    //--
    //加载控件
    public void set_kj(TableCell c, string type, string id, string txt_value, string u3)
    {

        // Renders the add-form control for one field. type (u6) picks the control kind, id (u1)
        // becomes the control ID and later the column name, txt_value (u8) is the field's
        // configured setting, and u3 is extra markup added after most controls. Most branches
        // return early. The 分类 branch and the 多选按钮组 branch instead end by skipping the remaining
        // code, and the final else builds a plain text box for any other type.
        if (type == "分类")
        {
            DropDownList classid = new DropDownList();
            classid.ID = id;
            // The category list reads sl_sort by a fixed table name rather than through the Prefix
            // setting. Model_id passes through query_id, so only digits and commas reach the SQL.
            string sql = "select * from sl_sort where Model_id=" + query_id("Model_id");
            DataTable dt = my_c.GetTable(sql);
            //数据导入
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                // Inserting each row at index 0 reverses the query order: rows A, B, C become C,
                // B, A. A blank item with an empty value is then placed on top.
                classid.Items.Insert(0, dt.Rows[i]["u1"].ToString());
                classid.Items[0].Value = dt.Rows[i]["id"].ToString();
            }
            classid.Items.Insert(0, "");
            classid.Items[0].Value = "";

            //----

            for (int i = 0; i < classid.Items.Count; i++)
            {
                // This line requires a classid key in the query string; without it, ToString on
                // null throws. The item whose value equals that classid becomes selected, so the
                // category the user came from is preselected.
                if (classid.Items[i].Value == Request.QueryString["classid"].ToString())
                {
                    classid.Items[i].Selected = true;
                }
            }
            c.Controls.Add(classid);
        }
        else
        {
            if (type == "框架")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.CssClass = "yincang";
                c.Controls.Add(TextBox1);
                // The visible editor is an iframe. Its src is set on the client from
                // my_b.kuangjiaurl(txt_value) followed by editname=<id> and listid=<current hidden
                // value>. The hidden text box (CSS class yincang) carries the value that is posted
                // back.
                c.Controls.Add(new LiteralControl("<iframe width=\"80%\"  frameborder=\"0\" src=\"\" scrolling=\"no\" id=\"" + id + "_\"></iframe><script type=\"text/javascript\">        document.getElementById('" + id + "_').src = \"" + my_b.kuangjiaurl(txt_value) + "editname=" + id + "&listid=\"+document.getElementById('" + id + "').value+\"\";</script>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ////////////////////////////
            if (type == "链接")
            {
                // The hidden box with the field id holds the selected ids, and the visible box
                // "<id>_" shows their names. The 选择 button opens the page named in txt_value with
                // editname and the current ids in listid.
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.CssClass = "yincang";
                c.Controls.Add(TextBox1);

                TextBox TextBox1_ = new TextBox();
                TextBox1_.ID = id + "_";
                TextBox1_.Width = 400;
                c.Controls.Add(TextBox1_);
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"选择\"  onClick=\"window.open('" + txt_value + "?editname=" + id + "&listid='+document.getElementById('" + id + "').value+'');\"/>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            /////////////////////////////
            if (type == "编号")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                // The number field is prefilled with my_b.bianhao. On submit, get_kj checks it
                // against sl_bianhao and records it there.
                TextBox1.Text = my_b.bianhao;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //列表控件
            if (type == "列表框")
            {
                ListBox re_listbox = new ListBox();
                re_listbox.ID = id;
                re_listbox.Height = 200;
                re_listbox.SelectionMode = ListSelectionMode.Multiple;
                // Resets the shared insert position before filling this list box from the
                // Parameter tree rooted at the fixed classid "209". Multiple selection is allowed,
                // and get_kj stores the chosen values as a comma list.
                item_index = 0;
                ListBox_set("209", 0, re_listbox);

                c.Controls.Add(re_listbox);
                return;
            }
            /////////////////////////////
            if (type == "标题")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
                // u3 is added before the title's color and bold controls, so that markup sits
                // between the title text box and its style options.
                get_biaoti(c, "");
                return;
            }
            ///////////////////////////
            if (type == "文本框")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                // A field whose id is yonghuming is prefilled from the admin_id cookie instead of
                // the configured value.
                if (id == "yonghuming")
                {
                    TextBox1.Text = my_b.k_cookie("admin_id");
                }
                else
                {
                    TextBox1.Text = txt_value;
                }
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ///////////////////////////
            if (type == "时间框")
            {
                // The configured value is replaced by the current server time in the server
                // culture's default format. The picker's yyyy-MM-dd HH:mm:ss format applies only
                // once the user picks a date, so the initial text can be in a different format.
                txt_value = DateTime.Now.ToString();
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = txt_value;
                TextBox1.Attributes.Add("onClick", "WdatePicker({dateFmt:'yyyy-MM-dd HH:mm:ss'})");
                c.Controls.Add(TextBox1);

                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ///////////////////////////
            if (type == "坐标")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = txt_value;
                // Clicking the box opens /inc/ditu.aspx in a 500×450 popup, with editname naming
                // this box.
                TextBox1.Attributes.Add("onClick", "window.open('/inc/ditu.aspx?editname=" + id + "','','status=no,scrollbars=no,top=20,left=110,width=500,height=450');");
                c.Controls.Add(TextBox1);

                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ///////////////////////////
            if (type == "文本域")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Height = 120;
                TextBox1.TextMode = TextBoxMode.MultiLine;
                TextBox1.Text = txt_value;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //////////////////////////
            if (type == "子编辑器")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Height = 120;
                TextBox1.TextMode = TextBoxMode.MultiLine;
                TextBox1.Text = txt_value;
                // The cell is made 600 high to hold the 580-high KindEditor instance. The script
                // binds the editor to the text box's ClientID, and Ctrl+Enter (key code 13), in
                // the page or inside the editor, syncs the content and submits the form named
                // example. Set_FreeTextBox("admin") is then called on my_b.
                c.Height = 600;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("<script>    KindEditor.ready(function (K) {        var editor1 = K.create('#" + TextBox1.ClientID + "',{           width: '800',            height: '580',       cssPath: 'editor/plugins/code/prettify.css',            uploadJson: 'editor/asp.net/upload_json.ashx',            fileManagerJson: 'editor/asp.net/file_manager_json.ashx',            allowFileManager: true,            afterCreate: function () {                var self = this;                K.ctrl(document, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });                K.ctrl(self.edit.doc, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });            }        });        prettyPrint();    });\t</script>"));
                my_b.Set_FreeTextBox("admin");
                return;
            }
            //////////////////////
            //////////////////////////
            if (type == "密码框")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                TextBox1.TextMode = TextBoxMode.Password;
                // A TextBox in Password mode does not render its Text, so the configured value is
                // written straight into the HTML value attribute instead.
                TextBox1.Attributes["value"] = txt_value;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            if (type == "编辑器")
            {
                // Requires a sort row for the query's classid; Rows[0] throws when there is none.
                // get_bianjiqi adds the tu1, tu2 and tu3 option checkboxes ahead of the editor in
                // the same cell.
                DataTable sort_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id=" + query_id("classid") + "");
                string bjq = sort_dt.Rows[0]["u10"].ToString();

                get_bianjiqi(c);

                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Height = 120;
                TextBox1.TextMode = TextBoxMode.MultiLine;
                TextBox1.Text = txt_value;
                c.Height = 600;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("<script>    KindEditor.ready(function (K) {        var editor1 = K.create('#" + TextBox1.ClientID + "',{           width: '800',            height: '580',       cssPath: 'editor/plugins/code/prettify.css',            uploadJson: 'editor/asp.net/upload_json.ashx',            fileManagerJson: 'editor/asp.net/file_manager_json.ashx',            allowFileManager: true,            afterCreate: function () {                var self = this;                K.ctrl(document, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });                K.ctrl(self.edit.doc, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });            }        });        prettyPrint();    });\t</script>"));
                my_b.Set_FreeTextBox("admin");
                return;
            }
            //////////////////////
            //文件框
            if (type == "文件框")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                TextBox1.Text = "";
                c.Controls.Add(TextBox1);
                // txt_value serves as both the button label suffix and the Extension query value
                // of the uploader popup, which is told through editname which box to fill.
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"上传" + txt_value + "\"  onClick=\"window.open('/inc/webuploader/FileUploader.aspx?type=img&editname=" + id + "&Extension=" + txt_value + "','','status=no,scrollbars=no,top=20,left=110,width=435,height=400');\"/>"));
                return;
            }
            //////////////////////
            //相关选择
            if (type == "相关选择")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.CssClass = "yincang";
                c.Controls.Add(TextBox1);

                TextBox TextBox1_ = new TextBox();
                TextBox1_.ID = id + "_";
                TextBox1_.Width = 400;
                c.Controls.Add(TextBox1_);
                // txt_value is a SQL text that is URL-encoded and passed as the sql query value to
                // x_article.aspx, together with the hidden box's current ids. In edit mode the
                // same text is parsed by get_tablename and get_sql to show the selected names.
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"选择\"  onClick=\"window.open('x_article.aspx?editname=" + id + "&listid='+document.getElementById('" + id + "').value+'&sql=" + HttpUtility.UrlEncode(txt_value) + "');\"/>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //缩略图
            if (type == "缩略图")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                TextBox1.CssClass = "yincang";
                c.Controls.Add(TextBox1);
                // The hidden box holds the image path, and the img tagged "<id>_" shows a preview.
                // The upload button calls pic_cut with the u8 setting of the current sort row,
                // which is read here by a separate query and requires that the row exists.
                c.Controls.Add(new LiteralControl("<table><tr><td><img src='images/pic.jpg' height='100px' id='" + id + "_'></td><td><input id=\"Button5\" class=\"button\" type=\"button\" value=\"上传图片\"  onClick=\"pic_cut('" + id + "','" + my_c.GetTable("select u8 from " + System.Configuration.ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id=" + query_id("classid")).Rows[0]["u8"].ToString() + "')\"/>&nbsp;&nbsp;"));
                Button tqtp = new Button();
                // The fixed ID tqtp is how Page_Load finds this button and attaches On_Button to
                // it.
                tqtp.ID = "tqtp";
                tqtp.CssClass = "button";
                tqtp.Text = "提取图片";
                c.Controls.Add(tqtp);

                c.Controls.Add(new LiteralControl("</td></tr></table>"));
                return;
            }
            //////////////////////
            //头像
            if (type == "头像")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                c.Controls.Add(TextBox1);
                // Unlike 缩略图, the path box stays visible and uploads go through the generic
                // uploader popup with txt_value as the Extension.
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"上传图片\"  onClick=\"window.open('/inc/webuploader/FileUploader.aspx?type=img&editname=" + id + "&Extension=" + txt_value + "','','status=no,scrollbars=no,top=20,left=110,width=435,height=400');\"/>&nbsp;&nbsp;"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //标签
            if (type == "标签")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));

                Button tqlable = new Button();
                // The fixed ID tqlable lets Page_Load attach On_lable, which fills the box with
                // keywords taken from the editor content.
                tqlable.ID = "tqlable";
                tqlable.CssClass = "button";
                tqlable.Text = "提取标签";

                c.Controls.Add(tqlable);
                return;
            }
            //////////////////////
            //联动
            if (type == "联动")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.CssClass = "txtif";
                c.Controls.Add(TextBox1);
                // The cascading selector is an iframe of /inc/liandong_table.aspx, with the
                // configured value as classid, type=add, and textBox naming the box it writes
                // into.
                c.Controls.Add(new LiteralControl("<iframe width=\"600px\" height=\"24px\" src=\"/inc/liandong_table.aspx?classid=" + txt_value + "&type=add&textBox=" + id + "\" scrolling=\"no\"  frameborder=\"0\"></iframe>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //组图
            if (type == "组图")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = txt_value;
                TextBox1.CssClass = "txtif";
                c.Controls.Add(TextBox1);
                // The iframe gets the ID "if<id>" and is also told that ID through its own query,
                // together with the text box it writes into.
                c.Controls.Add(new LiteralControl("<iframe width=\"800px\" height=\"50px\" src=\"uploadpic.aspx?id=if" + id + "&textBox=" + id + "&type=add\" scrolling=\"no\"  frameborder=\"0\" id=\"if" + id + "\"></iframe>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            /////////////////////////////
            if (type == "下拉框")
            {
                DropDownList field_type = new DropDownList();
                field_type.ID = id;
                // A configured value containing sql{table|clause|clause|field} is turned into
                // "select field from table clause clause". For example, "sql{sl_news|where
                // u5=1|order by id|u1}" gives "select u1 from sl_news where u5=1 order by id". At
                // least four "|" parts are required, or arr[3] throws.
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("sql{.*?}", RegexOptions.Singleline);
                MatchCollection mc = reg.Matches(txt_value);
                //含sql参数
                if (mc.Count > 0)
                {
                    DataTable dt_xuanze = new DataTable();
                    string shuzhu_sql = "";
                    foreach (System.Text.RegularExpressions.Match m in mc)
                    {
                        string ff = m.ToString().Replace("sql{", "").Replace("}", "");
                        string[] arr = ff.Split('|');
                        //数据库查询sql语句
                        string sqlstring = "select " + arr[3].ToString() + " from " + arr[0].ToString() + " " + arr[1].ToString() + " " + arr[2].ToString() + "";
                        // Each match overwrites dt_xuanze and shuzhu_sql, so when several sql{}
                        // blocks are present only the last one fills the list.
                        dt_xuanze = my_c.GetTable(sqlstring);
                        //显示字段
                        shuzhu_sql = arr[3].ToString();
                    }
                    for (int i = 0; i < dt_xuanze.Rows.Count; i++)
                    {
                        // Text and value are both the selected field. The rows are reversed by
                        // inserting at index 0, and a blank first item follows.
                        field_type.Items.Insert(0, dt_xuanze.Rows[i][shuzhu_sql].ToString());
                        field_type.Items[0].Value = dt_xuanze.Rows[i][shuzhu_sql].ToString();
                    }
                    field_type.Items.Insert(0, "");
                    field_type.Items[0].Value = "";
                    c.Controls.Add(field_type);
                }
                //普通下拉框
                else
                {
                    // Plain option lists are split on CRLF. When the value has no CRLF, "|" is
                    // used instead. "A|B|C" yields the options "", C, B, A in that order, because
                    // of the insert-at-zero loop and the blank item added last.
                    string[] field_value = Regex.Split(txt_value, "\r\n");
                    if (txt_value.IndexOf("\r\n") == -1)
                    {
                        field_value = txt_value.Split('|');
                    }
                    for (int i = 0; i < field_value.Length; i++)
                    {
                        field_type.Items.Insert(0, field_value[i].ToString());
                        field_type.Items[0].Value = field_value[i].ToString();
                    }
                    field_type.Items.Insert(0, "");
                    field_type.Items[0].Value = "";
                    c.Controls.Add(field_type);
                }
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            if (type == "多选下拉框")
            {
                c.Controls.Add(new LiteralControl("<div class=\"testContainer\">            <div class=\"box\">  "));

                //----------
                {
                    TextBox TextBox1 = new TextBox();
                    TextBox1.ID = id + "_list";
                    // Clears the accumulator before walking the Parameter tree rooted at
                    // txt_value, so this field's list does not carry entries from an earlier
                    // field.
                    parameter_list = "";
                    Parameter_class(txt_value, 0);
                    TextBox1.Text = parameter_list;
                    TextBox1.CssClass = "yincang";
                    c.Controls.Add(TextBox1);
                }

                {
                    // "<id>_Test" is the visible box that MultDropList turns into the dropdown.
                    // The hidden box with the bare id is what get_kj reads on submit.
                    TextBox TextBox1 = new TextBox();
                    TextBox1.ID = id + "_Test";
                    TextBox1.Width = 400;
                    c.Controls.Add(TextBox1);
                }
                {
                    TextBox TextBox1 = new TextBox();
                    TextBox1.ID = id;
                    TextBox1.CssClass = "yincang";
                    c.Controls.Add(TextBox1);
                }


                c.Controls.Add(new LiteralControl("</div>        </div> <script type=\"text/javascript\"> $(document).ready(function () {            $(\"#" + id + "_Test\").MultDropList({ data: $(\"#" + id + "_list\").val() }); });</script> "));
                //----------
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            /////////////////////////////
            if (type == "单选按钮组")
            {
                RadioButtonList field_type = new RadioButtonList();
                field_type.ID = id;
                string[] field_value = Regex.Split(txt_value, "\r\n");
                if (txt_value.IndexOf("\r\n") == -1)
                {
                    field_value = txt_value.Split('|');
                }
                for (int i = 0; i < field_value.Length; i++)
                {
                    field_type.Items.Insert(0, field_value[i].ToString());
                    field_type.Items[0].Value = field_value[i].ToString();
                }
                // The first item is selected by default. Because of the reversed insertion, that
                // is the last configured option: "A|B|C" preselects C. An empty configured value
                // still yields one empty item, so Items[0] exists.
                field_type.Items[0].Selected = true;
                field_type.RepeatDirection = RepeatDirection.Horizontal;
                c.Controls.Add(field_type);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            /////////////////////////////
            if (type == "多选按钮组")
            {
                // Same sql{} and plain-list handling as 下拉框, but with no blank item and no default
                // selection. This branch does not return; the else below it is simply skipped.
                CheckBoxList field_type = new CheckBoxList();
                field_type.ID = id;
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("sql{.*?}", RegexOptions.Singleline);
                MatchCollection mc = reg.Matches(txt_value);
                //含sql参数
                if (mc.Count > 0)
                {
                    DataTable dt_xuanze = new DataTable();
                    string shuzhu_sql = "";
                    foreach (System.Text.RegularExpressions.Match m in mc)
                    {
                        string ff = m.ToString().Replace("sql{", "").Replace("}", "");
                        string[] arr = ff.Split('|');
                        //数据库查询sql语句
                        string sqlstring = "select " + arr[3].ToString() + " from " + arr[0].ToString() + " " + arr[1].ToString() + " " + arr[2].ToString() + "";
                        dt_xuanze = my_c.GetTable(sqlstring);
                        //显示字段
                        shuzhu_sql = arr[3].ToString();
                    }
                    for (int i = 0; i < dt_xuanze.Rows.Count; i++)
                    {
                        field_type.Items.Insert(0, dt_xuanze.Rows[i][shuzhu_sql].ToString());
                        field_type.Items[0].Value = dt_xuanze.Rows[i][shuzhu_sql].ToString();
                    }
                    field_type.RepeatDirection = RepeatDirection.Horizontal;
                    c.Controls.Add(field_type);
                    c.Controls.Add(new LiteralControl(u3));
                }
                //普通数组
                else
                {
                    string[] field_value = Regex.Split(txt_value, "\r\n");
                    if (txt_value.IndexOf("\r\n") == -1)
                    {
                        field_value = txt_value.Split('|');
                    }
                    for (int i = 0; i < field_value.Length; i++)
                    {
                        field_type.Items.Insert(0, field_value[i].ToString());
                        field_type.Items[0].Value = field_value[i].ToString();
                    }
                    field_type.RepeatDirection = RepeatDirection.Horizontal;
                    c.Controls.Add(field_type);
                    c.Controls.Add(new LiteralControl(u3));
                }
            }
            /////////////////////////////
            else
            {
                // Fallback plain text box for every other type, including 数字 and 货币, whose values
                // get_kj sends as SQL parameters.
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = txt_value;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
            }
        }
    }
    //----------------
    //按类型读取数据
    public void set_kj_edit(TableCell c, string type, string id, string txt_value, string user_value, string u3)
    {
        // Edit-form counterpart of set_kj. It receives the stored column value in user_value and
        // uses it, not the configured default, to pre-fill or preselect each control. Most
        // branches mirror set_kj; the differences are noted where they occur.
        if (type == "分类")
        {
            DropDownList classid = new DropDownList();
            classid.ID = id;
            string sql = "select * from sl_sort where Model_id=" + query_id("Model_id");
            DataTable dt = my_c.GetTable(sql);
            //数据导入
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                classid.Items.Insert(0, dt.Rows[i]["u1"].ToString());
                classid.Items[0].Value = dt.Rows[i]["id"].ToString();
            }
            classid.Items.Insert(0, "");
            classid.Items[0].Value = "";

            //----

            for (int i = 0; i < classid.Items.Count; i++)
            {
                // The selection follows the record's stored classid instead of the classid in the
                // query string.
                if (classid.Items[i].Value == user_value)
                {
                    classid.Items[i].Selected = true;
                }
            }
            c.Controls.Add(classid);
        }
        else
        {
            if (type == "框架")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                TextBox1.CssClass = "yincang";
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("<iframe width=\"100%\"  frameborder=\"0\" src=\"\" scrolling=\"auto\" id=\"" + id + "_\"></iframe><script type=\"text/javascript\">        document.getElementById('" + id + "_').src = \"" + my_b.kuangjiaurl(txt_value) + "editname=" + id + "&listid=\"+document.getElementById('" + id + "').value+\"\";</script>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////////
            if (type == "链接")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                TextBox1.CssClass = "yincang";
                c.Controls.Add(TextBox1);


                TextBox TextBox1_ = new TextBox();
                TextBox1_.ID = id + "_";
                TextBox1_.Width = 400;
                DataTable dt = new DataTable();
                if (user_value != "")
                {
                    string[] ids = user_value.Split(',');
                    // user_value is a comma list of Parameter ids, and it is queried with one
                    // placeholder per id. For "3,7", Enumerable.Range(0, 2) joined with ",@p"
                    // gives "in (@p0,@p1)", with the strings "3" and "7" as the arguments. An
                    // empty value skips the query and leaves dt empty.
                    dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Parameter where id in (@p" + string.Join(",@p", Enumerable.Range(0, ids.Length)) + ")", ids);
                }
                string text_name = "";
                // The names are comma-joined in the order the query returns them. There is no
                // order by clause, so that order need not match the stored id order.
                for (int k = 0; k < dt.Rows.Count; k++)
                {
                    if (text_name == "")
                    {
                        text_name = dt.Rows[k]["u1"].ToString();
                    }
                    else
                    {
                        text_name = text_name + "," + dt.Rows[k]["u1"].ToString();
                    }
                }
                TextBox1_.Text = text_name;

                c.Controls.Add(TextBox1_);
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"选择\"  onClick=\"window.open('" + txt_value + "?editname=" + id + "&listid='+document.getElementById('" + id + "').value+'');\"/>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ///////////////////////////
            //列表控件
            if (type == "列表框")
            {
                ListBox re_listbox = new ListBox();
                re_listbox.ID = id;
                re_listbox.Height = 200;
                re_listbox.SelectionMode = ListSelectionMode.Multiple;
                // Rebuilds the whole tree list and then marks every item whose value appears in
                // the stored comma list. An id that is no longer in the tree is ignored.
                item_index = 0;
                ListBox_set("209", 0, re_listbox);

                string[] field_value = user_value.Split(',');
                for (i = 0; i < field_value.Length; i++)
                {
                    for (int p = 0; p < re_listbox.Items.Count; p++)
                    {
                        if (re_listbox.Items[p].Value == field_value[i].ToString())
                        {
                            re_listbox.Items[p].Selected = true;
                        }
                    }
                }
                c.Controls.Add(re_listbox);
                return;
            }
            /////////////////////////////
            if (type == "标题")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                // Removes every {...} tag from the stored title for display.
                // "News{color:red}{b:yes}" shows "News", and get_biaoti then reads red and yes
                // back out of the full stored value.
                Regex reg = new Regex("{.*?}", RegexOptions.Singleline);
                string txt_replace = reg.Replace(user_value, "");
                TextBox1.Text = txt_replace;

                c.Controls.Add(TextBox1);

                c.Controls.Add(new LiteralControl(u3));
                get_biaoti(c, user_value);
                return;
            }
            ///////////////////////////
            if (type == "文本框")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                if (id == "yonghuming")
                {
                    // On edit, the yonghuming box is shown disabled with the stored value instead
                    // of the cookie value.
                    TextBox1.Enabled = false;
                }
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ///////////////////////////
            if (type == "时间框")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                TextBox1.Attributes.Add("onClick", "WdatePicker({dateFmt:'yyyy-MM-dd HH:mm:ss'})");
                c.Controls.Add(TextBox1);

                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ///////////////////////////
            if (type == "坐标")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                TextBox1.Attributes.Add("onClick", "window.open('/inc/ditu.aspx?editname=" + id + "','','status=no,scrollbars=no,top=20,left=110,width=500,height=450');");
                c.Controls.Add(TextBox1);

                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            ///////////////////////////
            if (type == "文本域")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Height = 120;
                TextBox1.TextMode = TextBoxMode.MultiLine;
                TextBox1.Text = user_value;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //////////////////////////
            if (type == "子编辑器")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Height = 120;
                TextBox1.TextMode = TextBoxMode.MultiLine;
                TextBox1.Text = user_value;
                c.Height = 600;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("<script>    KindEditor.ready(function (K) {        var editor1 = K.create('#" + TextBox1.ClientID + "',{           width: '800',            height: '580',       cssPath: 'editor/plugins/code/prettify.css',            uploadJson: 'editor/asp.net/upload_json.ashx',            fileManagerJson: 'editor/asp.net/file_manager_json.ashx',            allowFileManager: true,            afterCreate: function () {                var self = this;                K.ctrl(document, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });                K.ctrl(self.edit.doc, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });            }        });        prettyPrint();    });\t</script>"));
                my_b.Set_FreeTextBox("admin");
                return;
            }
            //////////////////////
            //////////////////////////
            if (type == "密码框")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                TextBox1.TextMode = TextBoxMode.Password;
                // The stored password is never written back into the page. get_kj keeps the old
                // column value when this box is submitted empty, which the added note asks the
                // user to do.
                TextBox1.Attributes["value"] = "";
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("密码不修改的话请为空!"));
                return;
            }
            //////////////////////
            if (type == "编辑器")
            {

                // Same sort-row requirement as in set_kj: a missing sort row for classid makes
                // Rows[0] throw.
                DataTable sort_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id=" + query_id("classid") + "");
                string bjq = sort_dt.Rows[0]["u10"].ToString();

                get_bianjiqi(c);
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Height = 120;
                TextBox1.TextMode = TextBoxMode.MultiLine;
                TextBox1.Text = user_value;
                c.Height = 600;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("<script>    KindEditor.ready(function (K) {        var editor1 = K.create('#" + TextBox1.ClientID + "',{           width: '800',            height: '580',       cssPath: 'editor/plugins/code/prettify.css',            uploadJson: 'editor/asp.net/upload_json.ashx',            fileManagerJson: 'editor/asp.net/file_manager_json.ashx',            allowFileManager: true,            afterCreate: function () {                var self = this;                K.ctrl(document, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });                K.ctrl(self.edit.doc, 13, function () {                    self.sync();                    K('form[name=example]')[0].submit();                });            }        });        prettyPrint();    });\t</script>"));
                my_b.Set_FreeTextBox("admin");
                return;
            }
            //////////////////////
            //文件框
            if (type == "文件框")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                TextBox1.Text = user_value;
                c.Controls.Add(TextBox1);
                // The two markup variants differ only in the 已上传 link, which is added when a file
                // path is already stored.
                if (user_value == "")
                {
                    c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"上传" + txt_value + "\"  onClick=\"window.open('/inc/webuploader/FileUploader.aspx?type=img&editname=" + id + "&Extension=" + txt_value + "','','status=no,scrollbars=no,top=20,left=110,width=435,height=400');\"/>"));
                }
                else
                {
                    c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"上传" + txt_value + "\"  onClick=\"window.open('/inc/webuploader/FileUploader.aspx?type=img&editname=" + id + "&Extension=" + txt_value + "','','status=no,scrollbars=no,top=20,left=110,width=435,height=400');\"/>&nbsp;<a href='" + user_value + "' target=_blank>已上传</a>"));
                }
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //缩略图
            if (type == "缩略图")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                TextBox1.Text = user_value;
                c.Controls.Add(TextBox1);
                // In edit mode the path box is visible, and there are both an upload button and a
                // crop button (pic_cut with the sort row's u8). The 提取图片 button keeps the tqtp ID
                // so Page_Load can attach On_Button.
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"上传" + txt_value + "\"  onClick=\"window.open('/inc/webuploader/FileUploader.aspx?type=img&editname=" + id + "&Extension=" + txt_value + "','','status=no,scrollbars=no,top=20,left=110,width=435,height=400');\"/>&nbsp;&nbsp;<input id=\"Button5\" class=\"button\" type=\"button\" value=\"裁剪图片\"  onClick=\"pic_cut('" + id + "','" + my_c.GetTable("select u8 from " + System.Configuration.ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id=" + query_id("classid")).Rows[0]["u8"].ToString() + "')\"/>&nbsp;&nbsp;"));

                Button tqtp = new Button();
                tqtp.ID = "tqtp";
                tqtp.CssClass = "button";
                tqtp.Text = "提取图片";
                c.Controls.Add(tqtp);
                if (user_value != "")
                {
                    c.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;<a href='" + user_value + "' target=_blank>已上传</a>"));
                }
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //头像
            if (type == "头像")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 200;
                TextBox1.Text = user_value;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"上传" + txt_value + "\"  onClick=\"window.open('/inc/webuploader/FileUploader.aspx?type=img&editname=" + id + "&Extension=" + txt_value + "','','status=no,scrollbars=no,top=20,left=110,width=435,height=400');\"/>&nbsp;&nbsp;"));
                if (user_value != "")
                {
                    c.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;<a href='" + user_value + "' target=_blank>已上传</a>"));
                }
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //标签
            if (type == "标签")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
                Button tqlable = new Button();
                tqlable.ID = "tqlable";
                tqlable.CssClass = "button";
                tqlable.Text = "提取标签";

                c.Controls.Add(tqlable);
                return;
            }
            //////////////////////
            //联动
            if (type == "联动")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                TextBox1.CssClass = "txtif";
                c.Controls.Add(TextBox1);
                // The cascade's classid is not passed in here. It is looked up from the Field row
                // whose u1 equals this field id, using its u8. When no row matches, an empty
                // classid is sent, together with type=edit and the stored value as neirong.
                DataTable dt_b = my_c.GetTable("select * from  " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + " and u1='" + id + "'");
                string tab_id_2 = "";
                if (dt_b.Rows.Count > 0)
                {
                    tab_id_2 = dt_b.Rows[0]["u8"].ToString();
                }
                c.Controls.Add(new LiteralControl("<iframe width=\"600px\" height=\"24px\" src=\"/inc/liandong_table.aspx?classid=" + tab_id_2 + "&type=edit&textBox=" + id + "&neirong=" + user_value + "\" scrolling=\"no\"  frameborder=\"0\"></iframe>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //组图
            if (type == "组图")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                TextBox1.CssClass = "txtif";
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl("<iframe width=\"800px\" height=\"50px\" src=\"uploadpic.aspx?id=if" + id + "&textBox=" + id + "&type=edit\" scrolling=\"no\"  frameborder=\"0\" id=\"if" + id + "\"></iframe>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            //相关选择
            if (type == "相关选择")
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                TextBox1.CssClass = "yincang";
                c.Controls.Add(TextBox1);

                TextBox TextBox1_ = new TextBox();
                TextBox1_.ID = id + "_";
                TextBox1_.Width = 400;
                // get_tablename and get_sql(1, …) take the table and the second select column from
                // the configured SQL. For "select id,title from sl_news order by id", the names
                // come from sl_news.title for the stored ids, queried with @p0..@pN as in the 链接
                // branch.
                string table_name = get_tablename(txt_value);
                DataTable xgxz_list_dt = new DataTable();
                if (user_value != "")
                {
                    string[] ids = user_value.Split(',');
                    xgxz_list_dt = my_c.GetTable("select * from " + table_name + " where id in (@p" + string.Join(",@p", Enumerable.Range(0, ids.Length)) + ")", ids);
                }
                string text_name = "";
                for (int k = 0; k < xgxz_list_dt.Rows.Count; k++)
                {
                    if (text_name == "")
                    {
                        text_name = xgxz_list_dt.Rows[k][get_sql(1, txt_value)].ToString();
                    }
                    else
                    {
                        text_name = text_name + "," + xgxz_list_dt.Rows[k][get_sql(1, txt_value)].ToString();
                    }
                }
                TextBox1_.Text = text_name;

                c.Controls.Add(TextBox1_);
                c.Controls.Add(new LiteralControl("&nbsp;&nbsp;<input id=\"Button4\" class=\"button\" type=\"button\" value=\"选择\"  onClick=\"window.open('x_article.aspx?editname=" + id + "&listid='+document.getElementById('" + id + "').value+'&sql=" + HttpUtility.UrlEncode(txt_value) + "');\"/>"));
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            /////////////////////////////
            if (type == "下拉框")
            {
                DropDownList field_type = new DropDownList();
                field_type.ID = id;
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("sql{.*?}", RegexOptions.Singleline);
                MatchCollection mc = reg.Matches(txt_value);
                //含sql参数
                if (mc.Count > 0)
                {
                    DataTable dt_xuanze = new DataTable();
                    string shuzhu_sql = "";
                    foreach (System.Text.RegularExpressions.Match m in mc)
                    {
                        string ff = m.ToString().Replace("sql{", "").Replace("}", "");
                        string[] arr = ff.Split('|');
                        //数据库查询sql语句
                        string sqlstring = "select " + arr[3].ToString() + " from " + arr[0].ToString() + " " + arr[1].ToString() + " " + arr[2].ToString() + "";
                        dt_xuanze = my_c.GetTable(sqlstring);
                        //显示字段
                        shuzhu_sql = arr[3].ToString();
                    }
                    for (int i = 0; i < dt_xuanze.Rows.Count; i++)
                    {
                        field_type.Items.Insert(0, dt_xuanze.Rows[i][shuzhu_sql].ToString());
                        field_type.Items[0].Value = dt_xuanze.Rows[i][shuzhu_sql].ToString();
                    }
                    field_type.Items.Insert(0, "");
                    field_type.Items[0].Value = "";
                    // After the list is built, the item whose value equals the stored value is
                    // selected. If none matches, the blank first item stays selected.
                    for (int i = 0; i < field_type.Items.Count; i++)
                    {
                        if (field_type.Items[i].Value == user_value)
                        {
                            field_type.Items[i].Selected = true;
                        }
                    }
                }
                //普通下拉框
                else
                {
                    string[] field_value = Regex.Split(txt_value, "\r\n");
                    if (txt_value.IndexOf("\r\n") == -1)
                    {
                        field_value = txt_value.Split('|');
                    }
                    for (int i = 0; i < field_value.Length; i++)
                    {
                        field_type.Items.Insert(0, field_value[i].ToString());
                        field_type.Items[0].Value = field_value[i].ToString();
                    }
                    field_type.Items.Insert(0, "");
                    field_type.Items[0].Value = "";
                    for (int i = 0; i < field_type.Items.Count; i++)
                    {
                        if (field_type.Items[i].Value == user_value)
                        {
                            field_type.Items[i].Selected = true;
                        }
                    }
                }
                c.Controls.Add(field_type);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            //////////////////////
            if (type == "多选下拉框")
            {
                c.Controls.Add(new LiteralControl("<div class=\"testContainer\">            <div class=\"box\">  "));

                //----------
                {
                    TextBox TextBox1 = new TextBox();
                    TextBox1.ID = id + "_list";
                    parameter_list = "";
                    Parameter_class(txt_value, 0);
                    TextBox1.Text = parameter_list;
                    TextBox1.CssClass = "yincang";
                    c.Controls.Add(TextBox1);
                }

                {
                    TextBox TextBox1 = new TextBox();
                    TextBox1.ID = id + "_Test";
                    TextBox1.Width = 400;
                    c.Controls.Add(TextBox1);
                }
                {
                    TextBox TextBox1 = new TextBox();
                    TextBox1.ID = id;
                    // Only the hidden value box is pre-filled. The option data in "<id>_list" is
                    // rebuilt from the Parameter tree exactly as on the add form.
                    TextBox1.Text = user_value;
                    TextBox1.CssClass = "yincang";
                    c.Controls.Add(TextBox1);
                }


                c.Controls.Add(new LiteralControl("</div>        </div> <script type=\"text/javascript\"> $(document).ready(function () {            $(\"#" + id + "_Test\").MultDropList({ data: $(\"#" + id + "_list\").val() }); });</script> "));
                //----------
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            /////////////////////////////
            if (type == "单选按钮组")
            {
                RadioButtonList field_type = new RadioButtonList();
                field_type.ID = id;
                string[] field_value = Regex.Split(txt_value, "\r\n");
                if (txt_value.IndexOf("\r\n") == -1)
                {
                    field_value = txt_value.Split('|');
                }
                for (int i = 0; i < field_value.Length; i++)
                {
                    field_type.Items.Insert(0, field_value[i].ToString());
                    field_type.Items[0].Value = field_value[i].ToString();
                    // The item just inserted at index 0 is selected when it matches the stored
                    // value. The list is then disabled, so the choice is shown but cannot be
                    // changed in the browser.
                    if (user_value == field_value[i].ToString())
                    {
                        field_type.Items[0].Selected = true;
                    }
                }
                field_type.Enabled = false;
                field_type.RepeatDirection = RepeatDirection.Horizontal;
                c.Controls.Add(field_type);
                c.Controls.Add(new LiteralControl(u3));
                return;
            }
            /////////////////////////////
            if (type == "多选按钮组")
            {
                CheckBoxList field_type = new CheckBoxList();
                field_type.ID = id;
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("sql{.*?}", RegexOptions.Singleline);
                MatchCollection mc = reg.Matches(txt_value);
                //含sql参数
                if (mc.Count > 0)
                {
                    DataTable dt_xuanze = new DataTable();
                    string shuzhu_sql = "";
                    foreach (System.Text.RegularExpressions.Match m in mc)
                    {
                        string ff = m.ToString().Replace("sql{", "").Replace("}", "");
                        string[] arr = ff.Split('|');
                        //数据库查询sql语句
                        string sqlstring = "select " + arr[3].ToString() + " from " + arr[0].ToString() + " " + arr[1].ToString() + " " + arr[2].ToString() + "";
                        dt_xuanze = my_c.GetTable(sqlstring);
                        //显示字段
                        shuzhu_sql = arr[3].ToString();
                    }
                    for (int i = 0; i < dt_xuanze.Rows.Count; i++)
                    {
                        field_type.Items.Insert(0, dt_xuanze.Rows[i][shuzhu_sql].ToString());
                        field_type.Items[0].Value = dt_xuanze.Rows[i][shuzhu_sql].ToString();
                        // Stored multi-choice values are joined by "$我是分隔符$". The regex escapes
                        // the dollar signs so the separator splits literally, and each option
                        // found among the parts is checked. "A$我是分隔符$C" checks A and C.
                        if (Array.IndexOf(Regex.Split(user_value, "\\$我是分隔符\\$"), dt_xuanze.Rows[i][shuzhu_sql].ToString()) > -1)
                        {
                            field_type.Items[0].Selected = true;
                        }
                    }
                    field_type.RepeatDirection = RepeatDirection.Horizontal;
                    c.Controls.Add(field_type);
                    c.Controls.Add(new LiteralControl(u3));
                }
                //普通数组
                else
                {
                    string[] field_value = Regex.Split(txt_value, "\r\n");
                    if (txt_value.IndexOf("\r\n") == -1)
                    {
                        field_value = txt_value.Split('|');
                    }
                    for (int i = 0; i < field_value.Length; i++)
                    {
                        field_type.Items.Insert(0, field_value[i].ToString());
                        field_type.Items[0].Value = field_value[i].ToString();
                        if (Array.IndexOf(Regex.Split(user_value, "\\$我是分隔符\\$"), field_value[i].ToString()) > -1)
                        {
                            field_type.Items[0].Selected = true;
                        }
                    }
                    field_type.RepeatDirection = RepeatDirection.Horizontal;
                    c.Controls.Add(field_type);
                    c.Controls.Add(new LiteralControl(u3));
                }
            }
            /////////////////////////////
            else
            {
                TextBox TextBox1 = new TextBox();
                TextBox1.ID = id;
                TextBox1.Width = 400;
                TextBox1.Text = user_value;
                c.Controls.Add(TextBox1);
                c.Controls.Add(new LiteralControl(u3));
            }
        }
    }
    //----

    //读取信息
    public string get_kj(Table c, string type, string id)
    {
        {
            // Returns the SQL value expression for one field, read from the control Page_Load
            // rebuilt. Most types return a single-quoted literal passed through my_b.c_string, 分类
            // returns its selected value unquoted, and 数字/货币 return 0 or an @pN placeholder. This
            // group covers the plain text types, whose box text is quoted as is.
            if (((type == "文本框") || (type == "文本域")) || (type == "子编辑器") || (type == "时间框") || (type == "组图"))
            {
                TextBox temp_edit = (TextBox)form1.FindControl(id);
                try
                {
                    type = Request.QueryString["type"].ToString();
                }
                catch { }
                return "'" + my_b.c_string(temp_edit.Text.ToString()) + "'";
            }
            {
                //会员卡号或编号，不能修改
                if (((type == "会员卡") || (type == "编号")))
                {
                    try
                    {
                        type = Request.QueryString["type"].ToString();
                    }
                    catch { }
                    // On edit the number is returned unchanged. On add it is looked up in
                    // sl_bianhao: a match redirects to err.aspx, which ends the request through
                    // Response.Redirect's thread abort. Otherwise the number is inserted into
                    // sl_bianhao now, before the main insert statement is executed.
                    if (type == "edit")
                    {
                        TextBox temp_edit = (TextBox)form1.FindControl(id);
                        return "'" + my_b.c_string(temp_edit.Text.ToString()) + "'";
                    }
                    else
                    {
                        TextBox temp_edit2 = (TextBox)form1.FindControl(id);
                        if (my_c.GetTable("select id from sl_bianhao where bianhao='" + my_b.c_string(temp_edit2.Text.ToString()) + "'").Rows.Count > 0)
                        {
                            Response.Redirect("err.aspx?err=会员卡号或编号重复，请确认后重新输入！&errurl=" + my_b.tihuan("auto_table_add.aspx?Model_id=" + Request.QueryString["Model_id"].ToString(), "&", "fzw123") + "");
                        }
                        else
                        {
                            my_c.genxin("insert into sl_bianhao (bianhao) values('" + my_b.c_string(temp_edit2.Text.ToString()) + "')");
                        }
                        return "'" + my_b.c_string(temp_edit2.Text.ToString()) + "'";
                    }
                }
                {
                    if (type == "分类")
                    {
                        // This type is found through the Table passed in, not form1, and its value
                        // is returned without quotes, so it goes into the SQL as a bare value.
                        DropDownList class_edit = (DropDownList)c.FindControl(id);
                        return my_b.c_string(class_edit.SelectedValue);
                    }
                    {
                        if (type == "标签")
                        {
                            TextBox temp_edit = (TextBox)form1.FindControl(id);
                            try
                            {
                                type = Request.QueryString["type"].ToString();
                            }
                            catch { }
                            string gjz = my_b.c_string(temp_edit.Text.ToString());
                            // An empty tag box is filled automatically: the text of the first
                            // Field row whose u6 is 编辑器 is run through my_b.get_Keywords. When
                            // there is no such field, get_Keywords receives an empty string.
                            if (gjz == "")
                            {
                                DataTable sort = my_c.GetTable("select * from " + System.Configuration.ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id=" + query_id("classid") + "");
                                string nr = "";
                                DataTable field_dt = my_c.GetTable("select * from  " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + " and u6 like '编辑器'");
                                string u_name = "";
                                if (field_dt.Rows.Count > 0)
                                {
                                    u_name = field_dt.Rows[0]["u1"].ToString();
                                    TextBox temp_edit1 = (TextBox)form1.FindControl(u_name);
                                    nr = my_b.c_string(temp_edit1.Text.ToString());
                                }
                                gjz = my_b.get_Keywords(nr);
                            }
                            return "'" + gjz + "'";
                        }
                        {
                            if (type == "密码框")
                            {
                                TextBox temp_edit = (TextBox)form1.FindControl(id);
                                try
                                {
                                    type = Request.QueryString["type"].ToString();
                                }
                                catch { }
                                // On edit, an empty password box returns the current column value
                                // of the record, quoted, so the stored hash is kept. Any non-empty
                                // input, and any input on add, is stored as my_b.md5 of the text.
                                if (type == "edit")
                                {
                                    DataTable record = my_c.GetTable("select * from " + my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")) + " where id=" + query_id("id") + "");
                                    if (my_b.c_string(temp_edit.Text.ToString()) == "")
                                    {
                                        return "'" + record.Rows[0][id].ToString() + "'";
                                    }

                                }
                                return "'" + my_b.md5(my_b.c_string(temp_edit.Text.ToString())) + "'";
                            }
                            {
                                // Rebuilds the tagged title from three controls: title text, then
                                // "{color:x}" when a color is set, then "{b:yes}" when bold is
                                // ticked. "News", red and bold give 'News{color:red}{b:yes}',
                                // which get_biaoti and the edit branch parse back.
                                if (type == "标题")
                                {
                                    TextBox temp_edit = (TextBox)form1.FindControl(id);
                                    string ys = "";
                                    string jc = "";
                                    String bt = "";
                                    bt = my_b.c_string(temp_edit.Text);
                                    TextBox temp_edit1 = (TextBox)form1.FindControl("fzw_yanse");
                                    ys = my_b.c_string(temp_edit1.Text.ToString());
                                    CheckBox temp_edit2 = (CheckBox)form1.FindControl("fzw_jiacu");
                                    if (temp_edit2.Checked)
                                    {
                                        jc = "yes";
                                    }
                                    if (ys != "")
                                    {
                                        bt = bt + "{color:" + ys + "}";
                                    }
                                    if (jc != "")
                                    {
                                        bt = bt + "{b:" + jc + "}";
                                    }
                                    return "'" + bt + "'";
                                }
                                else
                                {
                                    if (type == "列表框")
                                    {
                                        ListBox used_list = (ListBox)form1.FindControl(id);
                                        string t_id = "";
                                        // Joins the selected item values with commas in list
                                        // order, so selecting the items with values 3 and 7
                                        // returns '3,7'. Nothing selected returns ''.
                                        for (i = 0; i < used_list.Items.Count; i++)
                                        {
                                            if (used_list.Items[i].Selected)
                                            {
                                                if (t_id == "")
                                                {
                                                    t_id = used_list.Items[i].Value;
                                                }
                                                else
                                                {
                                                    t_id = t_id + "," + used_list.Items[i].Value;
                                                }
                                            }
                                        }
                                        return "'" + my_b.c_string(t_id) + "'";
                                    }
                                    else
                                    {
                                        if (type == "缩略图")
                                        {
                                            TextBox fzw_pic = (TextBox)form1.FindControl(id);
                                            // A path already in the box wins. Only an empty box
                                            // goes on to the automatic thumbnail logic below.
                                            if (fzw_pic.Text != "")
                                            {
                                                return "'" + my_b.c_string(fzw_pic.Text) + "'";
                                            }
                                            // From here article_pic starts empty, because the box
                                            // was empty. When tu3 is ticked and the sort row's u8
                                            // size is set, the first image in the editor content
                                            // becomes the thumbnail, resized by set_images and
                                            // then set_onepic_size. When tu3 is not ticked,
                                            // nothing changes and '' is returned.
                                            try
                                            {
                                                type = Request.QueryString["type"].ToString();
                                            }
                                            catch { }
                                            DataTable sort_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id=" + query_id("classid") + "");
                                            string article_pic = my_b.c_string(fzw_pic.Text.ToString());
                                            string article_content = "";
                                            DataTable field_dt = my_c.GetTable("select * from  " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + " and u6 like '编辑器'");
                                            string u_name = "";
                                            if (field_dt.Rows.Count > 0)
                                            {
                                                u_name = field_dt.Rows[0]["u1"].ToString();
                                                TextBox temp_edit1 = (TextBox)form1.FindControl(u_name);
                                                article_content = my_b.c_string(temp_edit1.Text.ToString());
                                            }
                                            // tu3 exists only when an 編辑器-type field rendered
                                            // get_bianjiqi. If it is missing, FindControl returns
                                            // null and reading Checked throws; the catch below
                                            // then runs with an empty article_pic and the result
                                            // is ''.
                                            CheckBox temp_edit2 = (CheckBox)form1.FindControl("tu3");//设置第一张为缩略图
                                            try
                                            {
                                                if (temp_edit2.Checked)
                                                {
                                                    String size = sort_dt.Rows[0]["u8"].ToString();
                                                    if (size != "")
                                                    {
                                                        try
                                                        {
                                                            article_pic = my_b.set_images(my_b.get_images(article_content, 1), size);
                                                        }
                                                        catch
                                                        { }
                                                        String size1 = sort_dt.Rows[0]["u8"].ToString();
                                                        if (article_pic != "")
                                                        {
                                                            article_pic = my_b.set_onepic_size(article_pic, size1);
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    String size = sort_dt.Rows[0]["u8"].ToString();
                                                    if (article_pic != "")
                                                    {
                                                        article_pic = my_b.set_onepic_size(article_pic, size);
                                                    }
                                                }

                                            }
                                            catch
                                            {

                                                String size = sort_dt.Rows[0]["u8"].ToString();
                                                if (article_pic != "")
                                                {
                                                    article_pic = my_b.set_onepic_size(article_pic, size);
                                                }
                                            }
                                            return "'" + article_pic + "'";
                                        }
                                        else
                                        {
                                            if (type == "编辑器")
                                            {

                                                DataTable sort_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort where id=" + query_id("classid") + "");
                                                String size = sort_dt.Rows[0]["u10"].ToString();

                                                TextBox temp_edit = (TextBox)form1.FindControl(id);
                                                string new_content = my_b.c_string(temp_edit.Text.ToString());
                                                // tu1 ticked sends the content through
                                                // my_b.Download_pic. tu2 ticked resizes the images
                                                // with the sort row's u10 value through
                                                // my_b.set_pic_size. Both checkboxes come from
                                                // get_bianjiqi in the same cell, and the order is
                                                // download first, then resize.
                                                CheckBox temp_edit2 = (CheckBox)form1.FindControl("tu1");
                                                if (temp_edit2.Checked)
                                                {
                                                    new_content = my_b.Download_pic(new_content);
                                                }
                                                temp_edit2 = (CheckBox)form1.FindControl("tu2");
                                                if (temp_edit2.Checked)
                                                {
                                                    new_content = my_b.set_pic_size(new_content, size);
                                                }
                                                return "'" + my_b.c_string(new_content) + "'";
                                            }
                                            else
                                            {
                                                // An empty number returns the literal 0. Otherwise
                                                // the raw text is appended to sql_canshu and its
                                                // index becomes the placeholder: the first number
                                                // field in a statement gives @p0 and the second
                                                // gives @p1. sql_canshu lives in this page instance,
                                                // so numbering starts again at @p0 on every request.
                                                if (type == "数字" || type == "货币")
                                                {
                                                    TextBox temp_edit = (TextBox)c.FindControl(id);
                                                    if (my_b.c_string(temp_edit.Text.ToString()) == "")
                                                    {
                                                        return "0";
                                                    }
                                                    sql_canshu.Add(temp_edit.Text);
                                                    return "@p" + (sql_canshu.Count - 1);
                                                }
                                                else
                                                {
                                                    if (type == "多选按钮组")
                                                    {
                                                        // Joins the texts of the ticked boxes with
                                                        // "$我是分隔符$", the same separator set_kj_edit splits
                                                        // on. Texts and values are equal in these lists.
                                                        CheckBoxList temp_edit = (CheckBoxList)c.FindControl(id);
                                                        string str = "";
                                                        for (int j = 0; j < temp_edit.Items.Count; j++)
                                                        {
                                                            if (temp_edit.Items[j].Selected)
                                                            {
                                                                if (str == "")
                                                                {
                                                                    str = temp_edit.Items[j].Text;
                                                                }
                                                                else
                                                                {
                                                                    str = str + "$我是分隔符$" + temp_edit.Items[j].Text;
                                                                }
                                                            }
                                                        }
                                                        return "'" + my_b.c_string(str) + "'";
                                                    }
                                                    else
                                                    {
                                                        string input_value = "";
                                                        if (type == "单选按钮组")
                                                        {
                                                            // With nothing selected, SelectedItem is null, the
                                                            // exception is caught, and '' is stored.
                                                            try
                                                            {
                                                                RadioButtonList temp_edit = (RadioButtonList)c.FindControl(id);
                                                                input_value = "'" + my_b.c_string(temp_edit.SelectedItem.Value) + "'";
                                                            }
                                                            catch
                                                            {
                                                                input_value = "''";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (type == "下拉框")
                                                            {
                                                                // A DropDownList with items always has a selected
                                                                // item, by default the blank first one, so an
                                                                // untouched list stores ''.
                                                                DropDownList temp_edit1 = (DropDownList)c.FindControl(id);
                                                                return "'" + my_b.c_string(temp_edit1.SelectedItem.Value) + "'";
                                                            }
                                                            {
                                                                // Every remaining type is read as a TextBox by its
                                                                // field id: 框架, 链接, 文件框, 头像, 联动, 相关选择, 多选下拉框 (its
                                                                // hidden box), 坐标, 标签-free types and the fallback
                                                                // box. The box text is quoted.
                                                                TextBox temp_edit = (TextBox)form1.FindControl(id);
                                                                try
                                                                {
                                                                    type = Request.QueryString["type"].ToString();
                                                                }
                                                                catch { }
                                                                return "'" + my_b.c_string(temp_edit.Text.ToString()) + "'";
                                                            }
                                                        }
                                                        return input_value;
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    //------
    /// <summary>
    /// 获取sql中的表名
    /// </summary>
    /// <param name="sql"></param>
    /// <returns></returns>
    public string get_tablename(string sql)
    {
        string table_name = "";
        // Takes the text between the first "from" and the next "order", matched in lower case.
        // "select id,title from sl_news order by id" gives "sl_news". A SQL text without a later
        // "order" gives no match and returns an empty string.
        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("from.*?order", RegexOptions.Singleline);
        System.Text.RegularExpressions.Match m = reg.Match(sql);
        table_name = m.ToString().Replace("order", "");
        table_name = table_name.ToString().Replace("from", "");
        table_name = table_name.Trim();
        return table_name;
    }
    /// <summary>
    /// 获取sql中的显示字段
    /// </summary>
    /// <param name="sql"></param>
    /// <returns></returns>
    public string get_sql(int dijige, string sql)
    {
        string select_sql = "";
        // Takes the select list between "select" and "from", splits it on commas and returns entry
        // dijige, counted from 0. For "select id,title from sl_news", index 1 gives "title".
        // Entries keep any space after a comma, and an index past the last entry throws.
        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("select.*?from", RegexOptions.Singleline);
        System.Text.RegularExpressions.Match m = reg.Match(sql);
        select_sql = m.ToString().Replace("select", "");
        select_sql = select_sql.ToString().Replace("from", "");
        select_sql = select_sql.Trim();
        string[] sz = new string[1000];
        sz = select_sql.Split(',');
        return sz[dijige];
    }
    /// <summary>
    /// 读取地址栏中的编号，只保留数字和逗号
    /// </summary>
    private string query_id(string key)
    {
        // Strips everything except digits and commas, so "5,8x" becomes "5,8". A missing key
        // returns null, which adds nothing when concatenated into a SQL string.
        string value = Request.QueryString[key];
        if (value == null)
        {
            return null;
        }
        return Regex.Replace(value, "[^0-9,]", "");
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The form is rebuilt here on every request, postbacks included. Dynamically added
            // controls get their posted values in the post-data pass that runs after Load, which
            // overrides the defaults set by set_kj and set_kj_edit before Button1_Click1 reads
            // them.
            type = Request.QueryString["type"].ToString();
        }
        catch { }
        //创建添加表格
        if (type == "edit")
        {
            Model_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + " order by u9,id");
            // The record to edit is read from the table named by u1 of the Model row. Rows[0] and
            // the column lookup below require that the record exists and that every Field u1 is a
            // column of that table.
            DataTable api_edit = my_c.GetTable("select * from " + my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")) + " where id=" + query_id("id") + "");
            //循环


            for (int i = 0; i < Model_dt.Rows.Count; i++)
            {
                // One row per field with two cells: the label from u2 (CSS class tRight), and the
                // control built by set_kj_edit from u6, u1, u8, the stored value and u3.
                int h1 = 1;
                int h2 = 2;
                {
                    for (int h = 0; h < h1; h++)
                    {
                        TableRow tr1 = new TableRow();
                        for (int l = 0; l < h2; l++)
                        {
                            TableCell td1 = new TableCell();
                            if (l == 0)
                            {
                                td1.Controls.Add(new LiteralControl(Model_dt.Rows[i]["u2"].ToString()));
                                td1.CssClass = "tRight";
                            }
                            else
                            {
                                if (l == 1)
                                {
                                    set_kj_edit(td1, Model_dt.Rows[i]["u6"].ToString(), Model_dt.Rows[i]["u1"].ToString(), Model_dt.Rows[i]["u8"].ToString(), api_edit.Rows[0][Model_dt.Rows[i]["u1"].ToString()].ToString(), Model_dt.Rows[i]["u3"].ToString());

                                }
                            }
                            tr1.Cells.Add(td1);
                        }
                        //循环列
                        Table1.Rows.Add(tr1);
                    }
                }
            }
            //-------
        }
        else
        {
            if (type == "del")
            {
                // Looks up the content table by u1 of the Model row, then loads every record in
                // the comma-separated id list.
                string tab = my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id"));
                DataTable api_del = my_c.GetTable("select * from " + tab + " where id in (" + query_id("id") + ")");
                for (int u = 0; u < api_del.Rows.Count; u++)
                {
                    //删除内容中的图片
                    DataTable field_dt = my_c.GetTable("select u6,u1 from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + "");
                    // The Field rows are read again for every deleted record. For each field,
                    // files referenced by the record are removed according to u6: editor content
                    // images, thumbnail and file paths, and group images.
                    for (int u1 = 0; u1 < field_dt.Rows.Count; u1++)
                    {
                        if (field_dt.Rows[u1]["u6"].ToString() == "编辑器")
                        {
                            my_b.del_article_pic(api_del.Rows[u][field_dt.Rows[u1]["u1"].ToString()].ToString());
                        }
                        if (field_dt.Rows[u1]["u6"].ToString() == "缩略图")
                        {
                            my_b.del_pic(api_del.Rows[u][field_dt.Rows[u1]["u1"].ToString()].ToString());
                        }

                        if (field_dt.Rows[u1]["u6"].ToString() == "文件框")
                        {
                            my_b.del_pic(api_del.Rows[u][field_dt.Rows[u1]["u1"].ToString()].ToString());
                        }
                        if (field_dt.Rows[u1]["u6"].ToString() == "组图")
                        {
                            my_b.del_zutu(api_del.Rows[u][field_dt.Rows[u1]["u1"].ToString()].ToString());
                        }
                    }
                    //删除文章---
                    my_b.del_pic(api_del.Rows[u]["Filepath"].ToString() + api_del.Rows[u]["id"].ToString() + ".html");
                    // After its files and its static page (Filepath + id + ".html") are removed,
                    // the record is deleted by its own id, one record at a time.
                    my_c.genxin("delete from " + tab + " where id=" + api_del.Rows[u]["id"].ToString() + "");
                }

                Response.Redirect("err.aspx?err=删除信息成功！马上跳转到信息列表页面！&errurl=" + my_b.tihuan("product_table.aspx?classid=" + Request.QueryString["classid"].ToString() + "&Model_id=" + Request.QueryString["Model_id"].ToString() + "", "&", "fzw123") + "");
            }
            else
            {
                // Add mode builds the same two-cell rows as edit mode, but through set_kj, so the
                // controls carry configured defaults instead of stored values.
                Model_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + " order by u9,id");
                //循环

                for (int i = 0; i < Model_dt.Rows.Count; i++)
                {
                    int h1 = 1;
                    int h2 = 2;
                    {
                        for (int h = 0; h < h1; h++)
                        {
                            TableRow tr1 = new TableRow();
                            for (int l = 0; l < h2; l++)
                            {
                                TableCell td1 = new TableCell();
                                if (l == 0)
                                {
                                    td1.Controls.Add(new LiteralControl(Model_dt.Rows[i]["u2"].ToString()));
                                    td1.CssClass = "tRight";
                                }
                                else
                                {
                                    if (l == 1)
                                    {
                                        set_kj(td1, Model_dt.Rows[i]["u6"].ToString(), Model_dt.Rows[i]["u1"].ToString(), Model_dt.Rows[i]["u8"].ToString(), Model_dt.Rows[i]["u3"].ToString());

                                    }
                                }
                                tr1.Cells.Add(td1);
                            }
                            //循环列
                            Table1.Rows.Add(tr1);
                        }
                    }
                }
                //-------
            }
        }
        //提取缩略图
        Button temp_button = (Button)form1.FindControl("tqtp");
        // When no 缩略图 field rendered the tqtp button, FindControl returns null and the += throws;
        // the catch leaves the page without that handler. The tqlable button below is handled the
        // same way.
        try
        {
            temp_button.Command += new CommandEventHandler(On_Button);
        }
        catch { }

        temp_button = (Button)form1.FindControl("tqlable");
        try
        {
            temp_button.Command += new CommandEventHandler(On_lable);
        }
        catch { }
        //--
    }
    protected void On_lable(object sender, CommandEventArgs e)
    {
        // Reloads the Field rows and takes the text of the 编辑器 fields. When there are several, the
        // last one in u9/id order wins. Empty content leaves the tag boxes untouched; otherwise
        // every 标签 box is overwritten with my_b.get_Keywords of that text.
        Model_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + " order by u9,id");
        string article_content = "";
        for (int i = 0; i < Model_dt.Rows.Count; i++)
        {
            if (Model_dt.Rows[i]["u6"].ToString() == "编辑器")
            {
                TextBox temp_edit1 = (TextBox)form1.FindControl(Model_dt.Rows[i]["u1"].ToString());
                article_content = my_b.c_string(temp_edit1.Text.ToString());
            }
        }
        if (article_content != "")
        {

            for (int i = 0; i < Model_dt.Rows.Count; i++)
            {
                if (Model_dt.Rows[i]["u6"].ToString() == "标签")
                {
                    TextBox temp_edit1 = (TextBox)form1.FindControl(Model_dt.Rows[i]["u1"].ToString());
                    temp_edit1.Text = my_b.get_Keywords(article_content);
                }
            }
        }
    }
    protected void On_Button(object sender, CommandEventArgs e)
    {
        // Same content lookup as On_lable. Every 缩略图 box then receives the first image found in
        // the content by my_b.get_images(…, 1).
        Model_dt = my_c.GetTable("select * from " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "Field where Model_id=" + query_id("Model_id") + " order by u9,id");
        string article_content = "";
        for (int i = 0; i < Model_dt.Rows.Count; i++)
        {
            if (Model_dt.Rows[i]["u6"].ToString() == "编辑器")
            {
                TextBox temp_edit1 = (TextBox)form1.FindControl(Model_dt.Rows[i]["u1"].ToString());
                article_content = my_b.c_string(temp_edit1.Text.ToString());
            }
        }
        if (article_content != "")
        {

            for (int i = 0; i < Model_dt.Rows.Count; i++)
            {
                if (Model_dt.Rows[i]["u6"].ToString() == "缩略图")
                {
                    TextBox temp_edit1 = (TextBox)form1.FindControl(Model_dt.Rows[i]["u1"].ToString());
                    temp_edit1.Text = my_b.get_images(article_content, 1);
                }
            }
        }



    }
    protected void Button1_Click1(object sender, EventArgs e)
    {
        try
        {
            type = Request.QueryString["type"].ToString();
        }
        catch { }
        if (type == "edit")
        {
            //生成sql
            string sql = "update " + my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")) + " set ";
            // Builds "update <table> set col=value,..." in Model_dt order. Each get_kj call may
            // append to sql_canshu, so the @pN placeholders line up with the parameter array
            // passed to genxin. The where clause uses the digits-and-commas id from the query
            // string.
            for (int o = 0; o < Model_dt.Rows.Count; o++)
            {
                if (o == 0)
                {
                    sql = sql + "" + Model_dt.Rows[o]["u1"].ToString() + "=" + get_kj(Table1, Model_dt.Rows[o]["u6"].ToString(), Model_dt.Rows[o]["u1"].ToString()) + "";
                }
                else
                {
                    sql = sql + "," + Model_dt.Rows[o]["u1"].ToString() + "=" + get_kj(Table1, Model_dt.Rows[o]["u6"].ToString(), Model_dt.Rows[o]["u1"].ToString()) + "";
                }
            }
            sql = sql + " where id=" + query_id("id") + "";


            // filepath is read from the record before the update runs. It is used as both path
            // arguments of set_html, so the static page is regenerated in the record's existing
            // folder.
            string file_path1 = my_c.GetTable("select filepath from " + my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")) + " where id=" + query_id("id") + "").Rows[0]["filepath"].ToString();


            //执行
            my_c.genxin(sql, sql_canshu.ToArray());
            // The static page is generated after the update has been executed, using the record
            // id, the classid list from the query, and the content table's name.
            set_html(query_id("id"), file_path1, query_id("classid"), my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")), file_path1);
            Response.Redirect("err.aspx?err=修改信息成功！马上跳转到信息列表页面！&errurl=" + my_b.tihuan("product_table.aspx?classid=" + Request.QueryString["classid"].ToString() + "&Model_id=" + Request.QueryString["Model_id"].ToString() + "", "&", "fzw123") + "");
        }
        else
        {
            //生成sql语句
            string sql = "insert into " + my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")) + " ";
            // On insert, the column list and the value list both walk Model_dt in the same order.
            // Filepath is always appended as the extra column, and classid too when no field
            // rendered a control with ID classid.
            string file_path = "";
            //分类不为空
            if (form1.FindControl("classid") != null)
            {

                // When a field with ID classid exists, the category comes from that dropdown
                // through get_kj and is not appended again. The classid query value is still used
                // for the folder lookup below.
                DropDownList classid_list = (DropDownList)form1.FindControl("classid");
                string cd = classid_list.SelectedValue;
                sql = sql + "(";
                for (int o = 0; o < Model_dt.Rows.Count; o++)
                {
                    if (o == 0)
                    {
                        sql = sql + "" + Model_dt.Rows[o]["u1"].ToString() + "";
                    }
                    else
                    {
                        sql = sql + "," + Model_dt.Rows[o]["u1"].ToString() + "";
                    }
                }



                // The column list ends with Filepath, and the value list ends with the computed
                // folder path as a quoted literal.
                sql = sql + ",Filepath) values (";
                for (int o = 0; o < Model_dt.Rows.Count; o++)
                {
                    if (o == 0)
                    {
                        sql = sql + "" + get_kj(Table1, Model_dt.Rows[o]["u6"].ToString(), Model_dt.Rows[o]["u1"].ToString()) + "";
                    }
                    else
                    {
                        sql = sql + "," + get_kj(Table1, Model_dt.Rows[o]["u6"].ToString(), Model_dt.Rows[o]["u1"].ToString()) + "";
                    }
                }
                DateTime add_time = DateTime.Now;
                // The folder is the sort row's u7 followed by year, month and day with no zero
                // padding, then "/". Month 3 and day 5 append "35" after the year.
                file_path = my_b.get_value("u7", ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort", "where id=" + query_id("classid") + "") + add_time.Year.ToString() + "" + add_time.Month.ToString() + "" + add_time.Day.ToString() + "/";
                sql = sql + ",'" + file_path + "')";
                my_c.genxin(sql, sql_canshu.ToArray());
            }
            else
            {
                //分类为空
                sql = sql + "(";
                // Without a category field, the query's classid, digits and commas only, is added
                // as the last inserted value after Filepath.
                for (int o = 0; o < Model_dt.Rows.Count; o++)
                {
                    if (o == 0)
                    {
                        sql = sql + "" + Model_dt.Rows[o]["u1"].ToString() + "";
                    }
                    else
                    {
                        sql = sql + "," + Model_dt.Rows[o]["u1"].ToString() + "";
                    }
                }



                sql = sql + ",Filepath,classid) values (";
                for (int o = 0; o < Model_dt.Rows.Count; o++)
                {
                    if (o == 0)
                    {
                        sql = sql + "" + get_kj(Table1, Model_dt.Rows[o]["u6"].ToString(), Model_dt.Rows[o]["u1"].ToString()) + "";
                    }
                    else
                    {
                        sql = sql + "," + get_kj(Table1, Model_dt.Rows[o]["u6"].ToString(), Model_dt.Rows[o]["u1"].ToString()) + "";
                    }
                }
                DateTime add_time = DateTime.Now;
                file_path = my_b.get_value("u7", ConfigurationSettings.AppSettings["Prefix"].ToString() + "sort", "where id=" + query_id("classid") + "") + add_time.Year.ToString() + "" + add_time.Month.ToString() + "" + add_time.Day.ToString() + "/";
                sql = sql + ",'" + file_path + "'," + query_id("classid") + ")";
                my_c.genxin(sql, sql_canshu.ToArray());
            }

            // The new record's id is taken as max(id) from the content table right after the
            // insert and is used to generate its static page.
            string id_max = my_c.GetTable("select max(id) as id from " + my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id"))).Rows[0]["id"].ToString();
            set_html(id_max, file_path, query_id("classid"), my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")), file_path);
            //----审核事件---
            try
            {
                // Writes a review entry to the system table with the admin_id cookie,
                // "table{fenge}id{fenge}Model_id" and the client address as @p0 to @p2, plus the
                // fixed label '文章审核'. Any failure here is ignored, and the redirect still runs.
                String first_id = my_c.GetTable("select top 1 id from " + my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")) + " order by id desc").Rows[0]["id"].ToString();
                string zhisushi = my_b.get_value("u1", ConfigurationSettings.AppSettings["Prefix"].ToString() + "Model", "where id=" + query_id("Model_id")) + "{fenge}" + first_id + "{fenge}" + query_id("Model_id") + "";
                my_c.genxin("insert into " + ConfigurationSettings.AppSettings["Prefix"].ToString() + "system (u1,u2,u3,u4) values(@p0,@p1,@p2,'文章审核')", my_b.k_cookie("admin_id"), zhisushi, Request.UserHostAddress.ToString());
            }
            catch { }
            //---------
            Response.Redirect("err.aspx?err=增加信息成功！马上跳转到信息列表页面！&errurl=" + my_b.tihuan("product_table.aspx?classid=" + Request.QueryString["classid"].ToString() + "&Model_id=" + Request.QueryString["Model_id"].ToString() + "", "&", "fzw123") + "");
        }
    }
    //------------



}
