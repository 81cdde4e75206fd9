using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using LitJson;
using Qiniu;
using Qiniu.Util;
using Qiniu.Storage;

public partial class chuligeshi : System.Web.UI.Page
{
    my_basic my_b = new my_basic();
    my_conn my_c = new my_conn();
    my_html my_h = new my_html();

    public string baseurl="http://media.example/";
    
    public string shangchuan(string localFile)
    {
        string accessKey = "YOUR_ACCESS_KEY";
        string secretKey = "YOUR_SECRET_KEY";
        string bucket = "video";
        // The key is the text after the last slash, so "/up/a.mp4" becomes "a.mp4"; same-named
        // files in different folders share one key.
        string saveKey = localFile.Substring(localFile.LastIndexOf("/") + 1);


        localFile = Server.MapPath(localFile);
       

        PutPolicy putPolicy = new PutPolicy();
        
        putPolicy.Scope = bucket;
        // The upload token expires after 3600 seconds, which is one hour.
        putPolicy.SetExpires(3600);
        

        Mac mac = new Mac(accessKey, secretKey);
        string token = Auth.createUploadToken(putPolicy, mac);

        UploadManager um = new UploadManager();

        //上传结果由回调告知，失败时抛出，不改地址也不删本地文件
        bool ok = false;
        um.uploadFile(localFile, saveKey, token, null, delegate(string key, ResponseInfo respInfo) { ok = respInfo.isOk(); });
        if (!ok)
        {
            throw new Exception("上传失败");
        }

        return baseurl+ saveKey;
       
    }

    
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            DataTable stu_mydata = my_c.GetTable("select * from sl_jie where shipindizhi not like '%http://%'");
            for (int j = 0; j < stu_mydata.Rows.Count; j++)
            {
                if (my_c.GetTable("select * from sl_kecheng where kechengjie='" + stu_mydata.Rows[j]["laiyuanbianhao"].ToString().Replace("'", "''") + "'").Rows.Count == 0)
                {
                    my_c.genxin("delete from sl_jie where id=" + stu_mydata.Rows[j]["id"].ToString());
                    my_c.genxin("delete from	sl_zhang where laiyuanbianhao='" + stu_mydata.Rows[j]["laiyuanbianhao"].ToString().Replace("'", "''") + "'");
                }
            }
            // The query is re-run so that rows deleted above are not uploaded.
            stu_mydata = my_c.GetTable("select * from sl_jie where shipindizhi not like '%http://%'");
            for (int j = 0; j < stu_mydata.Rows.Count; j++)
            {
                try
                {
                    // Rows whose file is missing are skipped without writing any output line.
                    if (System.IO.File.Exists(Server.MapPath(stu_mydata.Rows[j]["shipindizhi"].ToString())))
                    {
                        string zuihou_dz = shangchuan(stu_mydata.Rows[j]["shipindizhi"].ToString());
                        my_c.genxin("update sl_jie set shipindizhi='" + zuihou_dz.Replace("'", "''") + "' where id=" + stu_mydata.Rows[j]["id"].ToString());
                        // The row still holds the old local path, so MapPath resolves the original
                        // file; deleting only after the update keeps a copy if the update throws.
                        System.IO.File.Delete(Server.MapPath(stu_mydata.Rows[j]["shipindizhi"].ToString()));

                        Response.Write("ID:" + stu_mydata.Rows[j]["id"].ToString() + "成功<br>");
                        Response.Flush();
                    }
                }
                catch
                {
                    // An exception from the upload, the update or the delete leaves the row local,
                    // so the next load retries it.
                    Response.Write("ID:" + stu_mydata.Rows[j]["id"].ToString() + "失败<br>");
                    Response.Flush();
                }

            }
            Response.Write("所有完成");

        }
    }
}
