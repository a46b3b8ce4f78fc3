/*
 * Moves a point and a look target along a chain of child node components by time, blending
 * linearly between neighbouring nodes. CalcMetadata must run first: it rebuilds the node list from
 * the hierarchy and sets each node's prev and next links, which the lookups and the anchor drawing
 * walk. AnchorNodeForTime picks the segment for a time, and the two lookups blend across it with
 * the fraction Mathf.InverseLerp gives, so times outside the path clamp to its ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraTransformPath : MonoBehaviour
{
    public float secondsPerNode;
    public List<CameraTransformNode> cameraTransformNodes;

    void Awake()
    {
        if (DebugCommands.isCapturingAutoTrailer)
        {
            secondsPerNode = 1.0f;
            cameraTransformNodes = new List<CameraTransformNode>();
            // Awake only fills the list; the prev and next links and the node times still come
            // from CalcMetadata.
            cameraTransformNodes.AddRange(GetComponentsInChildren<CameraTransformNode>());
        }
    }

    public void DrawNodeAnchors(float timePosition, Color c)
    {
        for (int i = 0; i < cameraTransformNodes.Count; ++i)
        {
            CameraTransformNode node = cameraTransformNodes[i];

            if (null != node.nextNode)
            {
                // Debug.DrawLine with no duration shows each segment for a single frame.
                Debug.DrawLine(node.transform.position, node.nextNode.transform.position, c);
            }
        }
    }

    public void CalcMetadata()
    {
        cameraTransformNodes.Clear();
        // GetComponentsInChildren returns nodes in hierarchy order, including one on this object
        // itself, so the child order in the scene sets the path order.
        cameraTransformNodes.AddRange(GetComponentsInChildren<CameraTransformNode>());

        for (int i = 0; i < cameraTransformNodes.Count; ++i)
        {
            CameraTransformNode node = cameraTransformNodes[i];

            if (i + 1 >= cameraTransformNodes.Count)
            {
                node.nextNode = null;
            }
            else
            {
                CameraTransformNode nextNode = cameraTransformNodes[i + 1];
                node.nextNode = nextNode;
            }

            if (i == 0)
            {
                node.prevNode = null;
            }
            else
            {
                node.prevNode = cameraTransformNodes[i - 1];
            }

            // While capturing the auto trailer each node is timed at secondsPerNode after the last.
            if (DebugCommands.isCapturingAutoTrailer)
            {
                // With secondsPerNode at 1, nodes land at 0, 1, 2, ... seconds; outside capture,
                // cumulativeTime keeps whatever value it already had.
                node.cumulativeTime = i * secondsPerNode;
            }
        }
    }

    private CameraTransformNode AnchorNodeForTime(float timePosition)
    {
        // Needs cumulativeTime to rise along the list. With nodes at 0, 1 and 2 seconds, time 1.5
        // fails at node 0 (1.5 > 1) and passes at node 1 (1.5 <= 2), so node 1 anchors; any time
        // past the last node's time reaches the last node, which has no next link.
        for (int i = 0; i < cameraTransformNodes.Count; ++i)
        {
            CameraTransformNode node = cameraTransformNodes[i];

            if (null == node.nextNode)
            {
                return node;
            }

            if (timePosition <= node.nextNode.cumulativeTime)
            {
                return node;
            }
        }

        return null;
    }

    public Vector3 PositionForTime(float timePosition)
    {
        var node0 = AnchorNodeForTime(timePosition);
        var node1 = node0.nextNode;

        if (null == node1) return node0.transform.position;

        float node0_time = node0.cumulativeTime;
        float node1_time = node0.nextNode.cumulativeTime;
        // InverseLerp clamps to 0..1, so a time before node0's time yields node0's position
        // exactly.
        float timeBetweenNodes = Mathf.InverseLerp(node0_time, node1_time, timePosition);

        return Vector3.Lerp(node0.transform.position, node0.nextNode.transform.position, timeBetweenNodes);
    }

    public Vector3 TargetLookPositionForTime(float timePosition)
    {
        var node0 = AnchorNodeForTime(timePosition);
        var node1 = node0.nextNode;

        // At the end of the path the last node's look target is held, or its own position if it has none.
        if (null == node1) return null != node0.lookTarget ? node0.lookTarget.transform.position : node0.transform.position;

        float node0_time = node0.cumulativeTime;
        float node1_time = node1.cumulativeTime;
        float timeBetweenNodes = Mathf.InverseLerp(node0_time, node1_time, timePosition);

        // Blends between the two nodes' look target objects rather than between the nodes
        // themselves.
        return Vector3.Lerp(node0.lookTarget.transform.position, node1.lookTarget.transform.position, timeBetweenNodes);
    }
}
