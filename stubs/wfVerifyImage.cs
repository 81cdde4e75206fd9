// Stand-in for the WFsoft wfLibrary captcha control: draws a verification image from the settings the page
// gives it (characters allowed, size, colours, noise points and lines, font) and keeps the drawn text in
// wfVerifyCode.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace WFsoft.wfLibrary
{
    public class wfVerifyImage
    {
        static readonly Random random = new Random();

        public bool wfAllowNumber = true;
        public bool wfAllowLowercaseLetter;
        public bool wfAllowUppercaseLetter;
        public bool wfAllowCharacter;
        public int wfWidth = 100;
        public int wfHeight = 40;
        public Color wfBackgroundColor = Color.White;
        public int wfMaxVerifyCharacterNumber = 4;
        public int wfDisturbPointNumber;
        public Color wfDisturbPointColor = Color.Black;
        public int wfDisturbLineNumber;
        public Color wfDisturbLineColor = Color.Black;
        public Color wfVerifyCodeBeginColor = Color.Black;
        public Color wfVerifyCodeEndColor = Color.Black;
        public string wfVerifyCodeFontName = "Arial";
        public int wfVerifyCodeFontSize = 16;
        public string wfVerifyCode = "";

        public void wfGenerate(Stream output, ImageFormat format)
        {
            string chars = (wfAllowNumber ? "0123456789" : "") + (wfAllowLowercaseLetter ? "abcdefghijklmnopqrstuvwxyz" : "")
                + (wfAllowUppercaseLetter ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ" : "") + (wfAllowCharacter ? "#$%&@?" : "");
            char[] code = new char[wfMaxVerifyCharacterNumber];
            Bitmap bmp = new Bitmap(wfWidth, wfHeight);
            lock (random)
            {
                for (int i = 0; i < code.Length; i++)
                {
                    code[i] = chars[random.Next(chars.Length)];
                }
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font font = new Font(wfVerifyCodeFontName, wfVerifyCodeFontSize, FontStyle.Bold))
                using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, wfWidth, wfHeight), wfVerifyCodeBeginColor, wfVerifyCodeEndColor, 45f))
                using (Pen pen = new Pen(wfDisturbLineColor))
                {
                    g.Clear(wfBackgroundColor);
                    for (int i = 0; i < wfDisturbLineNumber; i++)
                    {
                        g.DrawLine(pen, random.Next(wfWidth), random.Next(wfHeight), random.Next(wfWidth), random.Next(wfHeight));
                    }
                    g.DrawString(new string(code), font, brush, 4, (wfHeight - font.Height) / 2f);
                    for (int i = 0; i < wfDisturbPointNumber; i++)
                    {
                        bmp.SetPixel(random.Next(wfWidth), random.Next(wfHeight), wfDisturbPointColor);
                    }
                }
            }
            wfVerifyCode = new string(code);
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, format);
                ms.WriteTo(output);
            }
            bmp.Dispose();
        }
    }
}
