/*
 * Defines the callbacks the login handler uses to finish a request: prompt redirect, return after
 * a callback, or a block.
 */
using System;
namespace Norrora.OWA
{
    public interface INorroraEventHandler
    {
        void redirectToPrompt(string url);
        void blockDueToException(System.Exception ex);
        void redirectToRequestedPageAfterCallback(Uri requestedUrl);
        void blockDueToNotADocumentRequest();
    }
}
