/*
 * Unknown is -1, so File follows as 0 and Stream as 1.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames;

namespace GooglePlayGames.BasicApi
{
    public enum VideoCaptureMode
    {
        Unknown = -1,
        File,
        Stream,
    }
}
