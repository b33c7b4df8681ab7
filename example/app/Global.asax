<%@ Application Language="C#" %>
<script runat="server">
    // Exchange's first sign-in: the request's user is the user name of the HTTP Basic header.
    void Application_AuthenticateRequest(object sender, EventArgs e)
    {
        var header = Request.Headers["Authorization"] ?? "";
        if (header.StartsWith("Basic "))
        {
            var name = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':')[0];
            Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(name, "Basic"), new string[0]);
        }
    }

    // The page for /owa/ and /ecp/, once the modules have seen the request as it came.
    void Application_PostAuthorizeRequest(object sender, EventArgs e)
    {
        if (Request.Path.EndsWith("/"))
        {
            Context.RewritePath(Request.Path + "Default.aspx", false);
        }
    }
</script>
