/*
 * Shows lines of debug text as pooled Text objects placed under the layout group. The pool is
 * created in Start, and ClearPanel resets it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugPanel : MenuPanel 
{
	public VerticalLayoutGroup layoutGroup;
	public GameObject textPrefab;

	public DynamicPool<Text> debugTextPool;

	private void Start()
	{
		debugTextPool = new DynamicPool<Text>(textPrefab, 10, layoutGroup.transform);
	}

	public void ClearPanel()
	{
		debugTextPool.Reset();
	}

	public void ShowBehavior(Behavior b)
	{
	}

	public void AddDebugText(string text)
	{
		// Null text is ignored and takes no pooled object.
		if(text == null)
		{ 
			return;
		}

		Text debugText = debugTextPool.PooledObject();
		debugText.text = text;
	}
}
