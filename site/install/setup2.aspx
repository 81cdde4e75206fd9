<%@ Page Language="C#" Inherits="install_setup2" %>
<html>
<head><title>安装</title></head>
<body>
<form id="form1" runat="server">
公司名称：<asp:TextBox ID="TextBox1" runat="server" /><br />
网站地址：<asp:TextBox ID="TextBox2" runat="server" /><br />
数据库类型：<asp:RadioButtonList ID="RadioButtonList1" runat="server" RepeatDirection="Horizontal">
<asp:ListItem>Access</asp:ListItem>
<asp:ListItem Selected="True">Sql Server</asp:ListItem>
</asp:RadioButtonList>
Access 路径：<asp:TextBox ID="TextBox3" runat="server" Text="upfile\data\edu.mdb" /><br />
服务器：<asp:TextBox ID="TextBox4" runat="server" Text="127.0.0.1" /><br />
数据库：<asp:TextBox ID="TextBox5" runat="server" Text="edu" /><br />
用户名：<asp:TextBox ID="TextBox6" runat="server" Text="sa" /><br />
密码：<asp:TextBox ID="TextBox7" runat="server" TextMode="Password" /><br />
表前缀：<asp:TextBox ID="TextBox8" runat="server" Text="sl_" /><br />
网站类型：<asp:RadioButtonList ID="RadioButtonList2" runat="server">
<asp:ListItem Selected="True">企业网站</asp:ListItem>
</asp:RadioButtonList>
安装脚本：<asp:FileUpload ID="FileUpload1" runat="server" /><br />
<asp:ImageButton ID="ImageButton1" runat="server" ImageUrl="images/install.gif" AlternateText="安装" OnClick="ImageButton1_Click1" />
</form>
</body>
</html>
