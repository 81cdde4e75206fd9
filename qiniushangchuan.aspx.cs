using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class qiniushangchuan : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
     my_conn my_c = new my_conn();
     my_html my_h = new my_html();
     /// <summary>
     /// Sets the Qiniu keys in static config, which holds for all later Qiniu calls. It then
     /// submits one job on the "videopipeline" queue that takes a 480x360 jpg frame at offset 1,
     /// rotated 90, from key and saves it as newkey.
     /// </summary>
     public void jietu(string key, string newkey)
     {
         // 初始化Qiniu类
         Qiniu.Conf.Config.ACCESS_KEY = "YOUR_ACCESS_KEY";
         Qiniu.Conf.Config.SECRET_KEY = "YOUR_SECRET_KEY";

         string bucket = "video";//上传的空间名

         //要进行预转的原文件 
         Qiniu.RS.EntryPath entry = new Qiniu.RS.EntryPath(bucket, key);

       
           
          
         string vframe_mode = "vframe/jpg/offset/1/w/480/h/360/rotate/90"; //截取图片格式
         string pipeline = "videopipeline";
           //转码是使用的队列名称。 
         string saveEntryUri = Qiniu.Util.Base64URLSafe.Encode(bucket + ":" + newkey);
        string[] fopArray = new string[] { vframe_mode + "|saveas/" + saveEntryUri };

         Qiniu.RS.Pfop client = new Qiniu.RS.Pfop();
         Uri notifyUri = new Uri("http://new.videosite.example/");

         // Any exception thrown here reaches Page_Load, which skips the row.
         string result = client.Do(entry, fopArray, notifyUri, pipeline, 1);
         Console.WriteLine(result);

         Console.ReadLine();




     }
     /// <summary>
     /// Works like jietu, but the job transcodes to a 1280x720 mp4 at 30 fps with libx264/libfaac
     /// and saves it as newkey.
     /// </summary>
     public void zhuangeshi(string key, string newkey)
     {
         // 初始化Qiniu类
         Qiniu.Conf.Config.ACCESS_KEY = "YOUR_ACCESS_KEY";
         Qiniu.Conf.Config.SECRET_KEY = "YOUR_SECRET_KEY";

         string bucket = "video";//上传的空间名

         //要进行预转的原文件 
         Qiniu.RS.EntryPath entry = new Qiniu.RS.EntryPath(bucket, key);

         //顺序得到所需的转码命令组合 

         string avthumb_mode = "avthumb/mp4/ab/160k/ar/44100/acodec/libfaac/r/30/vb/2200k/vcodec/libx264/s/1280x720/autoscale/1/stripmeta/0";
         string pipeline = "videopipeline";
         //转码是使用的队列名称。 
         string saveEntryUri = Qiniu.Util.Base64URLSafe.Encode(bucket + ":" + newkey);
         string[] fopArray = new string[] { avthumb_mode + "|saveas/" + saveEntryUri };

         Qiniu.RS.Pfop client = new Qiniu.RS.Pfop();
         Uri notifyUri = new Uri("http://new.videosite.example/");

         string result = client.Do(entry, fopArray, notifyUri, pipeline, 1);
         Console.WriteLine(result);

         Console.ReadLine();




     }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            // Unprocessed rows are those whose chuli is null, empty or '否'; every branch below
            // sets it to '是', so each row is handled once, except a row whose storage request
            // fails, which stays as it was and is tried again on the next run.
            DataTable dt = my_c.GetTable("select * from sl_jie where (chuli is null or chuli='' or chuli='否')");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["shipindizhi"].ToString().IndexOf("http://") > -1)
                {
                    // The key is the text after the last '/', as the object is named in the bucket.
                    string key = dt.Rows[i]["shipindizhi"].ToString().Substring(dt.Rows[i]["shipindizhi"].ToString().LastIndexOf("/") + 1);
                    string key_ext = "";
                    try
                    {

                         // With no '.', LastIndexOf gives -1 and Substring throws. The catch
                         // leaves key_ext empty, so the row goes to the else branch.
                         key_ext = key.Substring(key.LastIndexOf("."));
                    }
                    catch
                    {
                    }
                    if (key_ext != "")
                    {
                        // Example: the key "clip.avi" gives "clip.mp4" and "clip.jpg". A key that
                        // is already .mp4 is transcoded onto its own name.
                        string new_key = key.Substring(0, key.LastIndexOf(".")) + ".mp4";
                        string new_jing_key = key.Substring(0, key.LastIndexOf(".")) + ".jpg";
                        try
                        {
                            // If either request fails, the record is left as it was.
                            zhuangeshi(key, new_key);//转码
                            // The frame job is only sent if the transcode request did not throw.
                            jietu(key, new_jing_key);//截图
                        }
                        catch
                        {
                            continue;
                        }


                        // Replace changes every match of key in the address, e.g. ".../clip.avi"
                        // becomes ".../clip.mp4".
                        string id_url = dt.Rows[i]["shipindizhi"].ToString().Replace(key, new_key);
                        // Quotes are doubled so the values stay inside the SQL literals. suoluetu
                        // gets only the jpg key, not a full address.
                        my_c.genxin("update sl_jie set shipindizhi='" + id_url.Replace("'", "''") +"' , suoluetu='"+new_jing_key.Replace("'", "''")+ "' , chuli='是' where id=" + dt.Rows[i]["id"].ToString());
                    }
                    else
                    {
                        my_c.genxin("update sl_jie set  chuli='是' where id=" + dt.Rows[i]["id"].ToString());
                    }

                }
                else {
                     my_c.genxin("update sl_jie set  chuli='是' where id=" + dt.Rows[i]["id"].ToString());
                }
            
            }
            // Written once the loop has gone through every row.
            Response.Write("所有完成");
        
        }

    }
}
