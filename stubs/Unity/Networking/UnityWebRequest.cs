// Stand-in for Unity's UnityWebRequest, UnityWebRequestTexture and DownloadHandlerTexture: there is no
// network here, so a texture request completes at once with a blank texture.
namespace UnityEngine.Networking
{
    public class UnityWebRequest : System.IDisposable
    {
        /// <summary>
        /// Unity's Result also has ConnectionError, ProtocolError and DataProcessingError, but this
        /// stub never fails, so error stays null.
        /// </summary>
        public enum Result
        {
            InProgress,
            Success
        }

        internal UnityWebRequest(DownloadHandler downloadHandler)
        {
            this.downloadHandler = downloadHandler;
        }

        public DownloadHandler downloadHandler { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            downloadHandler.Complete();
            result = Result.Success;
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public static class UnityWebRequestTexture
    {
        /// <summary>
        /// The uri goes unused here.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(new DownloadHandlerTexture());
        }
    }

    public class DownloadHandler
    {
        public string text { get; } = "";

        internal virtual void Complete()
        {
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Complete()
        {
            texture = new Texture2D(1, 1);
        }
    }
}
