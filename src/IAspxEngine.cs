/*
 * Declares a hosted engine's surface: processing requests from addresses passed as long, channel
 * and time setup, OWIN configuration, unloading, and read-only limits and paths.
 */
using System;
using System.Collections;

namespace jxHost {
    public interface IAspxEngine {
        void UnloadAspxHost();

        ArrayList AspxExtFromWebconfig { get; }

        string[] TempDirPaths { get; }
        int MaxRequestLength { get; }

        AppDomain Domain { get; }

        int HostKey { get; }

        void ProcessRequest(long ptr);
        void SetChannels(long m, long c, long d, long t);

        void OwinInit(string config);

        IntPtr GetAspProcessFunction();
        void SetTimeAddress(long addr);
    }
}
