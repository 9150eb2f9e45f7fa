/*
 * Shows one point marker of an extrude graph and forwards left and right presses and left releases
 * on it, tagged with its index, to the owning graph. The position setter places the marker with
 * its y scaled by 10, and SetPointState picks the sprite and tint from the axis, the selection and
 * a state number.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMechaExtrudePoint : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	[NonSerialized]
	public UIMechaBoneInspectorExtrudeGraph graph;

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
	/// Stored y is in graph units and the marker is placed at ten times it, so (30, 1.5) sits at
	/// (30, 15).
	/// </summary>
	public Vector2 position
	{
		get
		{
			return this._position;
		}
		set
		{
			this._position = value;
			this.rectTrans.anchoredPosition = new Vector2(this._position.x, this._position.y * 10f);
		}
	}

	public void SetPointState(EAxis axis, int state)
	{
		// ZX uses the x colours and every other axis the z colours; selected points use the
		// selection variants.
		Color color = this.selected ? ((axis == EAxis.ZX) ? this.xSelColor : this.zSelColor) : ((axis == EAxis.ZX) ? this.xColor : this.zColor);
		if (state == 1)
		{
			this.image.sprite = this.softSprite;
			this.image.color = color;
			return;
		}
		if (state == 2)
		{
			this.image.sprite = this.hardSprite;
			this.image.color = color;
			return;
		}
		// Any state other than 1 or 2 keeps the soft sprite and darkens the tint to 0.8 when
		// selected or 0.25 otherwise, leaving alpha unchanged.
		this.image.sprite = this.softSprite;
		if (this.selected)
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
		this.image.color = color;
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
			this.graph.OnPointLeftDown(this.index, pointer);
			return;
		}
		if (pointer.button == PointerEventData.InputButton.Right)
		{
			this.graph.OnPointRightDown(this.index, pointer);
			return;
		}
	}

	public void OnPointerUp(PointerEventData pointer)
	{
		if (pointer.button == PointerEventData.InputButton.Left)
		{
			this.graph.OnPointLeftUp(this.index, pointer);
		}
		// Moving the marker to the first sibling draws it behind the other points after any button
		// release.
		base.transform.SetAsFirstSibling();
	}
}
