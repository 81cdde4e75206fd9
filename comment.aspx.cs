using System;
using web.App_Code;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;

public partial class Comment : System.Web.UI.Page
{
    my_conn my_c = new my_conn();
    /// <summary>
    /// 页面事件代码
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            string videoUrl = Request.QueryString["fileurl"].ToString();
            // Takes the extension from the last dot, so "/upfile/a.mp4" gives ".mp4" and
            // "/upfile/a.jpg"; a URL with no dot throws here.
            string extname = videoUrl.Substring(videoUrl.LastIndexOf("."));
            string jpgUrl = videoUrl.Replace(extname, ".jpg");
            //只处理上传目录中的视频，截图也存在那里
            string upfile = Server.MapPath("~/upfile/");
            // GetFullPath resolves "..", so both files must sit inside the upload folder.
            if (!System.IO.Path.GetFullPath(Server.MapPath(videoUrl)).StartsWith(upfile) || !System.IO.Path.GetFullPath(Server.MapPath(jpgUrl)).StartsWith(upfile))
            {
                Response.Write("err");
                return;
            }
            // The snapshot is written beside the video, then its URL is returned.
            operateMethod.catchImg(Server.MapPath(videoUrl), Server.MapPath(jpgUrl));
            Response.Write(jpgUrl); 
        }
    }    
   
}
