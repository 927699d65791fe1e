/*
 * Shows the frame rate, the frame time, the lowest and highest rate seen in the current measuring
 * window, and the quality level. All of it is rebuilt into one label every frame from the unscaled
 * delta time.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    [SerializeField] private Text  m_fpsLabel;
    [SerializeField] private float m_measuringPeriod = 5.0f;
    private StringBuilder m_stringBuilder = new StringBuilder();
    /// <summary>
    /// Starts at the most negative float, so the first frame always opens a fresh window.
    /// </summary>
    private float m_measuringPeriodTimeRemaining = float.MinValue;
    private float m_minFpsPerLastPeriod = float.MaxValue;
    private float m_maxFpsPerLastPeriod = float.MinValue;
    
    private void Update()
    {
        float unscaledDeltaTime = Time.unscaledDeltaTime;
        UpdatePeriodCounters();

        // Reuses one StringBuilder by clearing it rather than allocating a new one each frame. For
        // example, a delta of 0.016 s shows FPS 62.5 and ms 16.0.
        m_stringBuilder.Length = 0;
        m_stringBuilder
            .Append("FPS: ").Append((1.0f / unscaledDeltaTime).ToString("F1"))
            .Append(", ms: ").Append((unscaledDeltaTime * 1000.0f).ToString("F1"))
            .Append(Environment.NewLine).Append("min: ").Append(m_minFpsPerLastPeriod.ToString("F1")).Append(", max: ")
            .Append(m_maxFpsPerLastPeriod.ToString("F1"))
            .Append(Environment.NewLine).Append("Quality level: ").Append(QualitySettings.GetQualityLevel());

        m_fpsLabel.text = m_stringBuilder.ToString();
    }

    private void UpdatePeriodCounters()
    {
        float unscaledDeltaTime = Time.unscaledDeltaTime;
        m_measuringPeriodTimeRemaining -= unscaledDeltaTime;
        
        // When the window runs out, min and max restart from their extremes, so the first frame of
        // the new window sets both. With a 5 s period, they cover at most the last 5 s.
        if (m_measuringPeriodTimeRemaining <= 0)
        {
            m_measuringPeriodTimeRemaining = m_measuringPeriod;
            m_minFpsPerLastPeriod = float.MaxValue;
            m_maxFpsPerLastPeriod = float.MinValue;
        }

        float currentFps = 1.0f / unscaledDeltaTime;
        
        if (currentFps < m_minFpsPerLastPeriod)
        {
            m_minFpsPerLastPeriod = currentFps;
        }
        if (currentFps > m_maxFpsPerLastPeriod)
        {
            m_maxFpsPerLastPeriod = currentFps;
        }
    }
}
