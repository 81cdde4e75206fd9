/*
 * Fills page templates: Single_page swaps {name} tags for site settings or query-string values,
 * and set_content writes one record's columns into a template and saves the result as a static
 * .html file.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// 模板标签替换和生成静态页面
/// </summary>
public class my_html
{
    //{标签}：先取网站设置，再取地址栏参数，其余不变
    public string Single_page(string html)
    {
        return Regex.Replace(html, "\\{(\\w+)\\}", m =>
        {
            string key = m.Groups[1].Value;
            if (ConfigurationManager.AppSettings[key] != null)
            {
                return ConfigurationManager.AppSettings[key];
            }
            if (HttpContext.Current.Request.QueryString[key] != null)
            {
                // Query values are HTML-encoded before they are inserted; settings are inserted as
                // they are.
                return HttpUtility.HtmlEncode(HttpContext.Current.Request.QueryString[key]);
            }
            return m.Value;
        });
    }

    //记录的静态页面：filepath + id + ".html"
    public void set_content(string template, string table, string id, string filepath)
    {
        DataTable dt = new my_conn().GetTable("select * from " + table + " where id=@p0", id);
        foreach (DataColumn col in dt.Columns)
        {
            // Column names match case-insensitively; $ is doubled because Regex.Replace reads $ in
            // a replacement as a group reference. Rows[0] throws when no record has that id.
            template = Regex.Replace(template, "\\{" + col.ColumnName + "\\}", dt.Rows[0][col].ToString().Replace("$", "$$"), RegexOptions.IgnoreCase);
        }
        // filepath "/html/" and id "12" give "/html/12.html"; an existing file is overwritten.
        File.WriteAllText(HttpContext.Current.Server.MapPath(filepath + id + ".html"), template, Encoding.UTF8);
    }
}
