/*
 * Lets code in a hosted application domain call back to the host. A remotable IAspxRequestBroker
 * forwards file sends, cache data and site logs to an IAspxHelper, and forwards system-log and
 * unload notices to the two callbacks given at construction. The constructor also registers two
 * private methods with the Mono runtime as the bodies of HostInternalCall's extern methods, so a
 * request end reaches IAspxHelper.Close either through the interface or through that internal
 * call.
 */
using System;
using System.Runtime.InteropServices;

namespace jxHost {
    public interface IAspxRequestBroker {
        void XSendFile(int reqId, string path, int offset, int size, byte[] httpHandle, bool initKeep);
        void AddCacheData(int reqId, int time, byte[] sBytes);
        void WriteSysLog(string msg);

        void HostUnloaded(string siteName, int hostKey);
        void WriteSiteLog(int reqId, string log);

        [System.Security.SuppressUnmanagedCodeSecurity]
        void ReqEnd(int reqId, bool isKeep);
    }

    public delegate void HostUnloadCallback(string siteName, int hostKey);
    public delegate void WriteSysLogCallback(string msg);

    public sealed class AspxRequestBroker : MarshalByRefObject, IAspxRequestBroker {
        private readonly HostUnloadCallback unloadCallback;
        private readonly WriteSysLogCallback writeSysLog;
        private readonly IAspxHelper aspHelper;
        /// <summary>
        /// These are kept in fields so the delegates stay reachable while Mono holds their function
        /// pointers; a collected delegate would leave the runtime calling a dangling pointer.
        /// </summary>
        private readonly Action<IntPtr, int, bool> endCall;
        private readonly Func<IntPtr, int> idCall;

        public AspxRequestBroker(HostUnloadCallback hostUnloadFunc, WriteSysLogCallback writeSysLogFunc, IAspxHelper aspHelper) {
            unloadCallback = hostUnloadFunc;
            writeSysLog = writeSysLogFunc;
            this.aspHelper = aspHelper;

            endCall = ReqEnd;
            IntPtr handleEnd = Marshal.GetFunctionPointerForDelegate(endCall);
            // This must run before anything calls HostInternalCall.AspNetReqEnd, which the runtime
            // resolves by this exact Namespace.Type::Method name.
            MonoAddInternalCall("jxHost.HostInternalCall::AspNetReqEnd", handleEnd);

            idCall = GetDomainIdWithReqEnd;
            IntPtr handleId = Marshal.GetFunctionPointerForDelegate(idCall);
            MonoAddInternalCall("jxHost.HostInternalCall::GetDomainIdWithReqEndFunc", handleId);
        }

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so idle remote proxies are not
        /// disconnected.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }

        public void XSendFile(int reqId, string path, int offset, int size, byte[] httpHandle, bool initKeep) {
            aspHelper.X_SendFile(reqId, path, offset, size, httpHandle, initKeep);
        }

        public void AddCacheData(int reqId, int time, byte[] sBytes) {
            aspHelper.AddCacheData(reqId, time, sBytes);
        }

        public void WriteSysLog(string msg) {
            writeSysLog(msg);
        }

        public void HostUnloaded(string siteName, int hostKey) {
            unloadCallback(siteName, hostKey);
        }

        public void WriteSiteLog(int reqId, string log) {
            aspHelper.WriteSiteLog(reqId, log);
        }

        public void ReqEnd(int reqId, bool isKeep) {
            aspHelper.Close(reqId, isKeep);
        }

        /// <summary>
        /// Mono passes the HostInternalCall object first to instance internal calls; it is ignored,
        /// and the result is the Id of the calling thread's current domain.
        /// </summary>
        private int GetDomainIdWithReqEnd(IntPtr instance) {
            return AppDomain.CurrentDomain.Id;
        }

        /// <summary>
        /// This is the internal-call target and does the same as the public ReqEnd, with an extra
        /// leading pointer for the instance.
        /// </summary>
        private void ReqEnd(IntPtr instance, int reqId, bool isKeep) {
            aspHelper.Close(reqId, isKeep);
        }

        [DllImport("__Internal", EntryPoint = "mono_add_internal_call", SetLastError = true)]
        private static extern void MonoAddInternalCall([MarshalAs(UnmanagedType.LPStr)] string internalFuncName, [MarshalAs(UnmanagedType.FunctionPtr)] IntPtr funcPtr);
    }
}
