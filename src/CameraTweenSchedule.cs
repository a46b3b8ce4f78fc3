/*
 * Drives five camera values (ground X, ground Z, elevation, rotation and zoom) through one
 * TweenScheduler each, all stepped by one time value t. SetupCampaignAnimation fills the
 * schedulers in one of two ways: Init plus timed AddSchedule phases, or a chain of AddWaypoint
 * calls with blendWaypoints switched on. Run zeroes t and draws the path; each Advance then adds
 * elapsed time and re-evaluates all five schedulers, and CurrentPosition reads X and Z back with
 * the fixed height from startPosition.
 */
using UnityEngine;

// 
// This class serves to drive the position of the camera in aide with CameraAnimation along a path
// 
public class CameraTweenSchedule
{
    public Vector3 startPosition;
    public bool isRunning;
    /// <summary>
    /// Seconds since Run or the last SetTime; Advance accumulates into it.
    /// </summary>
    private float t;

    public TweenScheduler tweenSchedulePositionX;
    public TweenScheduler tweenSchedulePositionZ;
    public TweenScheduler tweenScheduleElevation;
    public TweenScheduler tweenScheduleRotation;
    public TweenScheduler tweenScheduleZoom;

    public delegate void OnComplete();
    public OnComplete onComplete;

    private static float timeTracker;
    /// <summary>
    /// Static, so this mode flag is shared by every instance; Reset clears it and the waypoint
    /// campaigns set it again after their own Reset, so Reset must come first there.
    /// </summary>
    private static bool blendWaypoints;

    public CameraTweenSchedule()
    {
        tweenSchedulePositionX = new TweenScheduler();
        tweenSchedulePositionZ = new TweenScheduler();
        tweenScheduleElevation = new TweenScheduler();
        tweenScheduleRotation = new TweenScheduler();
        tweenScheduleZoom = new TweenScheduler();
    }

    public void Reset()
    {
        tweenSchedulePositionX.Clear();
        tweenSchedulePositionZ.Clear();
        tweenScheduleElevation.Clear();
        tweenScheduleRotation.Clear();
        tweenScheduleZoom.Clear();
        t = 0;
        isRunning = false;
        blendWaypoints = false;
    }

    public void Init(Vector3 position, float elevation, float zoom, float rotation)
    {
        // Reset also turns blendWaypoints off, so the AddSchedule phases built after Init are
        // evaluated with CalculateWithTime.
        Reset();
        startPosition = position;

        // set "startValue" on the tweens, don't add tween to schedule
        tweenSchedulePositionZ.startValue = position.z;
        tweenSchedulePositionX.startValue = position.x;
        tweenScheduleElevation.startValue = elevation;
        tweenScheduleRotation.startValue = rotation;
        tweenScheduleZoom.startValue = zoom;
    }


    /// <summary>
    /// Appends one value to each of the five schedulers, keeping their lists index-aligned as long
    /// as every waypoint goes through here. The rest only draws debug markers that last 20 seconds:
    /// a white post at the waypoint, a magenta ray along its heading, and, from the third waypoint
    /// on, markers for the last three.
    /// </summary>
    void AddWaypoint(float deltaTime, Vector3 position, float elevation, float zoom, float rotation)
    {
        Debug.DrawLine(position, position + Vector3.up, Color.white, 20f);
        tweenSchedulePositionZ.AddWaypoint(position.z);
        tweenSchedulePositionX.AddWaypoint(position.x);
        tweenScheduleElevation.AddWaypoint(elevation);
        tweenScheduleRotation.AddWaypoint(rotation);
        tweenScheduleZoom.AddWaypoint(zoom);

        // Rotation is a yaw in degrees about the vertical axis; for example 90 turns
        // Vector3.forward to point along +X.
        Quaternion rot = Quaternion.Euler(new Vector3(0f, rotation, 0f));
        Debug.DrawRay(position, rot * Vector3.forward * 3, Color.magenta, 20);

        // Index of the waypoint just added, read from the Z list since all five grow together; on
        // the third call idx is 2 and the triple is 0, 1, 2.
        int idx = tweenSchedulePositionZ.floatTweens.Count - 1;

        if (idx >= 2)
        {
            // 2. Draw intersections of direct control lines
            // precalculate control indices
            int prevPrevIdx = idx - 2;
            int prevIdx = idx - 1;
            int currIdx = idx;

            // components individually for debugging
            float c1x = tweenSchedulePositionX.floatTweens[prevPrevIdx];
            float c2x = tweenSchedulePositionX.floatTweens[prevIdx];
            float c3x = tweenSchedulePositionX.floatTweens[currIdx];

            float c1z = tweenSchedulePositionZ.floatTweens[prevPrevIdx];
            float c2z = tweenSchedulePositionZ.floatTweens[prevIdx];
            float c3z = tweenSchedulePositionZ.floatTweens[currIdx];

            // 2.1 X Component : x1,x2 lines - skip z component
            float start_x = c1x;
            float end_x = c3x;
            // X and Z are handled as two separate one-dimensional curves, each through the values
            // of the three most recent waypoints, with the middle value turned into a control
            // value.
            float control_x = TweenScheduler.GetControlPoint(start_x, end_x, c2x);

            // 2.2 Z Component : z1,z2 lines - skip x component
            float start_z = c1z;
            float end_z = c3z;
            float control_z = TweenScheduler.GetControlPoint(start_z, end_z, c2z);

            // 2.3 Draw control tangents
            Vector3 startControl = new Vector3(start_x, position.y, start_z);
            // The cyan post marks the start of the triple and the taller magenta post the combined
            // control point; both take the new waypoint's height.
            Debug.DrawLine(startControl, startControl + Vector3.up * 3, Color.cyan, 20);

            Vector3 centerControl = new Vector3(control_x, position.y, control_z);
            Debug.DrawLine(centerControl, centerControl + Vector3.up * 5, Color.magenta, 20);
        }
    }

    public void SetupCampaignAnimation(int campaignNum)
    {
        // Campaign numbers 1, 2, 3, 4, 6 and 7 have paths of their own; every other number, 5 and
        // 8 among them, falls to the last branch.
        if (campaignNum == 1)
        {
            // CAMPAIGN 1 : DINOSAUR
            // Everything is synchronized to match rotation lerp as it
            // begins its descent down, and then its the steepest descent around
            // time 3.33 - 4.66 or half t

            // Start centered on ramp, looking at river, looking up slightly
            Init(new Vector3(3f, 5f, -100f), 2, -1, 0);

            // Move forward slowly pre-timestep : 0 - 6
            tweenSchedulePositionZ.AddSchedule(0f, 6, 2f);

            // Move above wind turbine quickly : 8 - 12 second phase
            tweenSchedulePositionZ.AddSchedule(8f, 12f, -3f);
            tweenSchedulePositionX.AddSchedule(8f, 12f, -1.5f);

            // rotate and slide right : 4.5 - 12 second phase
            tweenScheduleRotation.AddSchedule(4.5f, 12f, 35f - 360);

            // begin descent after dinosaur : 1 - 4 second phase
            tweenScheduleElevation.AddSchedule(1.0f, 4f, 10);

            // descend as you spot dino : 4 - 6.5 second phase
            tweenScheduleElevation.AddSchedule(4.0f, 6.5f, 55);

            // slowly rise back up : 8 - 12 second phase
            tweenScheduleElevation.AddSchedule(8f, 12f, 42);

            // Zoom out while descending after dino
            tweenScheduleZoom.AddSchedule(4f, 7f, -2f);

            tweenScheduleZoom.AddSchedule(8f, 12f, -0.9f);

        }
        else if (campaignNum == 2)
        {
            // CAMPAIGN 2 : FOG
            float duration = 7f;

            // Start lined up with a clear shot of the ghosts
            Init(new Vector3(-50, 5, -4), 22, -6, 120);

            // phase 1 : moves back
            tweenSchedulePositionX.AddSchedule(0, duration, -6f);
            tweenSchedulePositionZ.AddSchedule(0, duration, -3f);

            // phase 2 : zooms out a little, elevates
            tweenScheduleElevation.AddSchedule(0, duration, 35f);
            tweenScheduleZoom.AddSchedule(0, duration, -1.5f);

            // phase 3 : rotates a little
            tweenScheduleRotation.AddSchedule(0, duration, 65f);
        }
        else if (campaignNum == 3)
        {
            // CAMPAIGN 3 : HOUSE
            float duration = 8f;

            Init(new Vector3(-15f, 5f, -60f), 22, -4.5f, 30);

            tweenSchedulePositionX.AddSchedule(0, duration, 9);
            tweenSchedulePositionZ.AddSchedule(0, duration, 13);
            tweenScheduleElevation.AddSchedule(0, 6, 35);
            tweenScheduleElevation.AddSchedule(0, duration, 30);
            tweenScheduleZoom.AddSchedule(0, duration, -1.2f);
            tweenScheduleRotation.AddSchedule(2, duration, -120);
        }
        else if (campaignNum == 4)
        {
            // CAMPAIGN 4 : CAVE
            Reset();
            // The waypoint paths skip Init, so they call Reset themselves and set startPosition
            // directly; that same startPosition is then passed as the first waypoint.
            timeTracker = 0;
            blendWaypoints = true;

            startPosition = new Vector3(-27f, 5f, -108f);

            AddWaypoint(2, startPosition, 13.5f, -0.3f, 68);
            AddWaypoint(4, new Vector3(8f, 5f, -98f), 13.5f, -0.3f, 22);
            AddWaypoint(4, new Vector3(17f, 5f, -58f), 10.3f, -0.2f, 40);
            AddWaypoint(4, new Vector3(40f, 5f, -32f), 10f, -0.1f, 40);
            AddWaypoint(4, new Vector3(52f, 5f, -19f), 10f, -0.2f, -1.8f);
            AddWaypoint(4, new Vector3(56f, 5f, -1.4f), 20f, -0.4f, -35.4f);
            AddWaypoint(2, new Vector3(55f, 5f, 15f), 38f, -1.5f, -80.6f);
            AddWaypoint(2, new Vector3(49, 5f, 13.7f), 38f, -2.7f, -139);
        }
        else if (campaignNum == 6)
        {
            // CAMPAIGN 6 : MEMORY
            Reset();
            timeTracker = 0;
            blendWaypoints = true;

            startPosition = new Vector3(-142, 5, -140);
            // This local t hides the field of the same name only inside this branch.
            float t = 2.5f;

            AddWaypoint(3, startPosition, 20, -3.5f, 45);
            AddWaypoint(3, new Vector3(-122, 5, -130f), 10, -3.0f, 45);
            AddWaypoint(t, new Vector3(-75, 5, -120), 15, -3.0f, 90);
            AddWaypoint(t, new Vector3(0, 5, -120), 20, -3.0f, 65);
            AddWaypoint(t, new Vector3(40, 5, -120), 30, -3.0f, 20);
            AddWaypoint(t, new Vector3(120, 5, -60), 30, -4.0f, -30);
            AddWaypoint(t, new Vector3(120, 5, 0), 30, -5f, -75);
            AddWaypoint(t, new Vector3(120, 5, 60), 30, -6f, -110);
            AddWaypoint(t, new Vector3(80, 5, 100), 30, -5f, -150);
            AddWaypoint(t, new Vector3(0, 5, 120), 30, -4.0f, -210);
            AddWaypoint(t, new Vector3(-50, 5, 100), 30, -4.0f, -245);
            AddWaypoint(t, new Vector3(-70, 5, 50), 30, -4.0f, -275);
            AddWaypoint(t, new Vector3(-50, 5, -10), 30, -3.5f, -295);
            AddWaypoint(5.0f, new Vector3(-1, 5, -1), 40, -3, -335);
        }
        else if (campaignNum == 7)
        {
            // CAMPAIGN 7 : FOREST
            Reset();
            timeTracker = 0;
            blendWaypoints = true;
            startPosition = new Vector3(173f, 5f, -237f);

            // start facing campsite from farside bridge                 
            AddWaypoint(3, startPosition, 10f, -1, -30);
            // advance along bridge
            AddWaypoint(3, new Vector3(150, 5, -180), 12, -1.5f, -50);
            AddWaypoint(3, new Vector3(90, 5, -135), 15, -1.5f, -60);
            AddWaypoint(3, new Vector3(-70, 5, -135), 15, -2, -75);

            AddWaypoint(3, new Vector3(-170f, 5, -110), 30, -2, 0);
            AddWaypoint(3, new Vector3(-200, 5, -20), 30, -2, 30);
            AddWaypoint(3, new Vector3(-100, 5, 60), 25, -2f, 50);
            AddWaypoint(3, new Vector3(18, 5, 58), 20, -2f, 110);
            // Same position as the waypoint before it, so only the rotation moves, from 110 to
            // 180.
            AddWaypoint(3, new Vector3(18, 5, 58), 20, -2f, 180);

            AddWaypoint(3, new Vector3(0, 5, 0), 30, -3f, 250);
            // Rotation is passed unwrapped, so this path ends at 370 degrees, past a full turn.
            AddWaypoint(3, new Vector3(-27, 5, -58), 20, -3f, 370);
        }
        else
        {
            // CAMPAIGN 0 - FREE PLAY (and any campaign without its own path)
            // Identical to Campaign 2.

            // Start lined up with a clear shot of the ghosts
            float duration = 7f;
            Init(new Vector3(-50, 5, -4), 22, -6, 120);

            // phase 1 : moves back
            tweenSchedulePositionX.AddSchedule(0, duration, -6f);
            tweenSchedulePositionZ.AddSchedule(0, duration, -3f);

            // phase 2 : zooms out a little, elevates
            tweenScheduleElevation.AddSchedule(0, duration, 35f);
            tweenScheduleZoom.AddSchedule(0, duration, -1.5f);

            // phase 3 : rotates a little
            tweenScheduleRotation.AddSchedule(0, duration, 65f);
        }
    }

    /// <summary>
    /// Samples X, Z and rotation every 0.01 s for 20 s twice, first with blend 1 and then with
    /// blend 0, drawing each pass for 20 seconds; the schedulers are left evaluated at the last
    /// sample.
    /// </summary>
    void DebugPath()
    {
        Vector3 prev = Vector3.zero;
        for (float t = 0; t < 20; t += 0.01f)
        {
            tweenSchedulePositionZ.CalculateWithTimeAndBlend(t, 1f);
            tweenSchedulePositionX.CalculateWithTimeAndBlend(t, 1f);
            tweenScheduleRotation.CalculateWithTimeAndBlend(t, 1f);

            Vector3 next = new Vector3(tweenSchedulePositionX.currentValue, startPosition.y, tweenSchedulePositionZ.currentValue);
            
            // Alternates colour each second: t = 2.7 gives 0.7 / 2 = 0.35, the first colour; t =
            // 3.4 gives 1.4 / 2 = 0.7, the second.
            if (((t % 2) / 2) <= 0.5f)
            {
                Debug.DrawLine(prev, next, Color.green, 20);
            }
            else
            {
                Debug.DrawLine(prev, next, Color.yellow, 20);
            }

            // The two-argument Vector3 constructor sets z to 0, so this is a pure yaw.
            Quaternion rot = Quaternion.Euler(new Vector3(0f, tweenScheduleRotation.currentValue));
            Debug.DrawRay(next, rot * Vector3.forward, Color.gray, 20);

            prev = next;
        }

        prev = Vector3.zero;
        for (float t = 0; t < 20; t += 0.01f)
        {
            tweenSchedulePositionZ.CalculateWithTimeAndBlend(t, 0f);
            tweenSchedulePositionX.CalculateWithTimeAndBlend(t, 0f);
            tweenScheduleRotation.CalculateWithTimeAndBlend(t, 0f);

            Vector3 next = new Vector3(tweenSchedulePositionX.currentValue, startPosition.y, tweenSchedulePositionZ.currentValue);

            if (((t % 2) / 2) <= 0.5f)
            {
                Debug.DrawLine(prev, next, Color.blue, 20);
            }
            else
            {
                Debug.DrawLine(prev, next, Color.red, 20);
            }

            Quaternion rot = Quaternion.Euler(new Vector3(0f, tweenScheduleRotation.currentValue));
            Debug.DrawRay(next, rot * Vector3.forward, Color.white, 20);

            prev = next;
        }
    }

    /// <summary>
    /// Every scheduler is given the accumulated t, not deltaTime. isRunning is cleared and then
    /// OR-ed, so it ends true only if at least one scheduler returns true; the mode flag picks the
    /// blended call, with blend 0, for waypoint paths.
    /// </summary>
    public void Advance(float deltaTime)
    {
        t += deltaTime;

        if (blendWaypoints)
        {
            isRunning = false;
            isRunning |= tweenSchedulePositionZ.CalculateWithTimeAndBlend(t, 0f);
            isRunning |= tweenSchedulePositionX.CalculateWithTimeAndBlend(t, 0f);
            isRunning |= tweenScheduleElevation.CalculateWithTimeAndBlend(t, 0f);
            isRunning |= tweenScheduleRotation.CalculateWithTimeAndBlend(t, 0f);
            isRunning |= tweenScheduleZoom.CalculateWithTimeAndBlend(t, 0f);
        }
        else
        {
            isRunning = false;
            isRunning |= tweenSchedulePositionZ.CalculateWithTime(t);
            isRunning |= tweenSchedulePositionX.CalculateWithTime(t);
            isRunning |= tweenScheduleElevation.CalculateWithTime(t);
            isRunning |= tweenScheduleRotation.CalculateWithTime(t);
            isRunning |= tweenScheduleZoom.CalculateWithTime(t);
        }

    }

    /// <summary>
    /// Only moves the clock; values change on the next Advance, which adds its own delta on top.
    /// </summary>
    public void SetTime(float time)
    { 
        t = time;
    }

    public void Run()
    {
        // Forced true so a caller polling isRunning sees the schedule as running until the first
        // Advance recomputes it.
        isRunning = true;
        t = 0;
        // The debug sweep runs on every start and re-evaluates the X, Z and rotation schedulers;
        // Advance evaluates them again at t.
        DebugPath();
    }

    public void Complete()
    {
        // Invokes the callback only if one is set; t and isRunning are left as they are.
        if (onComplete != null) onComplete();
    }

    public Vector3 CurrentPosition()
    {
        // Height always comes from startPosition; elevation and zoom stay in their schedulers'
        // currentValue and are not part of this vector.
        return new Vector3(tweenSchedulePositionX.currentValue, startPosition.y, tweenSchedulePositionZ.currentValue);
    }
}
