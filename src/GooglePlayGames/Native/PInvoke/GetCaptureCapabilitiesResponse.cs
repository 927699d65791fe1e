/*
 * Wraps a native capture-capabilities response handle. It reads the response's status and
 * capability data through native VideoManager calls, and frees the handle in CallDispose.
 */
namespace GooglePlayGames.Native.PInvoke
{
    using GooglePlayGames.Native.Cwrapper;
    using System;
    using System.Runtime.InteropServices;

    internal class GetCaptureCapabilitiesResponse : BaseReferenceHolder
    {
        internal GetCaptureCapabilitiesResponse(IntPtr selfPointer) : base(selfPointer)
        {
        }

        /// <summary>
        /// Frees the native response through the VideoManager dispose call, using this holder's own
        /// pointer.
        /// </summary>
        protected override void CallDispose(HandleRef selfPointer)
        {
            GooglePlayGames.Native.Cwrapper.VideoManager.VideoManager_GetCaptureCapabilitiesResponse_Dispose(base.SelfPtr());
        }

        internal CommonErrorStatus.ResponseStatus GetStatus()
        {
            return GooglePlayGames.Native.Cwrapper.VideoManager.VideoManager_GetCaptureCapabilitiesResponse_GetStatus(base.SelfPtr());
        }

        internal bool RequestSucceeded()
        {
            // Status values above zero count as success; zero and negative values count as
            // failure.
            return (this.GetStatus() > 0);
        }

        internal NativeVideoCapabilities GetData()
        {
            return NativeVideoCapabilities.FromPointer(GooglePlayGames.Native.Cwrapper.VideoManager.VideoManager_GetCaptureCapabilitiesResponse_GetVideocapabilities(base.SelfPtr()));
        }

        /// <summary>
        /// Returns null for a zero pointer, so callers must check the result before use.
        /// </summary>
        internal static GetCaptureCapabilitiesResponse FromPointer(IntPtr pointer)
        {
            if (pointer.Equals(IntPtr.Zero))
            {
                return null;
            }
            return new GetCaptureCapabilitiesResponse(pointer);
        }
    }
}
