/*
 * Declares extern instance methods whose bodies Mono supplies once AspxRequestBroker registers
 * native targets under these names.
 */
using System.Runtime.CompilerServices;

namespace jxHost {
    public sealed class HostInternalCall {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern void AspNetReqEnd(int reqId, bool keepAlive);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern int GetDomainIdWithReqEndFunc();
    }
}
