<%@ Page Language="C#" Inherits="admin_show_auto_table" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Table ID="Table1" runat="server" />
审核说明：<asp:TextBox ID="TextBox1" runat="server" TextMode="MultiLine" />
<asp:LinkButton ID="LinkButton1" runat="server" OnClick="LinkButton1_Click">通过</asp:LinkButton>
<asp:LinkButton ID="LinkButton2" runat="server" OnClick="LinkButton2_Click">不通过</asp:LinkButton>
</form>
</body>
</html>
