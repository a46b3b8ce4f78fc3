/*
 * On Awake, stores this object's entity in agent when that entity is an ItemAgent.
 */
using UnityEngine;

public class BehaviorDebug : MonoBehaviour
{
    public ItemAgent agent;
    private void Awake()
    {
        if (GetComponent<EntityComponent>().worldEntity is ItemAgent IBehavioral)
        {
            agent = IBehavioral;
        }
    }
}
