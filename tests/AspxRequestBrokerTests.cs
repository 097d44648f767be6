/*
 * Tests that calls made through the broker from a separate application domain land on a recording
 * helper in the test domain, and that the two callback delegates receive system logs and unload
 * reports. Each helper or callback call is flattened into one space-joined string in a shared
 * list, so one equality check covers both order and arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xunit;

namespace jxHost {
    public class Recorder : MarshalByRefObject, IAspxHelper {
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Joins with spaces using each value's ToString, so Add("Close", 9, false) records "Close
        /// 9 False".
        /// </summary>
        public void Add(params object[] args) {
            Calls.Add(string.Join(" ", args));
        }

        public void Close(int reqId, bool isKeepAlive) { Add("Close", reqId, isKeepAlive); }
        public void WriteSiteLog(int reqId, string log) { Add("WriteSiteLog", reqId, log); }
        /// <summary>
        /// Records only the first byte of the handle, so the array must not be empty.
        /// </summary>
        public void X_SendFile(int reqId, string path, int offset, int size, byte[] httpHandle, bool initKeep) { Add("X_SendFile", reqId, path, offset, size, httpHandle[0], initKeep); }
        public void AddCacheData(int reqId, int cacheTime, byte[] sBytes) { Add("AddCacheData", reqId, cacheTime, sBytes[0]); }
    }

    public class AspxRequestBrokerTests {
        private readonly Recorder helper = new Recorder();
        private readonly AspxRequestBroker broker;

        public AspxRequestBrokerTests() {
            broker = new AspxRequestBroker((site, key) => helper.Add("HostUnloaded", site, key), msg => helper.Add("WriteSysLog", msg), helper);
        }

        private AppDomain InSite(CrossAppDomainDelegate site) {
            // Reuses the current setup information so the new domain resolves the test assemblies
            // from the same base directory.
            AppDomain domain = AppDomain.CreateDomain("site", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("broker", broker);
            domain.DoCallBack(site);
            return domain;
        }

        [Fact]
        public void SiteCallsReachTheHelper() {
            InSite(() => {
                IAspxRequestBroker site = (IAspxRequestBroker)AppDomain.CurrentDomain.GetData("broker");
                site.XSendFile(1, "a.txt", 2, 3, new byte[] { 4 }, true);
                site.AddCacheData(5, 6, new byte[] { 7 });
                site.WriteSiteLog(8, "log");
                // The test expects ReqEnd to arrive at the helper as Close with the same id and
                // flag.
                site.ReqEnd(9, false);
            });
            Assert.Equal(new[] { "X_SendFile 1 a.txt 2 3 4 True", "AddCacheData 5 6 7", "WriteSiteLog 8 log", "Close 9 False" }, helper.Calls);
        }

        [Fact]
        public void SiteReportsReachTheCallbacks() {
            broker.WriteSysLog("sys");
            broker.HostUnloaded("site", 3);
            Assert.Equal(new[] { "WriteSysLog sys", "HostUnloaded site 3" }, helper.Calls);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CallHost() {
            HostInternalCall call = new HostInternalCall();
            call.AspNetReqEnd(7, false);
            AppDomain.CurrentDomain.SetData("id", call.GetDomainIdWithReqEndFunc());
        }

        [Fact]
        public void InternalCallsRunInTheBrokerDomain() {
            // Expects AspNetReqEnd issued in the site domain to reach the helper, and the domain
            // id reported there to be the test domain's, where the broker was created.
            AppDomain site = InSite(CallHost);
            Assert.Equal(new[] { "Close 7 False" }, helper.Calls);
            Assert.Equal(AppDomain.CurrentDomain.Id, site.GetData("id"));
        }
    }
}
