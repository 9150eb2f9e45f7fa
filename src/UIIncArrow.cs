/*
 * Shows an arrow for an inc level: the setter clamps the level into arrowArray, picks a size by
 * the level modulo sizeArray's length, and hides the image when the chosen sprite is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIncArrow : MonoBehaviour
{
    public int incLevel
    {
        get
        {
            return this._incLevel;
        }
        set
        {
            this._incLevel = value;
            // With five sprites, level 7 uses the last one, index 4, and level -2 uses index 0.
            // Sizes wrap instead: with three sizes, level 4 takes size 1.
            int num = (this._incLevel > 0) ? ((this._incLevel >= this.arrowArray.Length) ? (this.arrowArray.Length - 1) : this._incLevel) : 0;
            this.arrowImage.sprite = this.arrowArray[num];
            if (this.sizeArray != null && this.sizeArray.Length != 0)
            {
                this.arrowImage.rectTransform.sizeDelta = this.sizeArray[(this._incLevel > 0) ? (this._incLevel % this.sizeArray.Length) : 0];
            }
            this.arrowImage.enabled = (this.arrowImage.sprite != null);
        }
    }

    private int _incLevel;

    public Image arrowImage;

    public Sprite[] arrowArray;

    public Vector2[] sizeArray;
}
