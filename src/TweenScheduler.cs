using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One animated value for the camera flyovers. Either timed schedules, each adding a change to
/// startValue eased over its own time window, or waypoints passed through one every
/// WaypointDuration seconds along a curve smoothed through the segment midpoints.
/// </summary>
public class TweenScheduler
{
    /// <summary>
    /// Seconds spent going from one waypoint to the next.
    /// </summary>
    public const float WaypointDuration = 3f;

    private struct Schedule
    {
        public float startTime;
        public float endTime;
        public float change;
    }

    public float startValue;
    public float currentValue;
    public readonly List<float> floatTweens = new List<float>();

    private readonly List<Schedule> schedules = new List<Schedule>();

    public void Clear()
    {
        schedules.Clear();
        floatTweens.Clear();
        currentValue = startValue;
    }

    public void AddSchedule(float startTime, float endTime, float change)
    {
        schedules.Add(new Schedule { startTime = startTime, endTime = endTime, change = change });
    }

    public void AddWaypoint(float value)
    {
        floatTweens.Add(value);
    }

    /// <summary>
    /// The control point that makes a quadratic curve from start to end pass through the given
    /// point at its middle: 2 * through - (start + end) / 2.
    /// </summary>
    public static float GetControlPoint(float start, float end, float through)
    {
        return 2f * through - 0.5f * (start + end);
    }

    /// <summary>
    /// Sets currentValue for time t from the schedules; true while any schedule has not ended.
    /// </summary>
    public bool CalculateWithTime(float t)
    {
        float value = startValue;
        bool isRunning = false;
        foreach (Schedule s in schedules)
        {
            float progress = s.endTime > s.startTime ? Mathf.InverseLerp(s.startTime, s.endTime, t) : (t >= s.startTime ? 1f : 0f);
            value += s.change * Mathf.SmoothStep(0f, 1f, progress);
            if (t < s.endTime)
            {
                isRunning = true;
            }
        }
        currentValue = value;
        return isRunning;
    }

    /// <summary>
    /// Sets currentValue for time t from the waypoints: blend 0 follows the smoothed curve, 1 the
    /// straight lines between waypoints. True until the last waypoint is reached.
    /// </summary>
    public bool CalculateWithTimeAndBlend(float t, float blend)
    {
        int count = floatTweens.Count;
        if (count == 0)
        {
            currentValue = startValue;
            return false;
        }
        if (count == 1)
        {
            currentValue = floatTweens[0];
            return false;
        }
        float totalTime = (count - 1) * WaypointDuration;
        float clamped = Mathf.Clamp(t, 0f, totalTime);
        int segment = Mathf.Min(Mathf.FloorToInt(clamped / WaypointDuration), count - 2);
        float u = (clamped - segment * WaypointDuration) / WaypointDuration;

        float a = floatTweens[segment];
        float b = floatTweens[segment + 1];
        float linear = Mathf.Lerp(a, b, u);

        // Each waypoint is the control point of a curve between the midpoints beside it; the ends
        // start and finish on the first and last waypoints.
        float curve;
        if (u < 0.5f)
        {
            float before = segment > 0 ? floatTweens[segment - 1] : a;
            float start = 0.5f * (before + a);
            float end = 0.5f * (a + b);
            curve = QuadraticPoint(start, a, end, u + 0.5f);
        }
        else
        {
            float after = segment + 2 < count ? floatTweens[segment + 2] : b;
            float start = 0.5f * (a + b);
            float end = 0.5f * (b + after);
            curve = QuadraticPoint(start, b, end, u - 0.5f);
        }
        if (segment == 0 && u < 0.5f)
        {
            curve = linear;
        }
        else if (segment == count - 2 && u >= 0.5f)
        {
            curve = linear;
        }
        currentValue = Mathf.Lerp(curve, linear, blend);
        return t < totalTime;
    }

    private static float QuadraticPoint(float start, float control, float end, float u)
    {
        float inv = 1f - u;
        return inv * inv * start + 2f * inv * u * control + u * u * end;
    }
}
