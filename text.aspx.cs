/*
 * Renders a four-character, digits-only verification image as a GIF straight into the page's
 * response body on every load, then hands the generated code text to my_b.c_cookie under the key
 * "yzm".
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WFsoft.wfLibrary;
using System.Drawing.Imaging;


public partial class text : System.Web.UI.Page
{
    my_basic my_b = new my_basic();

    protected void Page_Load(object sender, EventArgs e)
    {
        // A fresh generator is built and configured on each request, so every load yields a new
        // code.
        wfVerifyImage wfVerifyImage = new wfVerifyImage();

        //eg2:设置验证码生成方式
        wfVerifyImage.wfAllowNumber = true;
        // With letters and other characters turned off, every code is made only of digits.
        wfVerifyImage.wfAllowLowercaseLetter = false;
        wfVerifyImage.wfAllowUppercaseLetter = false;
        wfVerifyImage.wfAllowCharacter = false;
        wfVerifyImage.wfWidth = 100;         //图片的宽度
        wfVerifyImage.wfHeight = 40;         //图片的高度
        wfVerifyImage.wfBackgroundColor = System.Drawing.Color.White; //图片的背景颜色
        wfVerifyImage.wfMaxVerifyCharacterNumber = 4; //验证码字符的个数 
        wfVerifyImage.wfDisturbPointNumber = 50;  //图片上面的杂点的数量  
        wfVerifyImage.wfDisturbPointColor = System.Drawing.Color.Black; //图片上面点的颜色
        wfVerifyImage.wfDisturbLineNumber = 3;    //图片的干扰线的数量
        wfVerifyImage.wfDisturbLineColor = System.Drawing.Color.Black; //图片的干扰线的颜色
        wfVerifyImage.wfVerifyCodeBeginColor = System.Drawing.Color.AliceBlue; //验证码开始字体的颜色
        wfVerifyImage.wfVerifyCodeEndColor = System.Drawing.Color.Purple; //验证码结束字体的颜色
        wfVerifyImage.wfVerifyCodeFontName = "宋体";
        wfVerifyImage.wfVerifyCodeFontSize = 16;
        wfVerifyImage.wfGenerate(Response.OutputStream, System.Drawing.Imaging.ImageFormat.Gif);
        // The code is read after wfGenerate has run, and whatever checks the user's answer must
        // look it up under this same "yzm" key.
        my_b.c_cookie(wfVerifyImage.wfVerifyCode, "yzm");

    }
}
