/*
 * On a first, non-postback request, the page reads an optional editname from the query string and
 * builds a Qiniu upload token for the "video" bucket, storing both in public fields for the page
 * markup to use.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing.Printing;
using LitJson;
using System.Web.Profile;
using Qiniu.Util;

public partial class videouploader_houtai :System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    private my_basic my_b = new my_basic();
    private my_conn my_c = new my_conn();
    private my_html my_h = new my_html();
    public string uploadToken = "";
    public string editname = "";
    protected void Page_Load(object sender, EventArgs e)
    {

            if (!Page.IsPostBack)
            {

                try
                {
                    // A missing editname makes ToString throw on null, and the empty catch leaves
                    // editname as "".
                    editname = Request.QueryString["editname"].ToString();
                }
                catch { }
                string ACCESS_KEY = "YOUR_ACCESS_KEY";
                string SECRET_KEY = "YOUR_SECRET_KEY";

                string bucket = "video";//视频空间

                Qiniu.Util.PutPolicy putPolicy = new Qiniu.Util.PutPolicy();


                putPolicy.Scope = bucket;
                // The token expires 36000 seconds (ten hours) after it is issued.
                putPolicy.SetExpires(36000);

                Qiniu.Util.Mac mac = new Qiniu.Util.Mac(ACCESS_KEY, SECRET_KEY);

                 // Only first loads set the token, so on postback uploadToken stays "".
                 uploadToken = Qiniu.Util.Auth.createUploadToken(putPolicy, mac);
            }
           

    }
}
