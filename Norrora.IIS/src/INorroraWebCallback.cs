namespace Norrora.IIS
{
    /// <summary>
    /// Check isNorroraCallbackRequest before Call so that only callback requests are processed.
    /// </summary>
    public interface INorroraWebCallback
    {
        bool isNorroraCallbackRequest();

        void Call();
    }
}
