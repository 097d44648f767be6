/*
 * Console demo that builds a request broker in the default domain, wired to console-printing
 * callbacks and a console helper, then runs a routine inside a second application domain that
 * drives the broker. The broker and the file arguments reach that domain through domain data, and
 * each call prints a line showing which calls came back.
 */
using System;

namespace jxHost {
    /// <summary>
    /// Derives from MarshalByRefObject so calls made from the site domain come back to this
    /// instance in the creating domain instead of a copy.
    /// </summary>
    public class ConsoleHelper : MarshalByRefObject, IAspxHelper {
        public void Close(int reqId, bool isKeepAlive) { Console.WriteLine("Close {0} {1}", reqId, isKeepAlive); }
        public void WriteSiteLog(int reqId, string log) { Console.WriteLine("WriteSiteLog {0} {1}", reqId, log); }
        public void X_SendFile(int reqId, string path, int offset, int size, byte[] httpHandle, bool initKeep) { Console.WriteLine("X_SendFile {0} {1} {2} {3} {4} {5}", reqId, path, offset, size, httpHandle.Length, initKeep); }
        public void AddCacheData(int reqId, int cacheTime, byte[] sBytes) { Console.WriteLine("AddCacheData {0} {1} {2}", reqId, cacheTime, sBytes.Length); }
    }

    public static class Program {
        public static void Main(string[] args) {
            AspxRequestBroker broker = new AspxRequestBroker((site, key) => Console.WriteLine("HostUnloaded {0} {1}", site, key), msg => Console.WriteLine("WriteSysLog " + msg), new ConsoleHelper());
            AppDomain domain = AppDomain.CreateDomain("site");
            domain.SetData("broker", broker);
            domain.SetData("files", args);
            domain.DoCallBack(Site);
        }

        private static void Site() {
            IAspxRequestBroker broker = (IAspxRequestBroker)AppDomain.CurrentDomain.GetData("broker");
            string[] files = (string[])AppDomain.CurrentDomain.GetData("files");
            // Each path gets a request id equal to its index, so two arguments yield ids 0 and 1,
            // and each send is followed by ending that request.
            for (int i = 0; i < files.Length; i++) {
                broker.XSendFile(i, files[i], 0, 0, new byte[8], true);
                broker.ReqEnd(i, true);
            }
            broker.WriteSiteLog(0, "site log");
            broker.WriteSysLog("system log");
            HostInternalCall call = new HostInternalCall();
            // Uses files.Length as the id, which is one past the last file's id.
            call.AspNetReqEnd(files.Length, false);
            Console.WriteLine("host domain {0}, site domain {1}", call.GetDomainIdWithReqEndFunc(), AppDomain.CurrentDomain.Id);
            broker.HostUnloaded(AppDomain.CurrentDomain.FriendlyName, 1);
        }
    }
}
