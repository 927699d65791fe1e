/*
 * Sets up Google Play Games as Unity's Social platform, signs in the local user and reports scores
 * to two leaderboards. Scores are sent only while authenticated; asking for the leaderboard while
 * signed out queues ShowLeaderboard on a callback chain and starts sign-in, and
 * OnProcessAuthentication runs and clears that chain on success.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterManager : SingletonGameObject<GameCenterManager>
{
    private const string EndlessModeLeaderboardId = "YOUR_ENDLESS_MODE_LEADERBOARD_ID";

    private const string HardModeLeaderboardId = "YOUR_HARD_MODE_LEADERBOARD_ID";

    private Action m_onAuthenticatedSuccessfullyCallback;

    protected override void Init()
    {
        base.Init();
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config =
            new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                .Build();
        // The configuration is registered before Activate, which makes Play Games the platform
        // behind the Social calls below.
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();
        AuthenticateUser();
    }

    public void ReportScore(long score)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(score, EndlessModeLeaderboardId, OnReportScore);
        }
        else
        {
        }
    }

    public void ReportScoreHardMode(long score)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(score, HardModeLeaderboardId, OnReportScore);
        }
        else
        {
        }
    }

    public void ShowLeaderboard()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            // Each call made while signed out adds another ShowLeaderboard to the chain.
            m_onAuthenticatedSuccessfullyCallback += ShowLeaderboard;
            AuthenticateUser();
        }
    }

    private void AuthenticateUser()
    {
        Social.localUser.Authenticate(OnProcessAuthentication);
    }

    private void OnProcessAuthentication(bool success)
    {
        if (success)
        {
            // On failure the chain is kept, so queued callbacks run after a later successful
            // sign-in.
            m_onAuthenticatedSuccessfullyCallback.SafeInvoke();
            m_onAuthenticatedSuccessfullyCallback = null;
        }
    }

    private void OnReportScore(bool result)
    {

    }

    /// <summary>
    /// Calls are compiled out unless DEBUG_GAME_CENTER_MANAGER is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_GAME_CENTER_MANAGER")]
    private void Log(string message)
    {
        Debug.Log(message);
    }
}
