/*
 * Tests the payment notification page notify_url.aspx, the redeem page yhq_load.aspx and the
 * coupon page erweima.aspx. Orders, cards and coupons are seeded with site.Exec. Each test then
 * checks the redirect or body, and the rows written to sl_kc_order, sl_kc_cart, sl_caiwu,
 * sl_system and sl_user_yhq. Order numbers, card numbers, coupon codes and user names are distinct
 * per test, because the database is shared.
 */
using Xunit;

// Payment notification, redeem cards and coupons.
[Collection("site")]
public class PaymentTests
{
    readonly InstalledSite site;
    public PaymentTests(InstalledSite site) => this.site = site;

    /// <summary>
    /// The fields follow a gateway notification for table kc_order; notify_id and sign are fixed
    /// values that the tests expect to be accepted.
    /// </summary>
    Site.Answer Notify(string order, string status, string cookie) => site.Post("/notify_url.aspx?tablename=kc_order",
        new Dictionary<string, string> { ["out_trade_no"] = order, ["trade_status"] = status, ["notify_id"] = "n1", ["sign"] = "s1" }, cookie);

    /// <summary>
    /// Each order starts unpaid with an amount of 20.
    /// </summary>
    void Order(string order, string owner) =>
        site.Exec("insert into sl_kc_order (dingdanhao,yonghuming,zhuangtai,jine) values(@p0,@p1,'未付款',20)", order, owner);

    [Fact]
    public void TradeSuccessMarksOrderPaid()
    {
        Order("zf1", "payer1");
        // zf1x shares the prefix, so the check after the notification proves that only the exact
        // order number is marked paid.
        Order("zf1x", "payer1");
        Site.Answer answer = Notify("zf1", "TRADE_SUCCESS", "user_name=payer1");
        // The parameters inside errurl are separated by fzw123 rather than & and =.
        Assert.Equal("/err.aspx?err=支付成功！&errurl=/single.aspx?m=orderokfzw123dingdanhao=zf1fzw123tablename=kc_order", answer.Location);
        Assert.Equal("已付款|未付款", site.Scalar("select zhuangtai from sl_kc_order where dingdanhao like 'zf1%' order by id"));
        // u1 is the cookie's user, and u3 is the client address.
        Assert.Equal("payer1,zf1,127.0.0.1,会员订单", site.Scalar("select u1,u2,u3,u4 from sl_system where u2='zf1'"));
    }

    [Fact]
    public void TradeFinishedAlsoMessagesTheOwner()
    {
        Order("zf2", "owner2");
        // TRADE_FINISHED is handled like TRADE_SUCCESS, and the test also expects an extra 短信 row
        // for the order's owner.
        Assert.StartsWith("/err.aspx?err=支付成功！", Notify("zf2", "TRADE_FINISHED", "user_name=someone").Location);
        Assert.Equal("已付款", site.Scalar("select zhuangtai from sl_kc_order where dingdanhao='zf2'"));
        Assert.Equal("someone,zf2,会员订单|owner2,zf2,短信", site.Scalar("select u1,u2,u4 from sl_system where u2='zf2' order by id"));
        Assert.Equal("线路付款成功", site.Scalar("select u3 from sl_system where u2='zf2' and u4='短信'"));
    }

    [Fact]
    public void OtherStatusOrNoFieldsLeaveOrdersAlone()
    {
        Order("zf3", "owner3");
        // Any other status only redirects and leaves the order unpaid.
        Assert.Equal("/err.aspx?err=已经支付！&errurl=/", Notify("zf3", "WAIT_BUYER_PAY", null).Location);
        Assert.Equal("未付款", site.Scalar("select zhuangtai from sl_kc_order where dingdanhao='zf3'"));
        // A request with no notification fields gets the text 无通知参数 and a user_ip cookie. Without
        // tablename no such cookie is set.
        Site.Answer none = site.Get("/notify_url.aspx?tablename=kc_order");
        Assert.Equal("无通知参数", none.Body);
        Assert.Contains("user_ip=127.0.0.1", none.Cookies);
        Assert.DoesNotContain("user_ip", site.Get("/notify_url.aspx", "user_name=payer1").Cookies);
    }

    string Card(string fenlei, string shipin, int mianzhi)
    {
        string kahao = "KH" + Guid.NewGuid().ToString("N")[..8];
        site.Exec("insert into sl_chongzhika (kahao,fenlei,zhuangtai,shipin,mianzhi) values(@p0,@p1,'未使用',@p2,@p3)", kahao, fenlei, shipin, mianzhi);
        return kahao;
    }

    string Redeem(string kahao, string fenlei, string type, string id, string user) =>
        site.Get("/yhq_load.aspx?kahao=" + kahao + "&fenlei=" + Uri.EscapeDataString(fenlei) + "&type=" + type + "&id=" + id, "user_name=" + user).Body;

    [Fact]
    public void CourseCardWritesOnePaidOrderPerChosenCourse()
    {
        // Four courses by teacher9, priced 10, 20, 30 and 40.
        string[] c = Enumerable.Range(0, 4).Select(i =>
        {
            site.Exec("insert into sl_kecheng (biaoti,yonghuming,jiage) values(@p0,'teacher9',@p1)", "课" + i, 10 * (i + 1));
            return site.Scalar("select max(id) from sl_kecheng");
        }).ToArray();
        string list = c[0] + "," + c[1] + "," + c[2];
        string card = Card("兑换", list, 0);
        // An empty type reports the card's course list and writes no cart rows.
        Assert.Equal("ok|" + list, Redeem(card, "兑换", "", c[0], "dh"));
        Assert.Equal("", site.Scalar("select id from sl_kc_cart where yonghuming='dh'"));
        // Of c1, c2, c3 and x, only c1 and c2 are both on the card and chosen, so only they get
        // cart rows. xiaoji is the course price, and jiebianhao 0 means the whole course.
        Assert.Equal("ok|" + list, Redeem(card, "兑换", "add", c[1] + "," + c[2] + "," + c[3] + ",x", "dh"));
        Assert.Equal(c[1] + ",20,0|" + c[2] + ",30,0", site.Scalar("select laiyuanbianhao,xiaoji,jiebianhao from sl_kc_cart where yonghuming='dh' order by id"));
        Assert.Equal("兑换,已付款,20,teacher9|兑换,已付款,30,teacher9", site.Scalar("select o.zhifufangshi,o.zhuangtai,o.jine,o.laoshi from sl_kc_order o, sl_kc_cart c where o.dingdanhao=c.dingdanhao and c.yonghuming='dh' order by o.id"));
        // Each redeemed course gets an order number of its own.
        Assert.Equal(2, site.Scalar("select distinct dingdanhao from sl_kc_order where yonghuming='dh'").Split('|').Length);
        Assert.Equal("已使用", site.Scalar("select zhuangtai from sl_chongzhika where kahao=@p0", card));
        // A card marked used cannot be redeemed again.
        Assert.Equal("err", Redeem(card, "兑换", "add", c[0], "dh"));
    }

    [Fact]
    public void BalanceCardTopsUpOnceAndUnknownCardsFail()
    {
        string card = Card("充值卡", "", 88);
        // A balance card answers ok| followed by its value and writes one paid sl_caiwu row.
        Assert.Equal("ok|88", Redeem(card, "充值卡", "", "", "cz"));
        Assert.Equal("cz,已付款,兑换,卡号：" + card + "，充值88元,88", site.Scalar("select yonghuming,zhuangtai,leixing,miaoshu,jine from sl_caiwu where yonghuming='cz'"));
        Assert.Equal("err", Redeem(card, "充值卡", "", "", "cz"));
        Assert.Equal("err", Redeem("NOCARD", "充值卡", "", "", "cz"));
        // A balance card redeemed under the other category fails like an unknown card.
        Assert.Equal("err", Redeem(Card("充值卡", "", 5), "兑换", "", "", "cz"));
    }

    Site.Answer Claim(string coupon, string user) => site.Get("/erweima.aspx?type=add&youhuiquanbianhao=" + coupon, "user_name=" + user);

    [Fact]
    public void GeneralCouponOncePerUser()
    {
        // A 通用多次 coupon can be claimed once by each user, and every claim copies its youxiaoqi.
        site.Exec("insert into sl_youhuiquan (youhuiquanbianhao,leixing,youxiaoqi) values('TY1','通用多次','2027-06-30')");
        Assert.StartsWith("/err.aspx?err=获取优惠券成功！", Claim("TY1", "q1").Location);
        Assert.StartsWith("/err.aspx?err=此优惠券您已申请！", Claim("TY1", "q1").Location);
        Assert.StartsWith("/err.aspx?err=获取优惠券成功！", Claim("TY1", "q2").Location);
        Assert.Equal("q1,2027-06-30,未使用|q2,2027-06-30,未使用", site.Scalar("select yonghuming,youxiaoqi,zhuangtai from sl_user_yhq where youhuiquanbianhao='TY1' order by id"));
    }

    [Fact]
    public void OtherCouponGoesToTheFirstUserOnly()
    {
        // Any other type goes only to the first claimant.
        site.Exec("insert into sl_youhuiquan (youhuiquanbianhao,leixing,youxiaoqi) values('ZY1','专享','2027-01-31')");
        Assert.StartsWith("/err.aspx?err=获取优惠券成功！", Claim("ZY1", "q1").Location);
        Assert.StartsWith("/err.aspx?err=此优惠券已有人申请！", Claim("ZY1", "q2").Location);
        Assert.Equal("q1", site.Scalar("select yonghuming from sl_user_yhq where youhuiquanbianhao='ZY1'"));
    }

    [Fact]
    public void CouponPageFromTemplate()
    {
        string body = site.Get("/erweima.aspx?youhuiquanbianhao=" + Uri.EscapeDataString("A<1>")).Body;
        // 学习网 is the site name that Install enters as TextBox1.
        Assert.Contains("<title>学习网 优惠券</title>", body);
        // The coupon number from the query string comes back HTML-encoded inside the claim link.
        Assert.Contains("youhuiquanbianhao=A&lt;1&gt;\">领取优惠券</a>", body);
    }
}
