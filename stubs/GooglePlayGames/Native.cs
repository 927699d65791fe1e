// Stand-in for the Google Play Games plugin's native layer (GooglePlayGames.Native.PInvoke and
// .Cwrapper) as far as the fragments in src/GooglePlayGames/Native need it. There is no native
// library here: the video manager functions answer with a failure status and no data.
using System;
using System.Runtime.InteropServices;

namespace GooglePlayGames.Native.PInvoke
{
    internal class PlatformConfiguration
    {
    }

    /// <summary> Holds a native handle that a subclass hands back through CallDispose. </summary>
    internal abstract class BaseReferenceHolder
    {
        private readonly HandleRef m_selfPointer;

        protected BaseReferenceHolder(IntPtr pointer)
        {
            m_selfPointer = new HandleRef(this, pointer);
        }

        protected HandleRef SelfPtr()
        {
            return m_selfPointer;
        }

        protected abstract void CallDispose(HandleRef selfPointer);
    }

    internal class NativeVideoCapabilities
    {
        private NativeVideoCapabilities()
        {
        }

        internal static NativeVideoCapabilities FromPointer(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
            {
                return null;
            }
            return new NativeVideoCapabilities();
        }
    }
}

namespace GooglePlayGames.Native.Cwrapper
{
    internal static class CommonErrorStatus
    {
        internal enum ResponseStatus
        {
            InternalError = -1
        }
    }

    internal static class VideoManager
    {
        internal static void VideoManager_GetCaptureCapabilitiesResponse_Dispose(HandleRef self)
        {
        }

        internal static CommonErrorStatus.ResponseStatus VideoManager_GetCaptureCapabilitiesResponse_GetStatus(HandleRef self)
        {
            return CommonErrorStatus.ResponseStatus.InternalError;
        }

        internal static IntPtr VideoManager_GetCaptureCapabilitiesResponse_GetVideocapabilities(HandleRef self)
        {
            return IntPtr.Zero;
        }
    }
}
