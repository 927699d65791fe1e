/*
 * Shares a screenshot on Android. ShareScreenshot runs one coroutine at a time; the coroutine
 * shows a lock screen, replaces any old screenshot file, captures a new one and opens Android's
 * share chooser with the image and a message. The coroutine field guards against overlapping
 * requests and is cleared in the finally block. A second path passes a SocialSharingStruct by
 * reference to a natively linked showSocialSharing function.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

public class SharingManager : SingletonGameObject<SharingManager>
{
    private const string ScreenshotName = "screenshot.png";
    private const string Topic = "Smash Rings";
    private const string Message = "Can you beat my score?";
    private const string Link = "";

    /// <summary>
    /// "__Internal" binds to native code linked into the player itself rather than a separate
    /// library.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void showSocialSharing(ref SocialSharingStruct conf);

    private Coroutine m_currentSharingCoroutine;
    private UILockScreen m_currentLockScreen;

    public struct SocialSharingStruct
    {
        public string text;
        public string url;
        public string image;
        public string subject;
    } 

    public void ShareScreenshot()
    {
        // Requests made while a share is already running are ignored.
        if (m_currentSharingCoroutine == null)
        {
            m_currentSharingCoroutine = StartCoroutine(ShareScreenshotCoroutine());
        }
    }

    private IEnumerator ShareScreenshotCoroutine()
    {
        m_currentLockScreen = UILockScreen.Show();
        // Show is called a second time when the first call returns null.
        if(m_currentLockScreen == null)
        {
            m_currentLockScreen = UILockScreen.Show();
        }

        string screenshotPath = Path.Combine(Application.persistentDataPath, ScreenshotName);
        // The old file is deleted first, so the wait after the capture ends only once the new file
        // exists.
        if (File.Exists(screenshotPath))
        {
            File.Delete(screenshotPath);
            while (File.Exists(screenshotPath))
            {
                yield return null;
            }
        }

        // On mobile players Unity writes a relative capture name under persistentDataPath, which
        // is the path polled below.
        ScreenCapture.CaptureScreenshot(ScreenshotName);
        while (!File.Exists(screenshotPath))
        {
            yield return null;
        }

        // Waits one more second after the file appears, before handing it to another app.
        yield return new WaitForSeconds(1f);

        try
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + screenshotPath);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), Message + System.Environment.NewLine + Link);
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, Topic);
            currentActivity.Call("startActivity", jChooser);
        }
        finally
        {
            if(m_currentLockScreen != null)
            {
                m_currentLockScreen.Close();
                m_currentLockScreen = null;
            }

            // Cleared last so ShareScreenshot accepts a new request only after the chooser has been
            // launched, or the Java calls have thrown.
            m_currentSharingCoroutine = null;
        }
    }

    private void CallSocialShare(string text, string subject, string img, string url)
    {
        SocialSharingStruct conf = new SocialSharingStruct();
        conf.text = text;
        conf.subject = subject;
        conf.image = img;
        conf.url = url;
        // All four strings of the struct reach the native function by reference.
        showSocialSharing(ref conf);
    }
}
