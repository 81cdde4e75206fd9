/*
 * Tests the admin editor product_table_add.aspx (add, edit, delete and the extract buttons for the
 * sl_xinwen records of model 1) and the certification review page, using the shared InstalledSite.
 * Each test seeds rows with site.Exec and drives pages with Get or PostBack, sending the Admin
 * cookie. It then checks the redirect Location, the returned HTML, rows read back through Scalar,
 * and files under site.Dir. Records are found by a random bianhao number, so tests that share one
 * database never read each other's rows. Form creates the text's first picture with ffmpeg before
 * anything posts it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Admin content editor and certification review.
[Collection("site")]
public class AdminTests
{
    /// <summary>
    /// Add opens the editor for model 1 in class 1. Admin is the cookie sent as the logged-in
    /// administrator; without it the editor redirects to the login page, as the last editor test
    /// shows.
    /// </summary>
    const string Add = "/admin/product_table_add.aspx?Model_id=1&classid=1", Admin = "admin_id=admin";
    readonly InstalledSite site;
    public AdminTests(InstalledSite site) => this.site = site;

    // The editor's form as a browser fills it; the first picture of the text is a local file.
    Dictionary<string, string> Form(string number, string picture)
    {
        // The picture has to exist on disk before the post, because the site makes a thumbnail
        // from it. The post test reads /upfile/ad1_s.png, which comes from this 64x48 red frame.
        site.Ffmpeg("color=red:s=64x48 -frames:v 1", picture);
        // tupian and biaoqian are left empty on purpose: the post test expects the site to fill
        // them from neirong, with the thumbnail /upfile/ad1_s.png and the tags 学习,课程. shuxing$0
        // and shuxing$2 tick two boxes of one checkbox list, and mima is stored as an MD5 hash.
        return new Dictionary<string, string>
        {
            ["biaoti"] = "标题" + number, ["fzw_yanse"] = "#ff0000", ["fzw_jiacu"] = "on", ["zuozhe"] = "王", ["zhaiyao"] = "摘要", ["laiyuan"] = "原创",
            ["xingshi"] = "视频", ["shuxing$0"] = "热门", ["shuxing$2"] = "推荐", ["neirong"] = "<p>学习 学习 课程</p><img src=\"" + picture + "\">", ["tu3"] = "on",
            ["tupian"] = "", ["biaoqian"] = "", ["mima"] = "secret", ["bianhao"] = number, ["shijian"] = "2026-12-01 08:00:00", ["Button1"] = "提交",
        };
    }

    /// <summary>
    /// Posts a fresh form and returns the new record's id, looked up by its random number. If the
    /// insert failed, Scalar finds no row and the id is "". The response is handed back through
    /// answer.
    /// </summary>
    string Insert(string picture, out Site.Answer answer)
    {
        // "N" formats the Guid as 32 hex digits; the first 12 keep each number distinct across all
        // tests sharing the database.
        string number = Guid.NewGuid().ToString("N")[..12];
        answer = site.PostBack(Add, Form(number, picture), Admin);
        return site.Scalar("select id from sl_xinwen where bianhao=@p0", number);
    }

    /// <summary>
    /// TrimStart is needed because Path.Combine returns the second argument alone when it is
    /// rooted, which would escape site.Dir.
    /// </summary>
    string File(string sitePath) => Path.Combine(site.Dir, sitePath.TrimStart('/'));

    [Fact]
    public void FormShowsAControlForEachFieldInOrder()
    {
        string html = site.Get(Add, Admin).Body;
        // The labels come from tRight cells in document order, so one joined string checks both
        // which rows exist and their order.
        Assert.Equal("标题 作者 摘要 来源 形式 属性 内容 标签 缩略图 阅读密码 编号 发布时间", string.Join(" ", Regex.Matches(html, "<td class=\"tRight\">([^<]*)</td>").Select(m => m.Groups[1].Value)));
        // Each fragment pins a control's kind as well as its name, for example the two-row
        // textareas and the password input. tqlable and tqtp are the extract buttons pressed in
        // the extraction test.
        foreach (string control in new[] { "name=\"fzw_yanse\"", "rows=\"2\" name=\"zhaiyao\"", "<select name=\"laiyuan\"", "type=\"radio\" name=\"xingshi\"", "type=\"checkbox\" name=\"shuxing$2\"",
            "name=\"tu3\"", "rows=\"2\" name=\"neirong\"", "name=\"tqlable\"", "name=\"tqtp\"", "type=\"password\" name=\"mima\"", "name=\"bianhao\"", "name=\"shijian\"" })
        {
            Assert.Contains(control, html);
        }
    }

    [Fact]
    public void PostingTheFormAddsTheRecordAndItsStaticPage()
    {
        // remote points back at this site's own port, so it is an image that can be fetched; port
        // 1 on the second image makes that one unreachable.
        string number = Guid.NewGuid().ToString("N")[..12], remote = "http://127.0.0.1:" + site.HttpPort + "/upfile/ad1.png";
        Dictionary<string, string> form = Form(number, "/upfile/ad1.png");
        // The checks below expect the reachable remote image to be replaced by a local copy, while
        // the unreachable tag is kept unchanged in the text.
        form["neirong"] += "<img src=\"" + remote + "\"><img src=\"http://127.0.0.1:1/none.png\">";
        form["tu1"] = "on";
        // The cookie carries %27, and the sl_system check expects u1 to read o'neil, so the name
        // is decoded and a quote in it is stored intact.
        Site.Answer answer = site.PostBack(Add, form, "admin_id=o%27neil");
        Assert.Contains("err.aspx?err=增加信息成功！", answer.Location);
        string id = site.Scalar("select id from sl_xinwen where bianhao=@p0", number), text = site.Scalar("select neirong from sl_xinwen where id=@p0", id);
        // Only the downloaded copy has a digits-only name under /upfile, so this picks it rather
        // than /upfile/ad1.png.
        string copy = Regex.Match(text, "<img src=\"(/upfile/\\d+\\.png)\">").Groups[1].Value;
        Assert.Equal(System.IO.File.ReadAllBytes(File("/upfile/ad1.png")), System.IO.File.ReadAllBytes(File(copy)));
        Assert.DoesNotContain(remote, text);
        Assert.Contains("<img src=\"http://127.0.0.1:1/none.png\">", text);
        // Lowercase hex MD5 of the UTF-8 bytes of the posted mima.
        string md5 = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("secret")));
        // With the yyyyMd pattern the month and the day have no leading zeros, and the folder is
        // named after today.
        string path = "/html/xinwen/" + DateTime.Now.ToString("yyyyMd") + "/";
        // Scalar joins the columns with commas, so the tag list's own comma shows up inline. The
        // string reads as laiyuan, xingshi, then shuxing with the two ticked boxes joined by its
        // separator, then the tags 学习,课程, tupian, the password hash, classid 1 and Filepath.
        Assert.Equal("原创,视频,热门$我是分隔符$推荐,学习,课程,/upfile/ad1_s.png," + md5 + ",1," + path,
            site.Scalar("select laiyuan,xingshi,shuxing,biaoqian,tupian,mima,classid,Filepath from sl_xinwen where id=@p0", id));
        // The chosen colour and the ticked bold box end up as markers appended to the title.
        Assert.EndsWith("{color:#ff0000}{b:yes}", site.Scalar("select biaoti from sl_xinwen where id=@p0", id));
        Assert.Equal("1", site.Scalar("select count(*) from sl_bianhao where bianhao=(select bianhao from sl_xinwen where id=@p0)", id));
        // The LIKE pattern finds the review message by the record id between {fenge} markers. u2
        // holds the table, the id and the class.
        Assert.Equal("o'neil,sl_xinwen{fenge}" + id + "{fenge}1", site.Scalar("select u1,u2 from sl_system where u4='文章审核' and u2 like @p0", "%{fenge}" + id + "{fenge}%"));
        // The static page is written at Filepath followed by the id and .html.
        Assert.Contains("<p>学习 学习 课程</p>", System.IO.File.ReadAllText(File(path + id + ".html")));
        byte[] png = System.IO.File.ReadAllBytes(File("/upfile/ad1_s.png"));
        // A PNG stores its width as a big-endian number in bytes 16–19 and its height in bytes
        // 20–23. Reading the two low bytes of each is enough for sizes below 65536, and 120x90 is
        // the expected thumbnail of the 64x48 frame.
        Assert.Equal((120, 90), (png[19] | png[18] << 8, png[23] | png[22] << 8));
    }

    [Fact]
    public void RepeatedNumberIsRefused()
    {
        Dictionary<string, string> form = Form("dup" + Guid.NewGuid().ToString("N")[..8], "/upfile/ad2.png");
        site.PostBack(Add, form, Admin);
        // The same form is posted a second time with the same bianhao. It must be refused, and
        // only one row may remain.
        Assert.Contains("会员卡号或编号重复", site.PostBack(Add, form, Admin).Location);
        Assert.Equal("1", site.Scalar("select count(*) from sl_xinwen where bianhao=@p0", form["bianhao"]));
    }

    [Fact]
    public void EditShowsAndUpdatesTheRecordKeepingAnEmptyPassword()
    {
        string id = Insert("/upfile/ad3.png", out _);
        // before holds mima and bianhao joined by a comma; the hex hash contains no comma, so
        // Split(',')[1] is the bianhao.
        string edit = "/admin/product_table_add.aspx?Model_id=1&classid=1&type=edit&id=" + id, before = site.Scalar("select mima,bianhao from sl_xinwen where id=@p0", id);
        Assert.Contains("value=\"王\" name=\"zuozhe\"", site.Get(edit, Admin).Body);
        // mima is posted empty, and the check below expects the stored hash to stay unchanged,
        // since before still ends the expected row.
        Site.Answer answer = site.PostBack(edit, new Dictionary<string, string> { ["biaoti"] = "新标题", ["fzw_yanse"] = "", ["zuozhe"] = "李", ["laiyuan"] = "转载", ["xingshi"] = "视频",
            ["neirong"] = "<p>新内容</p>", ["tupian"] = "/upfile/ad3_s.png", ["biaoqian"] = "标签", ["mima"] = "", ["bianhao"] = before.Split(',')[1], ["shijian"] = "2026-12-02", ["Button1"] = "提交" }, Admin);
        Assert.Contains("err.aspx?err=修改信息成功！", answer.Location);
        Assert.Equal("新标题,李,转载,<p>新内容</p>," + before, site.Scalar("select biaoti,zuozhe,laiyuan,neirong,mima,bianhao from sl_xinwen where id=@p0", id));
    }

    [Fact]
    public void DeleteRemovesRecordsPicturesAndPages()
    {
        // The delete link takes several ids separated by commas, so one request removes both
        // records.
        string a = Insert("/upfile/ad4.png", out _), b = Insert("/upfile/ad5.png", out _);
        string page = site.Scalar("select Filepath from sl_xinwen where id=@p0", a) + a + ".html";
        Assert.True(System.IO.File.Exists(File(page)));
        Assert.Contains("err.aspx?err=删除信息成功！", site.Get("/admin/product_table_add.aspx?Model_id=1&classid=1&type=del&id=" + a + "," + b, Admin).Location);
        // Scalar joins no rows into "", so an empty result means both records are gone.
        Assert.Equal("", site.Scalar("select id from sl_xinwen where id in (" + a + "," + b + ")"));
        // The file name is passed as the assertion message, so a failure says which page, picture
        // or thumbnail survived.
        foreach (string file in new[] { page, "/upfile/ad4.png", "/upfile/ad4_s.png", "/upfile/ad5.png", "/upfile/ad5_s.png" }) Assert.False(System.IO.File.Exists(File(file)), file);
    }

    [Fact]
    public void ButtonsExtractThumbnailAndTagsFromTheText()
    {
        // There is no Button1, so only the extract button named by tqtp counts as pressed. It
        // fills tupian with the first image's src, even though that src is quoted with single
        // quotes.
        var form = new Dictionary<string, string> { ["neirong"] = "<p>课程 课程 学习 视频</p><img src='/a/first.png'><img src='/a/second.png'>", ["tupian"] = "", ["biaoqian"] = "", ["tqtp"] = "提取图片" };
        Assert.Contains("value=\"/a/first.png\" name=\"tupian\"", site.PostBack(Add, form, Admin).Body);
        // tqtp is removed so that only the tags button is pressed. For 课程 课程 学习 视频 the expected
        // tags are each word once, in the order they first appear.
        form.Remove("tqtp");
        form["tqlable"] = "提取标签";
        Assert.Contains("value=\"课程,学习,视频\" name=\"biaoqian\"", site.PostBack(Add, form, Admin).Body);
    }

    [Fact]
    public void WithoutAdminCookieTheEditorRedirectsAndDeletesNothing()
    {
        string id = Insert("/upfile/ad6.png", out _);
        Assert.Equal("/admin/login.aspx", site.Get(Add).Location);
        // The delete link without a cookie must redirect as well, and the check after it shows the
        // record still exists.
        Assert.Equal("/admin/login.aspx", site.Get("/admin/product_table_add.aspx?Model_id=1&classid=1&type=del&id=" + id).Location);
        Assert.Equal(id, site.Scalar("select id from sl_xinwen where id=@p0", id));
    }

    // A model of its own: two list boxes, two multi-select dropdowns, checkbox options that hold one another, a link and a price.
    [Fact]
    public void ControlsOfOneTypeKeepTheirOwnOptionsAndValues()
    {
        // A separate table and a new sl_Model row make a model of its own; its id is the largest
        // one in sl_Model.
        site.Exec("create table sl_ceshi (id int identity(1,1) primary key, classid int, Filepath nvarchar(255), liebiao1 nvarchar(50), xiala1 nvarchar(50), xiala2 nvarchar(50), liebiao2 nvarchar(50), xuanxiang nvarchar(50), lianjie nvarchar(50), jiage money)");
        site.Exec("insert into sl_Model (u1) values('sl_ceshi')");
        string model = site.Scalar("select max(id) from sl_Model"), add = "/admin/product_table_add.aspx?classid=1&Model_id=" + model;
        // u6 gives each field its option source. The two list boxes have none, the dropdowns point
        // at the sl_Parameter classid 301 or 302, and the checkbox group lists 推荐|首页推荐, where one
        // option's text contains the other's.
        foreach (var (name, type, value) in new[] { ("liebiao1", "列表框", ""), ("xiala1", "多选下拉框", "301"), ("xiala2", "多选下拉框", "302"), ("liebiao2", "列表框", ""), ("xuanxiang", "多选按钮组", "推荐|首页推荐"), ("lianjie", "链接", "link.aspx"), ("jiage", "货币", "") })
        {
            // @p1 appears twice, so the same name fills both u1 and u2.
            site.Exec("insert into sl_Field (Model_id,u1,u2,u3,u6,u8,u9) values(@p0,@p1,@p1,'',@p2,@p3,0)", model, name, type, value);
        }
        // The test expects both empty-source list boxes to list the classid 209 rows, while 301
        // and 302 each feed one dropdown.
        foreach (var (classid, name) in new[] { (209, "一年级"), (209, "二年级"), (301, "北京"), (302, "数学") })
        {
            site.Exec("insert into sl_Parameter (classid,u1,u3) values(@p0,@p1,0)", classid, name);
        }
        // One column per row, joined by |, so Split gives the two ids in insert order.
        string[] grade = site.Scalar("select id from sl_Parameter where classid=209 order by id").Split('|');
        string html = site.Get(add, Admin).Body;
        foreach (string list in new[] { "liebiao1", "liebiao2" }) Assert.Matches("name=\"" + list + "\"[^>]*>\\s*<option value=\"" + grade[0] + "\">一年级</option>\\s*<option value=\"" + grade[1] + "\">二年级</option>\\s*</select>", html);
        // The hidden list of xiala2 carries only 数学 of classid 302, in the form {k:id,v:'…'} with
        // the quotes HTML-encoded.
        Assert.Matches("value=\"\\{k:\\d+,v:&#39;数学&#39;\\}\" name=\"xiala2_list\"", html);
        // lianjie is posted as the two grade ids, is stored raw, and the edit page shows it as the
        // names 一年级,二年级.
        site.PostBack(add, new Dictionary<string, string> { ["liebiao1"] = grade[0], ["xiala1"] = "x1", ["xiala2"] = "x2", ["liebiao2"] = grade[1], ["xuanxiang$0"] = "首页推荐", ["lianjie"] = grade[0] + "," + grade[1], ["jiage"] = "12.5", ["Button1"] = "提交" }, Admin);
        string id = site.Scalar("select max(id) from sl_ceshi");
        Assert.Equal(grade[0] + ",x1,x2," + grade[1] + ",首页推荐," + grade[0] + "," + grade[1] + ",12.5", site.Scalar("select liebiao1,xiala1,xiala2,liebiao2,xuanxiang,lianjie,jiage from sl_ceshi where id=@p0", id));
        html = site.Get(add + "&type=edit&id=" + id, Admin).Body;
        // Only the saved 首页推荐 is checked, although 推荐 is part of its text; the expected list also
        // fixes the order of the two inputs.
        Assert.Equal(new[] { "checked=\"checked\" value=\"首页推荐\"", "value=\"推荐\"" }, Regex.Matches(html, "name=\"xuanxiang\\$\\d\" ([^/]*) />").Select(m => m.Groups[1].Value));
        Assert.Contains("value=\"一年级,二年级\" name=\"lianjie_\"", html);
    }

    /// <summary>
    /// Adds an unreviewed student and their certification row, with markup in the name, and returns
    /// the review URL for the newest sl_renzheng id.
    /// </summary>
    string Certification(string user)
    {
        site.Exec("insert into sl_user (yonghuming,shenhe,leixing) values(@p0,'未审核','学生')", user);
        site.Exec("insert into sl_renzheng (yonghuming,xingming,zhengshu,zhaopian,jianjie) values(@p0,'张<b>','/upfile/z.pdf','/upfile/z.jpg','简介')", user);
        return "/admin/show_auto_table.aspx?Model_id=2&id=" + site.Scalar("select max(id) from sl_renzheng");
    }

    [Fact]
    public void CertificationRecordShowsEachFieldWithItsLabel()
    {
        string html = site.Get(Certification("rz0"), Admin).Body;
        // The first seven cells are compared: the name must appear HTML-encoded, and the
        // certificate is shown as its path followed by a download link.
        Assert.Equal(new[] { "用户名", "rz0", "姓名", "张&lt;b&gt;", "教师资格证", "/upfile/z.pdf&nbsp;&nbsp;<a href='/upfile/z.pdf' target='_blank'>下载文件</a>", "照片" },
            Regex.Matches(html, "<td[^>]*>(.*?)</td>").Select(m => m.Groups[1].Value).Take(7));
        Assert.Contains("src='/upfile/z.jpg' height='160px'", html);
    }

    [Fact]
    public void ApprovalMakesTheUserAReviewedTeacherAndRejectionDoesNot()
    {
        string yes = Certification("rz1"), no = Certification("rz2");
        // __EVENTTARGET names the LinkButton the postback fires: LinkButton1 approves and
        // LinkButton2 rejects, with TextBox1 as the note.
        site.PostBack(yes, new Dictionary<string, string> { ["__EVENTTARGET"] = "LinkButton1", ["TextBox1"] = "材料齐全" }, Admin);
        site.PostBack(no, new Dictionary<string, string> { ["__EVENTTARGET"] = "LinkButton2", ["TextBox1"] = "缺证书" }, Admin);
        // Ordering by yonghuming puts rz1 first, so the approved row comes before the rejected
        // one.
        Assert.Equal("已通过,材料齐全|未通过,缺证书", site.Scalar("select renzhengzhuangtai,shenheshuoming from sl_renzheng where yonghuming in ('rz1','rz2') order by yonghuming"));
        Assert.Equal("通过,老师|未审核,学生", site.Scalar("select shenhe,leixing from sl_user where yonghuming in ('rz1','rz2') order by yonghuming"));
    }
}
