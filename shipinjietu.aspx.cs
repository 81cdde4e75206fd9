/*
 * On first load, reads the fileurl query value, asks Qiniu to save a JPEG frame of the named video
 * beside it, and writes back that image's URL as plain text, or "err" when the file name has no
 * extension. Page_Load derives both storage keys from the URL's last segment, and jietu sets the
 * global Qiniu keys and submits one persistent operation to the pipeline.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Qiniu.Conf;
using Qiniu.Util;


public partial class shipinjietu : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();

    //截图
    public void jietu(string key,string newkey)
    {
        //设置七牛key信息
        Qiniu.Conf.Config.ACCESS_KEY = "YOUR_ACCESS_KEY";
        Qiniu.Conf.Config.SECRET_KEY = "YOUR_SECRET_KEY";


        //获取资源的原始路径，这里bucket是空间名称，key是文件名称
        string bucket = "video";
        var path = new Qiniu.RS.EntryPath(bucket, key);




        //生成获取视频截图的指令
        string fops_jietu = "vframe/jpg/offset/1/w/480/h/360/rotate/90";


        //设置转码的队列名
        var pipeline = "mediaqueue";

        //使用saveas参数对截图文件自定义命名，并保存在指定空间
        //saveas参数需要做urlsafe_base64_encode转换
        var targetBucket = "video"; 
        // The saveas target is "bucket:key", so "video:Clip.jpg" is encoded here.
        var saveEntryUri = Qiniu.Util.Base64URLSafe.Encode(targetBucket + ":" + newkey);

        var fops = new string[1];
        // The pipe chains the frame command with saveas, so the frame is stored under newkey.
        fops[0] = fops_jietu + "|saveas/" + saveEntryUri;

        var client = new Qiniu.RS.Pfop();
        var notifyURL = new Uri("http://new.sample-site.example/");
        var pfopID = client.Do(path, fops, notifyURL, pipeline, 1);

        Console.WriteLine(pfopID);
        Console.ReadLine();

    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            Response.ContentType = "text/plain";
            Response.AddHeader("X-Content-Type-Options", "nosniff");
            string path = Request.QueryString["fileurl"].ToString();

            // The storage key is the name as it stands, e.g. "Clip.MP4".
            string name = path.Substring(path.LastIndexOf("/") + 1) ;
            string extname = "";
            try
            {
                // With no dot, LastIndexOf gives -1 and Substring throws, leaving extname empty;
                // "Clip.MP4" gives ".MP4".
                extname = name.Substring(name.LastIndexOf("."));
            }
            catch
            {

            }

            //如果获取到文件格式，生成截图并返回截图路径
            if (extname != "")
            {
                 // "Clip.MP4" becomes "Clip.jpg".
                 string savename = name.Substring(0, name.LastIndexOf("."))+".jpg"; 
                 
                 jietu(name, savename);
                 // The extension is replaced in the full URL, so "a/b/Clip.MP4" becomes
                 // "a/b/Clip.jpg".
                 path = path.Substring(0, path.LastIndexOf("/") + 1) + savename;
               Response.Write(path);
            }
            else
            {
                Response.Write("err");
            }


            
        }
    }



        
}
