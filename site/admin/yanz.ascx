<%@ Control Language="C#" Inherits="admin_yanz" %>
