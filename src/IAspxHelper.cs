/*
 * The host implements this to receive what the broker forwards: request close with keep-alive,
 * site logs, file sends and cache data.
 */
namespace jxHost {
    public interface IAspxHelper {
        void Close(int reqId, bool isKeepAlive);

        void WriteSiteLog(int reqId, string log);

        void X_SendFile(int reqId, string path, int offset, int size, byte[] httpHandle, bool initKeep);
        void AddCacheData(int reqId, int cacheTime, byte[] sBytes);
    }
}
