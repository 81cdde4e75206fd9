/*
 * Checks video handling against the video bucket, which is the Temp/qiniu/video folder of the
 * fixture, and reads the processing requests the site sends back from pfop.log in that folder.
 * Sections are inserted straight into sl_jie. chuligeshi.aspx moves local section files into the
 * bucket, and qiniushangchuan.aspx queues each unprocessed section for mp4 conversion and a jpg
 * frame, in that order. Other cases cover the frame request, the HMAC-SHA1 upload token, frames
 * saved next to local videos and the captcha GIF.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Video storage, transcoding, frames, upload token and captcha.
[Collection("site")]
public class VideoTests
{
    readonly InstalledSite site;
    public VideoTests(InstalledSite site) => this.site = site;

    /// <summary>
    /// Bucket("") gives the bucket folder itself, which Stored creates before writing.
    /// </summary>
    string Bucket(string key) => Path.Combine(site.Temp, "qiniu", "video", key);

    // An object already in the bucket, as a browser upload leaves it.
    void Stored(string key)
    {
        Directory.CreateDirectory(Bucket(""));
        File.WriteAllText(Bucket(key), "video");
    }

    /// <summary>
    /// URL-safe Base64 that keeps '=' padding, used to build the expected saveas argument.
    /// </summary>
    static string Base64Url(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// Returns the new id through max(id), which is the row just inserted as long as nothing else
    /// inserts into sl_jie meanwhile.
    /// </summary>
    string Section(string course, string address, string chuli = null)
    {
        // The object cast lets ?? yield DBNull, so a null chuli is stored as SQL NULL rather than
        // an empty string.
        site.Exec("insert into sl_jie (laiyuanbianhao,shipindizhi,chuli) values(@p0,@p1,@p2)", course, address, (object)chuli ?? DBNull.Value);
        return site.Scalar("select max(id) from sl_jie");
    }

    [Fact]
    public void LocalSectionVideosMoveToStorageAndAreProcessed()
    {
        site.Exec("insert into sl_kecheng (biaoti,kechengjie) values('存储课','cc1')");
        site.Ffmpeg("testsrc=size=64x48:rate=5 -t 1", "/upfile/cc/Lesson1.flv");
        site.Ffmpeg("testsrc=size=64x48:rate=5 -t 1", "/upfile/ccfail/fail.mp4");
        site.Ffmpeg("testsrc=size=64x48:rate=5 -t 1", "/upfile/cc/orphan.mp4");
        // ok and fail belong to course cc1, which exists in sl_kecheng, while orphan's course
        // gone1 exists only in sl_zhang.
        string ok = Section("cc1", "/upfile/cc/Lesson1.flv"), fail = Section("cc1", "/upfile/ccfail/fail.mp4"), orphan = Section("gone1", "/upfile/cc/orphan.mp4");
        site.Exec("insert into sl_zhang (laiyuanbianhao) values('gone1')");
        // Mono copies a file onto a folder into that folder, so the upload fails only where a folder stands in both places.
        Directory.CreateDirectory(Bucket("fail.mp4/fail.mp4"));
        string body = site.Get("/chuligeshi.aspx").Body;
        Assert.Contains("ID:" + ok + "成功<br>", body);
        Assert.Contains("ID:" + fail + "失败<br>", body);
        Assert.EndsWith("所有完成", body);
        // A moved section's address becomes the media host plus the bare key, and the local file
        // is removed.
        Assert.Equal("http://media.example/Lesson1.flv", site.Scalar("select shipindizhi from sl_jie where id=@p0", ok));
        Assert.True(File.Exists(Bucket("Lesson1.flv")));
        Assert.False(File.Exists(Path.Combine(site.Dir, "upfile/cc/Lesson1.flv")));
        Assert.Equal("/upfile/ccfail/fail.mp4", site.Scalar("select shipindizhi from sl_jie where id=@p0", fail));
        // The orphan section and the sl_zhang row for gone1 must both be deleted, and joining two
        // empty results gives "".
        Assert.Equal("", site.Scalar("select id from sl_jie where id=@p0", orphan) + site.Scalar("select id from sl_zhang where laiyuanbianhao='gone1'"));
        Assert.Equal("所有完成", site.Get("/qiniushangchuan.aspx").Body);
        // The second page turns the moved flv into an mp4 address, sets the jpg thumbnail and
        // marks chuli 是.
        Assert.Equal("http://media.example/Lesson1.mp4,Lesson1.jpg,是", site.Scalar("select shipindizhi,suoluetu,chuli from sl_jie where id=@p0", ok));
    }

    [Fact]
    public void UnprocessedSectionsAreQueuedForTranscoding()
    {
        Stored("lesson.flv");
        Stored("Upper.FLV");
        string video = Section("zm", "http://media.example/zm/lesson.flv", ""), noExt = Section("zm", "http://media.example/zm/noext", "否");
        string local = Section("zm", "/upfile/zm/local.flv"), done = Section("zm", "http://media.example/zm/done.flv", "是");
        string upper = Section("zm", "http://media.example/zm/Upper.FLV"), missing = Section("zm", "http://media.example/zm/missing.flv", "否");
        Assert.Equal("所有完成", site.Get("/qiniushangchuan.aspx").Body);
        // lesson and Upper get .mp4 addresses and .jpg thumbnails, with the upper-case extension
        // replaced too, while missing, whose object is not stored, keeps 否 and no thumbnail.
        Assert.Equal("http://media.example/zm/lesson.mp4,lesson.jpg,是|http://media.example/zm/Upper.mp4,Upper.jpg,是|http://media.example/zm/missing.flv,,否",
            site.Scalar("select shipindizhi,suoluetu,chuli from sl_jie where id in (@p0,@p1,@p2) order by id", video, upper, missing));
        // No extension, a local path and an already processed section all end as 是 with no
        // thumbnail.
        Assert.Equal("http://media.example/zm/noext,,是|/upfile/zm/local.flv,,是|http://media.example/zm/done.flv,,是",
            site.Scalar("select shipindizhi,suoluetu,chuli from sl_jie where id in (@p0,@p1,@p2) order by id", noExt, local, done));
        string log = File.ReadAllText(Bucket("pfop.log"));
        // Log lines are tab-separated: the key, then the operation ending in |saveas/ plus the
        // encoded bucket:target, then the pipeline.
        Assert.Matches("\tlesson.flv\tavthumb/mp4/[^\t]*\\|saveas/" + Regex.Escape(Base64Url("video:lesson.mp4")) + "\tvideopipeline\t", log);
        Assert.Matches("\tlesson.flv\tvframe/jpg/[^\t]*\\|saveas/" + Regex.Escape(Base64Url("video:lesson.jpg")) + "\tvideopipeline\t", log);
        Assert.Matches("\tUpper.FLV\tavthumb/mp4/[^\t]*\\|saveas/" + Regex.Escape(Base64Url("video:Upper.mp4")) + "\t", log);
        Assert.DoesNotContain("done.flv", log);
    }

    [Fact]
    public void FrameRequestAnswersTheJpgAddress()
    {
        Stored("Clip.MP4");
        Assert.Equal("http://media.example/a/Clip.jpg", site.Get("/shipinjietu.aspx?fileurl=http://media.example/a/Clip.MP4").Body);
        // A frame request uses the mediaqueue pipeline, and an address without an extension
        // answers err.
        Assert.Matches("\tClip.MP4\tvframe/jpg/[^\t]*\\|saveas/" + Regex.Escape(Base64Url("video:Clip.jpg")) + "\tmediaqueue\t", File.ReadAllText(Bucket("pfop.log")));
        Assert.Equal("err", site.Get("/shipinjietu.aspx?fileurl=http://media.example/a/noext").Body);
    }

    [Fact]
    public void UploaderPageCarriesAFreshTokenForTheVideoBucket()
    {
        string html = site.Get("/videouploader_houtai.aspx?editname=shipin1").Body;
        Assert.Contains("id=\"editname\" value=\"shipin1\"", html);
        string[] token = Regex.Match(html, "id=\"uploadToken\" value=\"([^\"]*)\"").Groups[1].Value.Split(':');
        Assert.Equal("YOUR_ACCESS_KEY", token[0]);
        // The token is key:signature:policy, where the signature is URL-safe Base64 of HMAC-SHA1
        // over the encoded policy, using the secret key.
        Assert.Equal(Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes("YOUR_SECRET_KEY"), Encoding.UTF8.GetBytes(token[2]))).Replace('+', '-').Replace('/', '_'), token[1]);
        string policy = Encoding.UTF8.GetString(Convert.FromBase64String(token[2].Replace('-', '+').Replace('_', '/')));
        Assert.StartsWith("{\"scope\":\"video\",\"deadline\":", policy);
        // The deadline must lie 36000 seconds ahead, allowing up to ten seconds between page
        // generation and this check.
        Assert.InRange(long.Parse(Regex.Match(policy, "\\d+").Value) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 35990, 36000);
    }

    [Fact]
    public void CommentSavesAFrameOfTheSiteVideo()
    {
        site.Ffmpeg("testsrc=size=64x48:rate=5 -t 1", "/upfile/pl/v1.mp4");
        Assert.Equal("/upfile/pl/v1.jpg", site.Get("/comment.aspx?fileurl=/upfile/pl/v1.mp4").Body);
        byte[] jpg = File.ReadAllBytes(Path.Combine(site.Dir, "upfile/pl/v1.jpg"));
        // A JPEG starts with the bytes FF D8.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg[..2]);
        site.Ffmpeg("testsrc=size=64x48:rate=5 -t 1", "/video/v2.mp4");
        // A video under /video answers err and gets no frame.
        Assert.Equal("err", site.Get("/comment.aspx?fileurl=/video/v2.mp4").Body);
        Assert.False(File.Exists(Path.Combine(site.Dir, "video/v2.jpg")));
    }

    [Fact]
    public void CaptchaIsAGifWithItsCodeInTheCookie()
    {
        var codes = new HashSet<string>();
        for (int i = 0; i < 3; i++)
        {
            Site.Answer answer = site.Get("/text.aspx");
            Assert.StartsWith("GIF8", answer.Body);
            // The GIF width and height are little-endian 16-bit values at bytes 6–9, and both must
            // give 100x40.
            Assert.Equal((100, 40), (answer.Body[6] | answer.Body[7] << 8, answer.Body[8] | answer.Body[9] << 8));
            codes.Add(Regex.Match(answer.Cookies, "yzm=(\\d{4});").Groups[1].Value);
        }
        // A failed cookie match adds "", so this check needs a four-digit yzm every time, and more
        // than one distinct code across three fetches.
        Assert.DoesNotContain("", codes);
        Assert.True(codes.Count > 1);
    }
}
