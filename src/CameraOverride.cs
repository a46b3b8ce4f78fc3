/*
 * Drives the main camera along a pre-sampled path while the auto-trailer capture flag is set, and
 * deactivates itself otherwise. Awake rebuilds the node objects of both CameraTransformPath
 * objects from the serialized Vector4 lists, whose w holds each follow node's time, and
 * CopyToLists writes edited nodes back into those lists. Start clears the samples, so on the first
 * Update CreateSamplePath samples the follow path every second, smooths the samples with Chaikin
 * passes and sets timePerSample. Each frame then advances progress by game time, interpolates the
 * camera and target positions from those samples, and aims the camera parent at the target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraOverride : MonoBehaviour
{
    static CameraOverride _instance;

    public static CameraOverride Instance { get { return _instance; } }

    public GameObject cameraParent;
    public GameObject cameraTarget;

    public CameraTransformPath cameraLookTargetPath;
    public CameraTransformPath cameraFollowPath;

    [Range(0, 52)]
    public float progress;

    public bool reset;

    public GameObject followNodePrefab;
    public GameObject targetNodePrefab;

    public List<Vector4> followPathPositions;
    public List<Vector4> targetPathPositions;

    public bool drawDebug;

    List<Vector3> sampledCameraPath;
    List<Vector3> sampledTargetPath;

    /// <summary>
    /// Seconds of path time between raw samples. Together with numChaikinLoops it sets
    /// timePerSample.
    /// </summary>
    private float sampleFrequency = 1f;
    private int numChaikinLoops = 2;
    /// <summary>
    /// Path time covered by one smoothed sample. It stays zero until CreateSamplePath runs.
    /// </summary>
    float timePerSample;

    private void Awake()
    {
        if(DebugCommands.isCapturingAutoTrailer)
        {
            _instance = this;

            sampledCameraPath = new List<Vector3>();
            sampledTargetPath = new List<Vector3>();

            // The main camera becomes a child sitting at the parent's origin, so moving and
            // rotating cameraParent moves and aims the camera.
            Camera.main.transform.SetParent(cameraParent.transform);
            Camera.main.transform.localPosition = Vector3.zero;

            sampleFrequency = 1f;
            numChaikinLoops = 2;
            CreateNodesFromList();

            progress = 0;

            // The sample lists are still empty here, so this places both objects at the world
            // origin.
            UpdateForTime(0);
        }
        else
        {
            // Deactivating here also keeps Start and Update from running.
            gameObject.SetActive(false);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        transform.SetAsFirstSibling();

        progress = 0;
        UpdateForTime(0);

        // Emptying the samples makes the first Update rebuild them, after both paths have run
        // CalcMetadata.
        sampledCameraPath.Clear();
        sampledTargetPath.Clear();
    }

    // Update is called once per frame
    void Update()
    {
        // A reset, from the inspector flag or F9, rewinds both the path time and the music.
        if(reset || Input.GetKeyDown(KeyCode.F9))
        {
            progress = 0;
            reset = false;

            MusicPlayer.Instance.audioSource.time = 0f;
        }

        // Music starts on the first frame where game time advances from zero, including after a
        // reset.
        if(progress == 0 && TimeManager.deltaGameTime > 0f)
        {
            MusicPlayer.Instance.BeginPlaying(MusicPlayer.Instance.backgroundMusicSongs[0]);
        }

        progress += TimeManager.deltaGameTime;

        cameraFollowPath.CalcMetadata();
        cameraLookTargetPath.CalcMetadata();

        UpdateForTime(progress);
        
        if(sampledCameraPath.Count == 0)
        {
            CreateSamplePath();
        }

        if(drawDebug)
        {
            for(int i = 0; i < sampledCameraPath.Count; i++)
            {
                Debug.DrawLine(sampledCameraPath[i], sampledTargetPath[i], Color.cyan);
            }
        }
    }

    void UpdateForTime(float p)
    {
        cameraParent.transform.position = SamplePositionForTime(p, sampledCameraPath);
        cameraTarget.transform.position = SamplePositionForTime(p, sampledTargetPath);

        cameraParent.transform.LookAt(cameraTarget.transform);

        Debug.DrawLine(cameraParent.transform.position, cameraTarget.transform.position, Color.magenta);

        cameraFollowPath.DrawNodeAnchors(p, Color.red);
        cameraFollowPath.DrawNodeAnchors(p, Color.green);
    }

    Vector3 SamplePositionForTime(float t, List<Vector3> samples)
    {
        // This also guards the division below, because timePerSample is zero before the first
        // sampling.
        if(samples.Count == 0)
        {
            return Vector3.zero;
        }

        // Example: with sampleFrequency 1 and two Chaikin passes, timePerSample is 0.25. Then t =
        // 1.1 gives sample 4 and blends 40% of the way to sample 5. Times past the last sample
        // clamp to that sample.
        int whichSample = Mathf.FloorToInt(t / timePerSample);
        if(whichSample >= samples.Count)
        {
            return samples[samples.Count - 1];
        }

        Vector3 to1 = samples[whichSample];

        if(whichSample + 1 >= samples.Count)
        {
            return to1;
        }

        Vector3 to2 = samples[whichSample + 1];
        float tBetween = (t - whichSample * timePerSample) / timePerSample;

        return Vector3.Lerp(to1, to2, tBetween);
    }

    [ContextMenu("Copy To List")]
    public void CopyToLists()
    {
        // Stores each node's world position in xyz and its cumulativeTime in w, the format
        // CreateNodesFromList reads back.
        followPathPositions.Clear();

        foreach(CameraTransformNode node in cameraFollowPath.cameraTransformNodes)
        {
            followPathPositions.Add(new Vector4(node.transform.position.x, node.transform.position.y, node.transform.position.z, node.cumulativeTime));
        }

        targetPathPositions.Clear();

        foreach(CameraTransformNode node in cameraLookTargetPath.cameraTransformNodes)
        {
            targetPathPositions.Add(new Vector4(node.transform.position.x, node.transform.position.y, node.transform.position.z, node.cumulativeTime));
        }
    }

    [ContextMenu("Sample")]
    public void CreateSamplePath()
    {
        sampledCameraPath.Clear();
        sampledTargetPath.Clear();

        // Samples times 0 to 60 inclusive, giving 61 points at the default one-second step. The
        // target samples also come from the follow path.
        for (float sampleTime = 0; sampleTime <= 60; sampleTime += sampleFrequency)
        {
            sampledCameraPath.Add(cameraFollowPath.PositionForTime(sampleTime));
            sampledTargetPath.Add(cameraFollowPath.TargetLookPositionForTime(sampleTime));
        }

        // Each pass turns n points into 2n - 2, so the defaults give 61, then 120, then 238
        // points.
        for (int i = 0; i < numChaikinLoops; i++)
        {
            Vector3[] chalkinedPoints = Chaikin(sampledCameraPath.ToArray());
            Vector3[] chalkinedTargets = Chaikin(sampledTargetPath.ToArray());
            sampledCameraPath.Clear();
            sampledTargetPath.Clear();
            sampledCameraPath.AddRange(chalkinedPoints);
            sampledTargetPath.AddRange(chalkinedTargets);
        }

        // Each pass roughly halves the spacing, so one smoothed sample spans sampleFrequency /
        // 2^passes seconds.
        timePerSample = sampleFrequency / Mathf.Pow(2, numChaikinLoops);
    }

    Vector3[] Chaikin(Vector3[] pts)
    {
        // Keeps both endpoints and replaces each interior point with two points: one at 75% of its
        // incoming segment and one at 25% of its outgoing segment. It needs at least two input
        // points. Example: (0,0,0), (4,0,0), (4,4,0) becomes (0,0,0), (3,0,0), (4,1,0), (4,4,0).
        Vector3[] chalkinedPoints = new Vector3[(pts.Length - 2) * 2 + 2];
        //始点と終点を加える
        chalkinedPoints[0] = pts[0];
       chalkinedPoints[chalkinedPoints.Length - 1] = pts[pts.Length - 1];
        int ptsCount = 1;
        for (int i = 0; i < pts.Length - 2; i++)
        {
            chalkinedPoints[ptsCount] = pts[i] + (pts[i + 1] - pts[i]) * 0.75f;
            chalkinedPoints[ptsCount + 1] = pts[i + 1] + (pts[i + 2] - pts[i + 1]) * 0.25f;
            ptsCount = ptsCount + 2;
        }

        return chalkinedPoints;
    }

    public void CreateNodesFromList()
    {
        // Destroy takes effect at the end of the frame, so the node lists are cleared separately
        // below rather than relying on the children being gone.
        foreach(Transform child in cameraFollowPath.transform)
        {
            Destroy(child.gameObject);
        }

        foreach(Transform child in cameraLookTargetPath.transform)
        {
            Destroy(child.gameObject);
        }

        cameraFollowPath.cameraTransformNodes.Clear();
        cameraLookTargetPath.cameraTransformNodes.Clear();

        foreach (Vector4 positionAndTime in followPathPositions)
        {
            GameObject go = Instantiate(followNodePrefab, cameraFollowPath.transform);
            go.transform.position = new Vector3(positionAndTime.x, positionAndTime.y, positionAndTime.z);
            CameraTransformNode node = go.GetComponent<CameraTransformNode>();
            node.cumulativeTime = positionAndTime.w;
            cameraFollowPath.cameraTransformNodes.Add(node);
        }

        foreach(Vector4 positionAndTime in targetPathPositions)
        {
            GameObject go = Instantiate(targetNodePrefab, cameraLookTargetPath.transform);
            go.transform.position = new Vector3(positionAndTime.x, positionAndTime.y, positionAndTime.z);
            CameraTransformNode node = go.GetComponent<CameraTransformNode>();
            // Target nodes get time zero, and the w stored for them is not read back.
            node.cumulativeTime = 0f;
            cameraLookTargetPath.cameraTransformNodes.Add(node);
        }

        // Follow nodes are paired with target nodes by index. A follow node without a matching
        // target gets a new target node at the world origin.
        for(int i = 0; i < followPathPositions.Count; i++)
        {
            if(i < cameraLookTargetPath.cameraTransformNodes.Count)
            {
                cameraFollowPath.cameraTransformNodes[i].lookTarget = cameraLookTargetPath.cameraTransformNodes[i].gameObject;
            }
            else
            {
                GameObject go = Instantiate(targetNodePrefab, cameraLookTargetPath.transform);
                go.transform.position = new Vector3(0,0,0);
                CameraTransformNode node = go.GetComponent<CameraTransformNode>();
                node.cumulativeTime = 0f;
                cameraLookTargetPath.cameraTransformNodes.Add(node);

                cameraFollowPath.cameraTransformNodes[i].lookTarget = go;
            }
        }
    }
}
