<%@ Page Language="C#" %>
<html><body>Signed out of <%= Request.ApplicationPath %></body></html>
