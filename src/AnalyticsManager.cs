using UnityEngine;
using GameAnalyticsSDK;

/// <summary>
/// Sends endless-mode level start, fail and complete progression events to GameAnalytics, named
/// "Level" plus the level number.
/// </summary>
public class AnalyticsManager : SingletonGameObject<AnalyticsManager>
{
	protected override void Init()
	{
		base.Init();

		GameAnalytics.Initialize();
		GameplayManager.Instance.EventEndlessGameplayStarted += OnEndlessGameplayStarted;
		GameplayManager.Instance.EventEndlessGameplayFinished += EventEndlessGameplayFinished;
	}


	protected override void DeInit()
	{
		base.DeInit();
	}


	private void OnEndlessGameplayStarted()
	{
		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Level" + GameplayManager.Instance.EndlessModeLevel);
	}


	private void EventEndlessGameplayFinished(bool isCompleted)
	{
		if (GameplayManager.Instance.CurrentGameMode != GameplayManager.GameMode.Endless)
		{
			return;
		}
		if (isCompleted)
		{
			// The fail and complete events carry the score from the moment the finish event fires;
			// a completed level has already raised the level number.
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Level" + (GameplayManager.Instance.EndlessModeLevel - 1), GameplayManager.Instance.CurrentScore);
		}
		else
		{
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Level" + GameplayManager.Instance.EndlessModeLevel, GameplayManager.Instance.CurrentScore);
		}
	}
}
