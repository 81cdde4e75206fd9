<%@ Page Language="C#" Inherits="admin_product_table_add" ValidateRequest="false" %>
<%@ Register Src="yanz.ascx" TagName="yanz" TagPrefix="uc1" %>
<html>
<head id="Head1" runat="server"><title>信息管理</title></head>
<body>
<form id="form1" runat="server">
<uc1:yanz ID="Yanz1" runat="server" />
<asp:Literal ID="Literal4" runat="server" />
<asp:Table ID="Table1" runat="server" />
<asp:Button ID="Button1" runat="server" Text="提交" OnClick="Button1_Click1" />
</form>
</body>
</html>
