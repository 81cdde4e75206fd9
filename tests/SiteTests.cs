/*
 * Checks a site installed through the SQL Server choice and, on a second host, installer cases
 * that rewrite web.config. SiteTests joins the "site" collection and reads the state left by the
 * InstalledSite fixture's install. InstallerTests gets its own Site fixture for the class. The
 * Access and refusal cases end by waiting for the host to restart, so the next case does not reach
 * a restarting site. Checks use HTTP answers, web.config text and SQL queries.
 */
using System.Data.SqlClient;
using Xunit;

// Build, host and installer.
[Collection("site")]
public class SiteTests
{
    readonly InstalledSite site;
    public SiteTests(InstalledSite site) => this.site = site;

    [Fact]
    public void PagesWithoutCodeAnswerThroughNginx()
    {
        foreach (string page in new[] { "/admin/shuju.aspx", "/xiala.aspx", "/inc/office/Office.aspx" })
        {
            // Every listed page must answer 200, and the loop stops at the first page that does
            // not.
            Assert.Equal(200, site.Get(page).Status);
        }
    }

    [Fact]
    public void SqlServerChoiceWritesSettingsAndCreatesEveryTable()
    {
        // On success the installer redirects to setup3, and the fixture keeps that answer for the
        // checks here.
        Assert.Equal("/install/setup3.aspx", site.Installed.Location);
        string config = File.ReadAllText(Path.Combine(site.Dir, "web.config"));
        Assert.Contains("key=\"gs_name\" value=\"学习网\"", config);
        Assert.Contains("key=\"conn_type\" value=\"1\"", config);
        // The connection string is matched exactly, including the fixture's SQL Server port and
        // the empty sa password, so any change in spacing or quoting breaks the check.
        Assert.Contains("key=\"sql_conn\" value=\"server='127.0.0.1," + site.SqlPort + "'; database='edu';uid=sa;pwd=\"", config);
        Assert.Contains("key=\"Prefix\" value=\"sl_\"", config);
        // Each table only has to exist, because count(*) on a missing table throws and fails the
        // test.
        foreach (string table in "user kecheng jie zhang kc_cart kc_order time zuotijilu wendang wd_order kepuzhishi zhishi_order tiku_timu tiku_daan chongzhika caiwu youhuiquan user_yhq system bianhao Parameter Field sort xinwen renzheng".Split(' '))
        {
            site.Query("select count(*) from sl_" + table);
        }
        // Scalar joins rows with "|", so sl_Model must hold exactly these two u1 values, in id
        // order.
        Assert.Equal("sl_xinwen|sl_renzheng", site.Scalar("select u1 from sl_Model order by id"));
    }
}

// Installer cases that change web.config, on a site of their own.
public class InstallerTests : IClassFixture<Site>
{
    readonly Site site;
    public InstallerTests(Site site) => this.site = site;

    [Fact]
    public void UploadedScriptRunsInsteadOfTheShippedOne()
    {
        // The script uses the $Prefix$ placeholder and separates its two statements with
        // sqlnextsql, and the test expects both to run with the prefix replaced by sl_.
        string script = "create table $Prefix$shangchuan (id int identity(1,1) primary key, mingcheng nvarchar(50))\nsqlnextsql\ninsert into $Prefix$shangchuan (mingcheng) values('上传')";
        Assert.Equal("/install/setup3.aspx", site.Install("upload", ("FileUpload1", "jiaoben.txt", script)).Location);
        // Later queries then go to the database named in this install.
        site.Database = "upload";
        Assert.Equal("上传", site.Scalar("select mingcheng from sl_shangchuan"));
        // sl_user comes only from the shipped script, so its absence shows the upload ran instead
        // of it.
        Assert.Throws<SqlException>(() => site.Query("select * from sl_user"));
    }

    [Fact]
    public void AccessChoiceEndsInMissingDatabaseMessage()
    {
        Site.Answer answer = site.Install("edu", choice: "Access");
        Assert.StartsWith("/admin/err.aspx?err=请确认是否存在edu数据库！", answer.Location);
        // The failed Access install still leaves conn_type 0 in web.config.
        Assert.Contains("key=\"conn_type\" value=\"0\"", File.ReadAllText(Path.Combine(site.Dir, "web.config")));
        site.WaitRestart();
    }

    [Fact]
    public void InstalledSiteRefusesTheInstaller()
    {
        // The form is fetched while install is still 0, so it can be posted again once the site
        // counts as installed.
        string config = Path.Combine(site.Dir, "web.config"), form = site.Get("/install/setup2.aspx").Body;
        File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"install\" value=\"0\"", "key=\"install\" value=\"1\""));
        site.WaitRestart();
        try
        {
            Assert.StartsWith("/admin/err.aspx?err=你已经安装过本系统", site.Get("/install/setup2.aspx").Location);
            Assert.StartsWith("/admin/err.aspx?err=你已经安装过本系统", site.Install("again", page: form).Location);
            // The refused post must not have written its database name into the settings.
            Assert.DoesNotContain("database='again'", File.ReadAllText(config));
        }
        finally
        {
            // Resetting install to 0 in the finally block keeps the installer usable for later
            // cases, even when an assertion fails.
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"install\" value=\"1\"", "key=\"install\" value=\"0\""));
            site.WaitRestart();
        }
    }
}
