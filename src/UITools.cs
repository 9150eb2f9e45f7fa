using UnityEngine;
using UnityEngine.EventSystems;

namespace UITools
{
	/// <summary>
	/// Small helpers for the UI.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Makes go the UI's selected object; null clears the selection.
		/// </summary>
		public static void SelectGameObject(GameObject go)
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(go);
			}
		}
	}
}
