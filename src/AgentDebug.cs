/*
 * Debug label for a conveyor. Each frame it shows the move state, path state and direction plus
 * one log line, and it turns toward the game camera. Load must come first, because Update reads
 * conveyor.
 */
using UnityEngine;

public class AgentDebug : MonoBehaviour
{
    public TextMesh textMesh;
    public TextMesh subMesh;

    public ItemConveyor conveyor;

    public void Load(ItemConveyor conveyorToLoad) {
        conveyor = conveyorToLoad;
    }

    public void Update() {
        textMesh.text = conveyor.moveState.ToString() + "-" + conveyor.pathState.ToString() + "(" + conveyor.moveDir.ToString() + ")";
        // Shows only the first log entry. A missing or empty log blanks the line.
        if (conveyor.dataLog == null || conveyor.dataLog.dataLog.Count == 0) {
            subMesh.text = string.Empty;
        }
        else {
            subMesh.text = conveyor.dataLog.dataLog[0];
        }
        // The camera-to-label direction is negated into the look target, so the label's forward
        // axis points away from the camera and the text faces the viewer.
        var directionCameraRelative = CameraManager.Instance.gameCamera.transform.position - transform.position;
        transform.LookAt(transform.position - directionCameraRelative);
    }
}
