/*
 * Keeps the last-awakened group as Instance, counts any child as an open dialog, and moves itself
 * to the last sibling every frame.
 */
using UnityEngine;

public class UIDialogGroup : MonoBehaviour
{
	static UIDialogGroup _instance;
	public static UIDialogGroup Instance { get { return _instance; } private set { _instance = value; } }
	public static bool HasDialog { get { if (Instance == null) { return false; } else { return Instance.transform.childCount > 0; } } }
	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		transform.SetAsLastSibling();
	}
}
