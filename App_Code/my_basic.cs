/*
 * Helpers shared by the pages: cookies, SQL helpers over my_conn, unique names from bianhao, and
 * image work that finds img tags with one regex, then resizes, downloads or deletes the files they
 * name. Members that use hc need a live request, for Server.MapPath and the current cookies.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// 公共方法：cookie、字符串、订单短信、编号、图片和上传
/// </summary>
public class my_basic
{
    static int xuhao = 0;
    /// <summary>
    /// Captures each img tag's src value up to a quote, space or '&gt;': for &lt;img class="a"
    /// src='/upfile/x.jpg'&gt; group 1 is /upfile/x.jpg.
    /// </summary>
    static readonly Regex img_reg = new Regex("<img[^>]*?src\\s*=\\s*[\"']*([^\"'\\s>]+)", RegexOptions.IgnoreCase);

    HttpContext hc { get { return HttpContext.Current; } }

    //读取cookie，没有时抛出异常
    public string k_cookie(string name)
    {
        return HttpUtility.UrlDecode(hc.Request.Cookies[name].Value);
    }

    //写cookie
    public void c_cookie(string value, string name)
    {
        HttpCookie cookie = new HttpCookie(name, HttpUtility.UrlEncode(value));
        cookie.Path = "/";
        hc.Response.Cookies.Add(cookie);
    }

    //sql字符串
    public string c_string(string s)
    {
        return s.Replace("'", "''");
    }

    //替换
    public string tihuan(string s, string a, string b)
    {
        return s.Replace(a, b);
    }

    //游客记录ip
    public void user_sta(string name)
    {
        // Checks the cookie called name but writes user_ip, so the address is written again on
        // every call until a cookie called name exists.
        if (hc.Request.Cookies[name] == null)
        {
            c_cookie(hc.Request.UserHostAddress, "user_ip");
        }
    }

    //给订单的会员发短信
    public void post_duan(string dingdanhao, string table, string text)
    {
        my_conn my_c = new my_conn();
        DataTable dt = my_c.GetTable("select yonghuming from " + table + " where dingdanhao=@p0", dingdanhao);
        if (dt.Rows.Count > 0)
        {
            my_c.genxin("insert into sl_system (u1,u2,u3,u4) values(@p0,@p1,@p2,'短信')", dt.Rows[0]["yonghuming"].ToString(), dingdanhao, text);
        }
    }

    //编号：时间到毫秒加序号
    public string bianhao
    {
        // Local time to the millisecond plus a shared counter modulo 10000, bumped atomically so
        // that calls in the same millisecond still differ: count 10003 gives the suffix 0003.
        get { return DateTime.Now.ToString("yyyyMMddHHmmssfff") + (Interlocked.Increment(ref xuhao) % 10000).ToString("0000"); }
    }

    /// <summary>
    /// Readies url for an appended name=value: "a.aspx" gives "a.aspx?", "a.aspx?id=1" gives
    /// "a.aspx?id=1&amp;", and one already ending in ? or &amp; is returned as is.
    /// </summary>
    public string kuangjiaurl(string url)
    {
        if (url.EndsWith("?") || url.EndsWith("&"))
        {
            return url;
        }
        return url + (url.IndexOf("?") > -1 ? "&" : "?");
    }

    //编辑器上传身份
    public void Set_FreeTextBox(string who)
    {
        c_cookie(who, "FreeTextBox");
    }

    //网站模式
    public string set_mode()
    {
        return new my_conn().read_xml("/upfile/data/web_config.xml", "web_config").Rows[0]["moshi"].ToString();
    }

    public string get_value(string field, string table, string where)
    {
        // field, table and where enter the SQL text as given, so where must carry its own "where"
        // keyword or be empty; when there are no rows the result is "".
        DataTable dt = new my_conn().GetTable("select " + field + " from " + table + " " + where);
        return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
    }

    public string md5(string s)
    {
        byte[] b = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s));
        return string.Concat(b.Select(x => x.ToString("x2")));
    }

    //出现最多的五个词
    public string get_Keywords(string content)
    {
        // Tags and entities become spaces; a word is any run of two or more letters or digits, so
        // unspaced Chinese text counts as one word.
        string text = Regex.Replace(content, "<[^>]*>|&\\w+;", " ");
        var words = Regex.Matches(text, "[\\p{L}\\p{N}]{2,}").Cast<Match>().Select(m => m.Value);
        return string.Join(",", words.GroupBy(w => w).OrderByDescending(g => g.Count()).Take(5).Select(g => g.Key));
    }

    //第n张图片
    public string get_images(string content, int n)
    {
        MatchCollection mc = img_reg.Matches(content);
        return mc.Count >= n ? mc[n - 1].Groups[1].Value : "";
    }

    //缩小图片另存，返回新路径
    public string set_images(string pic, string size)
    {
        // "/upfile/a.jpg" becomes "/upfile/a_s.jpg"; a path with no dot makes Insert throw.
        string new_pic = pic.Insert(pic.LastIndexOf("."), "_s");
        suofang(pic, new_pic, size);
        return new_pic;
    }

    public string set_onepic_size(string pic, string size)
    {
        if (File.Exists(hc.Server.MapPath(pic)))
        {
            suofang(pic, pic, size);
        }
        return pic;
    }

    public string set_pic_size(string content, string size)
    {
        foreach (Match m in img_reg.Matches(content))
        {
            try { set_onepic_size(m.Groups[1].Value, size); }
            catch { }
        }
        return content;
    }

    void suofang(string pic, string new_pic, string size)
    {
        // size is "width*height", such as "200*150"; the picture is stretched to exactly that
        // size, ignoring its proportions.
        string[] wh = size.Split('*');
        Bitmap bmp;
        using (System.Drawing.Image img = System.Drawing.Image.FromFile(hc.Server.MapPath(pic)))
        {
            // The source is copied into the new bitmap and closed before saving, which lets
            // set_onepic_size overwrite the very file it read.
            bmp = new Bitmap(img, int.Parse(wh[0]), int.Parse(wh[1]));
        }
        bmp.Save(hc.Server.MapPath(new_pic));
        bmp.Dispose();
    }

    //远程图片保存到本地
    public string Download_pic(string content)
    {
        foreach (Match m in img_reg.Matches(content))
        {
            string url = m.Groups[1].Value;
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                continue;
            }
            string local = "/upfile/" + bianhao + Path.GetExtension(new Uri(url).AbsolutePath);
            try
            {
                new WebClient().DownloadFile(url, hc.Server.MapPath(local));
                content = content.Replace(url, local);
            }
            catch { }
        }
        return content;
    }

    public void del_pic(string path)
    {
        try
        {
            File.Delete(hc.Server.MapPath(path));
        }
        catch { }
    }

    public void del_article_pic(string content)
    {
        foreach (Match m in img_reg.Matches(content))
        {
            del_pic(m.Groups[1].Value);
        }
    }

    public void del_zutu(string value)
    {
        foreach (string pic in value.Split('|'))
        {
            del_pic(pic);
        }
    }

    //上传文件，返回路径；没有文件返回空，格式不对返回-1
    public string shangchuang(FileUpload upload, string ext)
    {
        if (!upload.HasFile)
        {
            return "";
        }
        // Only the upload's extension is lowercased, so ext must be given in lowercase with its
        // dot, as ".jpg".
        if (Path.GetExtension(upload.FileName).ToLower() != ext)
        {
            return "-1";
        }
        string path = "upfile/" + bianhao + ext;
        upload.SaveAs(hc.Server.MapPath("~/" + path));
        return path;
    }
}
