/*
 * Tests the chart pages that answer with "labels|values" text or a data list, the paid-access
 * pages load.aspx and video/load.aspx, and answer scoring in tiku_load.aspx. Each test seeds rows
 * with site.Exec and fetches a body through Page with a user_name cookie, then compares the whole
 * text or a fragment. Chart builds the expected body of a twelve-month chart relative to the
 * current month, and Month dates a row inside the month a given number of months back. User names
 * and titles differ per test, because every test shares one database.
 */
using Xunit;

// Learner and teacher data pages: charts, paid-content checks, scoring.
[Collection("site")]
public class DataPageTests
{
    readonly InstalledSite site;
    public DataPageTests(InstalledSite site) => this.site = site;

    /// <summary>
    /// The 1 and 5 in the pattern are literal, so every row falls on the 15th at 10:00, well inside
    /// its month.
    /// </summary>
    static string Month(int back) => DateTime.Now.AddMonths(-back).ToString("yyyy-MM-15 10:00:00");

    // The twelve month labels, oldest first, then the values by months back (others "0").
    static string Chart(Dictionary<int, string> values) =>
        " " + string.Join(", ", Enumerable.Range(-11, 12).Select(i => "'" + DateTime.Now.AddMonths(i).Month + "月'"))
        + "|" + string.Join(",", Enumerable.Range(0, 12).Select(k => values.GetValueOrDefault(11 - k, "0")));

    /// <summary>
    /// A null user sends no cookie at all, and the name is URL-escaped so that Chinese names travel
    /// as ASCII.
    /// </summary>
    string Page(string path, string user) => site.Get(path, user == null ? null : "user_name=" + Uri.EscapeDataString(user)).Body;

    /// <summary>
    /// Every course costs 100; the newest id in sl_kecheng is taken as the one just inserted.
    /// </summary>
    int Course(string title, string teacher, int renqi = 0, string jie = "")
    {
        site.Exec("insert into sl_kecheng (biaoti,yonghuming,renqi,kechengjie,jiage) values(@p0,@p1,@p2,@p3,100)", title, teacher, renqi, jie);
        return int.Parse(site.Scalar("select max(id) from sl_kecheng"));
    }

    /// <summary>
    /// One cart row ties a course and a section to an order, where section 0 means the whole
    /// course. jine is spliced into the SQL as a number literal.
    /// </summary>
    void PaidCart(int course, int jie, string learner, string order, string state = "已付款", string jine = "0")
    {
        site.Exec("insert into sl_kc_cart (laiyuanbianhao,jiebianhao,dingdanhao,yonghuming) values(@p0,@p1,@p2,@p3)", course, jie, order, learner);
        site.Exec("insert into sl_kc_order (dingdanhao,yonghuming,zhuangtai,jine) values(@p0,@p1,@p2," + jine + ")", order, learner, state);
    }

    [Fact]
    public void TestsTakenPerMonth()
    {
        // 老王 has banks 1, 1 and 2 as 测试 rows this month, but the chart expects 2, so a bank
        // repeated in a month counts once. The 练习 row, the other user and the row 12 months back,
        // which lies outside the window, are all left out.
        foreach (var (bank, kind, back, user) in new[] { (1, "测试", 0, "老王"), (1, "测试", 0, "老王"), (2, "测试", 0, "老王"), (3, "测试", 2, "老王"), (4, "练习", 0, "老王"), (5, "测试", 0, "别人"), (6, "测试", 12, "老王") })
        {
            site.Exec("insert into sl_zuotijilu (tikubianhao,leixing,dtime,yonghuming) values(@p0,@p1,@p2,@p3)", bank, kind, Month(back), user);
        }
        Assert.Equal(Chart(new() { [0] = "2", [2] = "1" }), Page("/canjiamoni.aspx?type=all", "老王"));
        // In the data form each month is an object named like 5月, and the list keeps a trailing
        // comma before ].
        Assert.Contains("{'name':'" + DateTime.Now.Month + "月','time':2},]", Page("/canjiamoni.aspx?type=data", "老王"));
    }

    [Fact]
    public void StudyRecordsPerMonth()
    {
        // Two rows this month and one five months back give 2 at the end of the chart and 1 five
        // places earlier; other15's row is ignored.
        foreach (var (back, user) in new[] { (0, "xs15"), (0, "xs15"), (5, "xs15"), (0, "other15") })
        {
            site.Exec("insert into sl_time (yonghuming,laiyuanbianhao,dtime) values(@p0,1,@p1)", user, Month(back));
        }
        Assert.Equal(Chart(new() { [0] = "2", [5] = "1" }), Page("/xuexishichang.aspx?type=all", "xs15"));
        Assert.EndsWith("{'name':'" + DateTime.Now.Month + "月','time':2},]}", Page("/xuexishichang.aspx?type=data", "xs15"));
    }

    [Fact]
    public void ReferralIncomePerMonth()
    {
        foreach (var (user, by) in new[] { ("tj", ""), ("tj_a", "tj"), ("tj_b", "tj"), ("tj_x", "other") })
        {
            site.Exec("insert into sl_user (yonghuming,jieshaoren) values(@p0,@p1)", user, by);
        }
        // tj referred tj_a and tj_b, so this month gives 100 + 30.5 = 130.5 and three months back
        // gives 40. The unpaid 999 and tj_x's 500 are excluded.
        foreach (var (user, state, jine, back) in new[] { ("tj_a", "已付款", "100", 0), ("tj_b", "已付款", "30.5", 0), ("tj_a", "已付款", "40", 3), ("tj_a", "未付款", "999", 0), ("tj_x", "已付款", "500", 0) })
        {
            site.Exec("insert into sl_kc_order (dingdanhao,yonghuming,zhuangtai,jine,dtime) values('r',@p0,@p1," + jine + ",@p2)", user, state, Month(back));
        }
        Assert.Equal(Chart(new() { [0] = "130.5", [3] = "40" }), Page("/erjishouru.aspx?type=all", "tj"));
        string data = Page("/erjishouru.aspx?type=data", "tj");
        Assert.Contains("{'name':'" + DateTime.Now.Month + "月','time':130.5},]}", data);
        // Months with no income still appear in the data, with time 0.
        Assert.Contains("{'name':'" + DateTime.Now.AddMonths(-1).Month + "月','time':0}", data);
    }

    [Fact]
    public void TeachersTopSixCoursesByViews()
    {
        foreach (int renqi in new[] { 10, 70, 30, 40, 50, 60, 20 }) Course(renqi == 40 ? "O'c" : "c" + renqi, "kd", renqi);
        Course("c999", "other_kd", 999);
        Assert.Equal(" 'c70', 'c60', 'c50', 'O\\u0027c', 'c30', 'c20'|70,60,50,40,30,20", Page("/kechengdianji.aspx?type=all", "kd"));
    }

    [Fact]
    public void TeachersTopDocumentsByViews()
    {
        foreach (var (title, user, renqi) in new[] { ("d1", "zl", 3), ("d2", "zl", 8), ("d3", "other_zl", 50) })
        {
            site.Exec("insert into sl_wendang (biaoti,yonghuming,renqi) values(@p0,@p1,@p2)", title, user, renqi);
        }
        Assert.Equal(" 'd2', 'd1'|8,3", Page("/ziliaodianji.aspx?type=all", "zl"));
    }

    [Fact]
    public void PayingLearnersPerCourse()
    {
        // X has paying learners a (twice) and c, while b has not paid, so X counts 2; learners are
        // counted once each.
        int x = Course("X", "xss"), y = Course("Y", "xss");
        PaidCart(x, 0, "a", "xs_o1");
        PaidCart(x, 0, "a", "xs_o2");
        PaidCart(x, 0, "b", "xs_o3", "未付款");
        PaidCart(x, 0, "c", "xs_o4");
        PaidCart(y, 0, "d", "xs_o5");
        Assert.Equal(" 'X', 'Y'|2,1", Page("/xueshengshu.aspx?type=all", "xss"));
    }

    [Fact]
    public void StudyRecordsPerCourse()
    {
        int p = Course("P", "xst"), q = Course("Q", "xst");
        // Courses are ordered by record count, descending: Q with 3, then P with 2.
        foreach (int c in new[] { p, p, q, q, q }) site.Exec("insert into sl_time (yonghuming,laiyuanbianhao) values('s',@p0)", c);
        Assert.Equal(" 'Q', 'P'|3,2", Page("/xueshengtime.aspx?type=all", "xst"));
    }

    [Fact]
    public void PaidIncomePerCourse()
    {
        Course("S", "ksr");
        int r = Course("R", "ksr");
        PaidCart(r, 0, "a", "ks_o1", jine: "100");
        PaidCart(r, 0, "b", "ks_o2", jine: "50");
        PaidCart(r, 0, "c", "ks_o3", "未付款", "70");
        // S has no paid order, so it comes second with an empty value after the comma; R sums only
        // the paid 100 and 50.
        Assert.Equal(" 'R', 'S'|150,", Page("/kechengshouru.aspx?type=all", "ksr"));
    }

    [Fact]
    public void PaidScienceVideoOrDocumentAddress()
    {
        site.Exec("insert into sl_kepuzhishi (wendangdizhi,shipindizhi) values('/kp/a.pdf','/kp/a.mp4')");
        string kp = site.Scalar("select max(id) from sl_kepuzhishi");
        site.Exec("insert into sl_wendang (biaoti,yonghuming,wenjian) values('w','t','/wd/a.doc')");
        string wd = site.Scalar("select max(id) from sl_wendang");
        site.Exec("insert into sl_zhishi_order (yonghuming,laiyuanbianhao,zhuangtai) values('kp_buyer',@p0,'已付款')", kp);
        site.Exec("insert into sl_wd_order (yonghuming,laiyuanbianhao,zhuangtai) values('kp_buyer',@p0,'已付款')", wd);
        site.Exec("insert into sl_wd_order (yonghuming,laiyuanbianhao,zhuangtai) values('kp_unpaid',@p0,'未付款')", wd);
        // A paid science item answers both its document and its video address separated by |,
        // while an unpaid buyer gets an empty body.
        Assert.Equal("/kp/a.pdf|/kp/a.mp4", Page("/load.aspx?type=kepuzhishi&id=" + kp, "kp_buyer"));
        Assert.Equal("/wd/a.doc", Page("/load.aspx?type=wendang&id=" + wd, "kp_buyer"));
        Assert.Equal("", Page("/load.aspx?type=wendang&id=" + wd, "kp_unpaid"));
    }

    [Fact]
    public void SectionOpensForCourseOrSectionOrder()
    {
        // The course's kechengjie value kj10 links it to both sections.
        int course = Course("V", "t", 0, "kj10");
        site.Exec("insert into sl_jie (laiyuanbianhao) values('kj10')");
        site.Exec("insert into sl_jie (laiyuanbianhao) values('kj10')");
        string[] jie = site.Scalar("select id from sl_jie where laiyuanbianhao='kj10' order by id").Split('|');
        PaidCart(course, 0, "whole", "v_o1");
        PaidCart(course, int.Parse(jie[0]), "one", "v_o2");
        PaidCart(course, 0, "unpaid", "v_o3", "未付款");
        // A whole-course order (section 0) opens any section of the course, a section order opens
        // only its own section, and an unpaid order opens none.
        Assert.Equal("ok", Page("/video/load.aspx?id=" + jie[1], "whole"));
        Assert.Equal("ok", Page("/video/load.aspx?id=" + jie[0], "one"));
        Assert.Equal("", Page("/video/load.aspx?id=" + jie[1], "one"));
        Assert.Equal("", Page("/video/load.aspx?id=" + jie[0], "unpaid"));
    }

    [Fact]
    public void AnswerScoresMatchingOptions()
    {
        // The question's daan 77 selects the option rows whose laiyuanbianhao is 77.
        site.Exec("insert into sl_tiku_timu (daan) values(77)");
        string id = site.Scalar("select max(id) from sl_tiku_timu");
        foreach (var (q, text, score) in new[] { (77, "甲", "2"), (77, "乙", "3.5"), (78, "丙", "10") })
        {
            site.Exec("insert into sl_tiku_daan (laiyuanbianhao,biaoti,fenshu) values(@p0,@p1," + score + ")", q, text);
        }
        // 甲 and 乙 belong to question 77 and score 2 + 3.5 = 5.5; 丙 belongs to 78 and adds nothing.
        Assert.Equal("5.5", Page("/tiku_load.aspx?id=" + id + "&biaoti=" + Uri.EscapeDataString("甲乙丙"), null));
        Assert.Equal("0", Page("/tiku_load.aspx?id=" + id + "&biaoti=" + Uri.EscapeDataString("丁"), null));
    }

    [Fact]
    public void MissingCookieBadIdAndUnknownTypeAnswerNothing()
    {
        // For every chart page, a missing cookie answers "err" and an unknown type answers
        // nothing.
        foreach (string page in new[] { "canjiamoni", "xuexishichang", "erjishouru", "kechengdianji", "ziliaodianji", "xueshengshu", "xueshengtime", "kechengshouru" })
        {
            Assert.Equal("err", Page("/" + page + ".aspx?type=all", null));
            Assert.Equal("", Page("/" + page + ".aspx?type=nothing", "kd"));
        }
        Assert.Equal("", Page("/load.aspx?type=wendang&id=1", null));
        Assert.Equal("", Page("/video/load.aspx?id=1", null));
        // Ids that are not numbers give empty bodies, and scoring gives "0".
        Assert.Equal("", Page("/load.aspx?type=wendang&id=1x", "kp_buyer"));
        Assert.Equal("", Page("/video/load.aspx?id=1x", "whole"));
        Assert.Equal("0", Page("/tiku_load.aspx?id=x1&biaoti=a", null));
    }
}
