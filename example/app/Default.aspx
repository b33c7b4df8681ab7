<%@ Page Language="C#" %>
<html><body>Mailbox of <%= HttpUtility.HtmlEncode(User.Identity.Name) %> in <%= Request.ApplicationPath %></body></html>
