<%@ Page Language="C#" Inherits="videouploader_houtai" %>
<html><body>
<input type="hidden" id="uploadToken" value="<%= uploadToken %>" />
<input type="hidden" id="editname" value="<%= HttpUtility.HtmlAttributeEncode(editname) %>" />
</body></html>
