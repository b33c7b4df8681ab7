/*
 * Turns the login handler's decisions into HTTP responses: a redirect to the prompt, a redirect
 * back to the requested page, an error page, or a 403. Every method ends with CompleteRequest,
 * which skips the rest of the pipeline so the requested page never runs. Both response and
 * application must be set before any call, as the modules do when they create it.
 */
using System;
using System.Web;

namespace Norrora.OWA
{
    internal class HttpModuleEventHandler : INorroraEventHandler
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(HttpModuleEventHandler));

        public static readonly string ERROR_PAGE = "/norrora/error.aspx?errorId=";

        /// <summary>
        /// The $errorID placeholder is replaced by blockDueToException with the id that is also
        /// written to the log.
        /// </summary>
        public static readonly string ERROR_PAGE_CONTENT = @" 
            <html>
                <head>
                    <title> Norrora </title>
                </head>
	            <body style='text-align: center; font-size:1.5em; font-family: Arial, Helvetica, sans-serif;' >
                    <div style='vertical-align:central;margin-top:80px;' >
                        <img src='/norrora/Norrora.png' height='65' style='margin-bottom: 70px'></img>
			            <p>
				            Something went wrong while authenticating with Norrora Multi-Factor Authentication.
                        </p>
			            <p>
				            <a href = 'logoff.owa' > Click </a> 
                            to try again (you will be logged out and asked to log in again
			            </p>
			            <p>
				            If the issue persists, please send the below error ID to your administrator.
                        </p>
			            <p style = 'vertical-align:central;margin-top:50px; font-weight: bold;'> 
                            Error ID: $errorID
			            </p>
                    </div>
                </body>
            </html>";


        internal HttpResponseBase response { get; set; }
        internal HttpApplication application { get; set; }

        public HttpModuleEventHandler()
        {
        }

        public void redirectToPrompt(string webUri)
        {
            log.DebugFormat("Redirecting to Norrora prompt: {0}", webUri);
            // Passing false avoids the thread abort of ending the response; CompleteRequest then
            // stops the rest of the pipeline instead.
            response.Redirect(webUri, false);
            application.CompleteRequest();
        }

        public void blockDueToException(Exception ex)
        {
            // A new GUID for each failure lets an id shown to the user be found in the error log.
            string errorId = Guid.NewGuid().ToString();
            log.Error("Error:" + errorId + ": Blocking access to the OWA since the following error occurred: ", ex);

            string content = ERROR_PAGE_CONTENT.Replace("$errorID", errorId);
            response.Write(content);
            // The header is added before Flush, which is when headers are sent, so it still
            // reaches the client.
            response.Headers.Add("content-type", "text/html");
            response.Flush();
            application.CompleteRequest();
        }

        public void redirectToRequestedPageAfterCallback(Uri requestedUrl)
        {
            log.DebugFormat("Norrora callback finished, redirecting to {0}", requestedUrl.ToString());
            
            response.Redirect(requestedUrl.ToString(), false);
            application.CompleteRequest();
        }

        public void blockDueToNotADocumentRequest()
        {
            log.Info("Blocking request, since Norrora authentication was not performed");
            
            // Used for XHR and other non-document requests, which cannot follow a redirect to the
            // prompt, so they get a plain 403.
            response.StatusCode = 403;
            response.Write("Norrora authentication is missing");
            response.Flush();
            application.CompleteRequest();
        }
    }
}
