/*
 * Starts one private copy of the site per instance and gives tests HTTP and SQL helpers against
 * it. The constructor copies site/ into a new temp folder and runs start.sh with the ports and
 * folders as environment variables. It waits for a line starting with "site:", then until WaitUp
 * reaches the SQL port and gets a page answer. Get, Post and PostBack all go through Send, which
 * neither follows redirects nor keeps cookies, so callers pass their cookie header and read
 * Location themselves. Query, Scalar and Exec open a new connection per call. xUnit shares one
 * InstalledSite, installed once, among all classes in the "site" collection.
 */
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// One started copy of the site: start.sh on free ports with a copy of site/, its own data and temp folders.
public class Site : IDisposable
{
    /// <summary>
    /// FindRoot walks up from the test binaries' folder until it finds web.sln.
    /// </summary>
    public static readonly string Root = FindRoot();
    public readonly string Dir, Temp;
    /// <summary>
    /// Both ports are asked of the system when the instance is created, before start.sh runs.
    /// </summary>
    public readonly int HttpPort = FreePort(), SqlPort = FreePort();
    readonly Process process;
    /// <summary>
    /// With redirects and cookies off, every Answer shows the raw Location and Set-Cookie headers.
    /// Header values are decoded as UTF-8 so that Chinese text in Location reads correctly, and
    /// each request may take up to three minutes.
    /// </summary>
    readonly HttpClient http = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false, ResponseHeaderEncodingSelector = (_, _) => Encoding.UTF8 }) { Timeout = TimeSpan.FromMinutes(3) };

    public Site()
    {
        Temp = Directory.CreateTempSubdirectory("site").FullName;
        Dir = Path.Combine(Temp, "site");
        CopyDir(Path.Combine(Root, "site"), Dir);
        ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { RedirectStandardOutput = true, RedirectStandardInput = true };
        info.Environment["NO_BUILD"] = "1";
        info.Environment["SITE_DIR"] = Dir;
        info.Environment["DATA_DIR"] = Path.Combine(Temp, "data");
        info.Environment["TMPDIR"] = Temp;
        info.Environment["HTTP_PORT"] = HttpPort.ToString();
        // The third port is not kept, because no helper here talks to it.
        info.Environment["FCGI_PORT"] = FreePort().ToString();
        info.Environment["SQL_PORT"] = SqlPort.ToString();
        process = Process.Start(info);
        // The loop also stops when output ends (ReadLine gives null); WaitUp then still decides
        // whether the site came up.
        while (process.StandardOutput.ReadLine() is string line && !line.StartsWith("site:")) { }
        // The rest of the output is drained in the background so that the child process does not
        // block on a full pipe.
        _ = process.StandardOutput.ReadToEndAsync();
        WaitUp();
    }

    // Until nginx, Mono and the SQL stand-in all answer (also after a web.config change restarts Mono).
    public void WaitUp()
    {
        // 300 tries with 500 ms pauses give about two and a half minutes, plus the time each
        // request takes.
        for (int i = 0; i < 300; i++)
        {
            try
            {
                // Connection failures raise SocketException or HttpRequestException, which are
                // caught and lead to another try.
                using (new TcpClient("127.0.0.1", SqlPort)) { }
                if (Get("/xiala.aspx").Status == 200) return;
            }
            catch (Exception e) when (e is SocketException || e is HttpRequestException) { }
            Thread.Sleep(500);
        }
        throw new TimeoutException("site did not start");
    }

    public void WaitRestart()
    {
        // The pause comes before WaitUp, so that answers given before the restart begins are not
        // taken as the site being ready.
        Thread.Sleep(3000);
        WaitUp();
    }

    /// <summary>
    /// Location is null when the header is absent, and Cookies holds every Set-Cookie value, one
    /// per line.
    /// </summary>
    public record Answer(int Status, string Location, string Body, string Cookies);

    public Answer Get(string path, string cookie = null) => Send(new HttpRequestMessage(HttpMethod.Get, Url(path)), cookie);

    public Answer Post(string path, IDictionary<string, string> form, string cookie = null) =>
        Send(new HttpRequestMessage(HttpMethod.Post, Url(path)) { Content = new FormUrlEncodedContent(form) }, cookie);

    // A real postback: the page's own hidden state (view state, event validation) with the fields given;
    // that state comes from page when given (a form loaded earlier), else from loading the page now.
    public Answer PostBack(string path, IDictionary<string, string> fields, string cookie = null, (string Name, string File, string Text)? upload = null, string page = null)
    {
        // Hidden fields are read first and the given fields then override them, so a caller can
        // also replace view state.
        Dictionary<string, string> form = Hidden(page ?? Get(path, cookie).Body);
        foreach (var f in fields) form[f.Key] = f.Value;
        // Without an upload the form is URL-encoded; with one, every field plus the file part goes
        // as multipart.
        if (upload == null) return Post(path, form, cookie);
        MultipartFormDataContent content = new MultipartFormDataContent();
        foreach (var f in form) content.Add(new StringContent(f.Value), f.Key);
        content.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(upload.Value.Text)), upload.Value.Name, upload.Value.File);
        return Send(new HttpRequestMessage(HttpMethod.Post, Url(path)) { Content = content }, cookie);
    }

    /// <summary>
    /// Only inputs written with the attributes type, name, id, value in that order and a name
    /// starting with __ are matched. Values are HTML-decoded before they are posted back.
    /// </summary>
    public static Dictionary<string, string> Hidden(string html) =>
        Regex.Matches(html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));

    Answer Send(HttpRequestMessage request, string cookie)
    {
        if (cookie != null) request.Headers.Add("Cookie", cookie);
        using HttpResponseMessage r = http.Send(request);
        string cookies = r.Headers.TryGetValues("Set-Cookie", out var c) ? string.Join("\n", c) : "";
        // The body is read synchronously with .Result, matching the synchronous http.Send.
        return new Answer((int)r.StatusCode, r.Headers.Location?.OriginalString, r.Content.ReadAsStringAsync().Result, cookies);
    }

    string Url(string path) => "http://127.0.0.1:" + HttpPort + path;

    public string Database = "edu";

    /// <summary>
    /// Pooling=false makes each call open a new login. Database is a public field, so a test can
    /// point the helpers at another database.
    /// </summary>
    public string ConnectionString() => "Server=127.0.0.1," + SqlPort + ";Database=" + Database + ";User Id=sa;Password=;Pooling=false";

    // Rows are arranged and read through the SQL stand-in, with values as @p0, @p1, …
    public DataTable Query(string sql, params object[] values)
    {
        using SqlConnection conn = new SqlConnection(ConnectionString());
        conn.Open();
        using SqlCommand command = new SqlCommand(sql, conn);
        // Values become @p0, @p1, … in order, and one placeholder may be used several times in the
        // SQL.
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        DataTable table = new DataTable();
        table.Load(command.ExecuteReader());
        return table;
    }

    /// <summary>
    /// Rows are joined with | and columns with commas, and DBNull prints as "". So rows (a,1) and
    /// (b,2) give "a,1|b,2", and no rows give "".
    /// </summary>
    public string Scalar(string sql, params object[] values) => string.Join("|", Query(sql, values).Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));

    public void Exec(string sql, params object[] values) => Query(sql, values);

    // The installer page, chosen as a new user would: Sql Server on the stand-in, prefix sl_.
    public Answer Install(string database, (string, string, string)? upload = null, string choice = "Sql Server", string page = null) =>
        PostBack("/install/setup2.aspx", new Dictionary<string, string>
        {
            ["TextBox1"] = "学习网", ["TextBox2"] = "http://127.0.0.1", ["RadioButtonList1"] = choice, ["TextBox3"] = "upfile\\data\\edu.mdb",
            ["TextBox4"] = "127.0.0.1," + SqlPort, ["TextBox5"] = database, ["TextBox6"] = "sa", ["TextBox7"] = "", ["TextBox8"] = "sl_",
            ["RadioButtonList2"] = "企业网站", ["ImageButton1.x"] = "3", ["ImageButton1.y"] = "3",
        }, null, upload, page);

    // A picture or video made with ffmpeg at a site path.
    public void Ffmpeg(string input, string sitePath)
    {
        string file = Path.Combine(Dir, sitePath.TrimStart('/'));
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // -y overwrites an existing file; the input is an ffmpeg lavfi source, and the call waits
        // for ffmpeg to finish.
        Process.Start("ffmpeg", "-nostdin -loglevel error -y -f lavfi -i " + input + " -pix_fmt yuv420p \"" + file + "\"").WaitForExit();
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree started by start.sh, not only bash.
        process.Kill(true);
        process.WaitForExit();
        // An IOException while deleting is ignored, and the temp folder then stays.
        try { Directory.Delete(Temp, true); } catch (IOException) { }
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free port, which is read and released at once.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "web.sln"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    static void CopyDir(string from, string to)
    {
        // Paths are mapped by replacing the source prefix with the target; folders are created
        // before the files are copied.
        foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(d.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, f.Replace(from, to));
    }
}

// The installed site most tests share: installed once through the installer page.
public class InstalledSite : Site
{
    public readonly Answer Installed;

    public InstalledSite()
    {
        // Installing changes the site's setup and restarts it, so the tests wait for the restart
        // before using the site.
        Installed = Install("edu");
        WaitRestart();
    }
}

/// <summary>
/// Every test class marked [Collection("site")] gets this one InstalledSite through its
/// constructor.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<InstalledSite> { }
