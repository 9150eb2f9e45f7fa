using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Modal message box with a title, a message and one or two buttons, each calling its response
/// and then closing the box. Open boxes are stacked, so Escape can close the top one.
/// </summary>
public class UIMessageBox : MonoBehaviour
{
	public delegate void Response();

	/// <summary>Box types; the type picks the icon shown beside the message.</summary>
	public const int INFO = 0;

	public const int QUESTION = 2;

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Text messageText;

	[SerializeField]
	private Text button1Text;

	[SerializeField]
	private Text button2Text;

	[SerializeField]
	private Button button1;

	[SerializeField]
	private Button button2;

	[SerializeField]
	private Image[] typeIcons;

	private int type;

	private Response response1;

	private Response response2;

	private bool closed;

	private static readonly List<UIMessageBox> openedBoxes = new List<UIMessageBox>();

	public static UIMessageBox Show(string title, string message, string btn1Text, int type)
	{
		return UIMessageBox.Show(title, message, btn1Text, null, type, null, null);
	}

	public static UIMessageBox Show(string title, string message, string btn1Text, int type, Response resp1)
	{
		return UIMessageBox.Show(title, message, btn1Text, null, type, resp1, null);
	}

	/// <summary>
	/// A null btn2Text shows a single button. The first button is the one Escape presses.
	/// </summary>
	public static UIMessageBox Show(string title, string message, string btn1Text, string btn2Text, int type, Response resp1, Response resp2)
	{
		UIMessageBox prefab = Resources.Load<UIMessageBox>("UI/Message Box");
		Transform parent = (UIRoot.instance != null && UIRoot.instance.overlayCanvasTop != null) ? UIRoot.instance.overlayCanvasTop.transform : null;
		UIMessageBox box;
		if (prefab != null)
		{
			box = UnityEngine.Object.Instantiate<UIMessageBox>(prefab, parent);
		}
		else
		{
			GameObject gameObject = new GameObject("Message Box");
			if (parent != null)
			{
				gameObject.transform.SetParent(parent, false);
			}
			box = gameObject.AddComponent<UIMessageBox>();
		}
		box.Set(title, message, btn1Text, btn2Text, type, resp1, resp2);
		return box;
	}

	/// <summary>
	/// Presses the first button of the box opened last; false when no box is open.
	/// </summary>
	public static bool CloseTopMessage()
	{
		for (int i = UIMessageBox.openedBoxes.Count - 1; i >= 0; i--)
		{
			UIMessageBox box = UIMessageBox.openedBoxes[i];
			if (box == null)
			{
				UIMessageBox.openedBoxes.RemoveAt(i);
				continue;
			}
			box.OnButton1Click();
			return true;
		}
		return false;
	}

	private void Set(string title, string message, string btn1Text, string btn2Text, int _type, Response resp1, Response resp2)
	{
		this.type = _type;
		this.response1 = resp1;
		this.response2 = resp2;
		this.closed = false;
		if (this.titleText != null)
		{
			this.titleText.text = title;
		}
		if (this.messageText != null)
		{
			this.messageText.text = message;
		}
		if (this.button1Text != null)
		{
			this.button1Text.text = btn1Text;
		}
		if (this.button2Text != null)
		{
			this.button2Text.text = btn2Text;
		}
		if (this.button1 != null)
		{
			this.button1.onClick.AddListener(this.OnButton1Click);
		}
		if (this.button2 != null)
		{
			this.button2.gameObject.SetActive(btn2Text != null);
			this.button2.onClick.AddListener(this.OnButton2Click);
		}
		if (this.typeIcons != null)
		{
			for (int i = 0; i < this.typeIcons.Length; i++)
			{
				if (this.typeIcons[i] != null)
				{
					this.typeIcons[i].gameObject.SetActive(i == this.type);
				}
			}
		}
		base.gameObject.SetActive(true);
		UIMessageBox.openedBoxes.Add(this);
	}

	public void OnButton1Click()
	{
		if (this.closed)
		{
			return;
		}
		this.FadeOut();
		if (this.response1 != null)
		{
			this.response1();
		}
	}

	private void OnButton2Click()
	{
		if (this.closed)
		{
			return;
		}
		this.FadeOut();
		if (this.response2 != null)
		{
			this.response2();
		}
	}

	/// <summary>
	/// Closes the box without calling any response.
	/// </summary>
	public void FadeOut()
	{
		if (this.closed)
		{
			return;
		}
		this.closed = true;
		UIMessageBox.openedBoxes.Remove(this);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnDestroy()
	{
		UIMessageBox.openedBoxes.Remove(this);
	}
}
