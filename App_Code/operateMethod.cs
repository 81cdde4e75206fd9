/*
 * Writes a video's first frame to a jpg by running ffmpeg and waiting for it to exit; -y
 * overwrites an existing jpg, and a failed conversion raises no exception here.
 */
using System.Diagnostics;

namespace web.App_Code
{
    /// <summary>
    /// 视频截图
    /// </summary>
    public class operateMethod
    {
        //ffmpeg 取视频第一帧存为 jpg
        public static void catchImg(string video, string jpg)
        {
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", "-nostdin -y -loglevel error -i \"" + video + "\" -frames:v 1 \"" + jpg + "\"");
            info.UseShellExecute = false;
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
            }
        }
    }
}
