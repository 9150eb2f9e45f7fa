/*
 * Represents one point on a curve graph: it forwards left and right presses and left releases to
 * the owning graph along with its index, and recolors itself from its axis, selection flag and a
 * numeric state.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMechaCurvePoint : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	[NonSerialized]
	public UIMechaBoneInspectorCurveGraph graph;

	[NonSerialized]
	public int index;

	public RectTransform rectTrans;

	public Image image;

	public Sprite softSprite;

	public Sprite hardSprite;

	public Color xColor;

	public Color zColor;

	public Color xSelColor;

	public Color zSelColor;

	public bool selected;

	private Vector2 _position;

	/// <summary>
	/// Setting position also moves the RectTransform, so the cached value and the on-screen anchor
	/// stay equal.
	/// </summary>
	public Vector2 position
	{
		get
		{
			return _position;
		}
		set
		{
			_position = value;
			rectTrans.anchoredPosition = _position;
		}
	}

	public void SetPointState(EAxis axis, int state)
	{
		// The X axis uses the x colors and any other axis the z colors, taking the selected
		// variants when selected is true.
		Color color = (selected ? ((axis == EAxis.X) ? xSelColor : zSelColor) : ((axis == EAxis.X) ? xColor : zColor));
		if (state == 1)
		{
			image.sprite = softSprite;
			image.color = color;
		}
		else if (state == 2)
		{
			image.sprite = hardSprite;
			image.color = color;
		}
		else
		{
			// Any state other than 1 or 2 draws the soft sprite dimmed to 80% brightness when
			// selected and 25% otherwise, keeping alpha.
			image.sprite = softSprite;
			if (selected)
			{
				color.r *= 0.8f;
				color.g *= 0.8f;
				color.b *= 0.8f;
			}
			else
			{
				color.r *= 0.25f;
				color.g *= 0.25f;
				color.b *= 0.25f;
			}
			image.color = color;
		}
	}

	public void OnPointerEnter(PointerEventData pointer)
	{
	}

	public void OnPointerExit(PointerEventData pointer)
	{
	}

	public void OnPointerDown(PointerEventData pointer)
	{
		if (pointer.button == PointerEventData.InputButton.Left)
		{
			graph.OnPointLeftDown(index, pointer);
		}
		else if (pointer.button == PointerEventData.InputButton.Right)
		{
			graph.OnPointRightDown(index, pointer);
		}
	}

	public void OnPointerUp(PointerEventData pointer)
	{
		if (pointer.button == PointerEventData.InputButton.Left)
		{
			graph.OnPointLeftUp(index, pointer);
		}
		// Each release makes this point the first sibling, so it draws beneath the other points.
		base.transform.SetAsFirstSibling();
	}
}
