using System;
using System.Runtime.InteropServices;

namespace B1CrystalReportsBridge
{
    /// <summary>
    /// A callback the client registers by address; FireEvent calls it with the client's user data.
    /// </summary>
    class B1CrystalReportsEvent
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void EventCallback(IntPtr userData);

        private IntPtr address = IntPtr.Zero;
        private IntPtr userData = IntPtr.Zero;

        public void SetEvent(IntPtr address, IntPtr userData)
        {
            this.address = address;
            this.userData = userData;
        }

        public void FireEvent()
        {
            if (address != IntPtr.Zero)
            {
                // Mono hands back the caller's own delegate for a pointer made from a managed delegate,
                // so it is invoked without casting it to EventCallback.
                Marshal.GetDelegateForFunctionPointer(address, typeof(EventCallback)).DynamicInvoke(userData);
            }
        }
    }

    class B1LinkButtonEvent : B1CrystalReportsEvent
    {
        public ILinkButtonInfo ButtonInfo { get; set; }
    }
}
