/*
 * Per-element data holder; UIComboBox reads index from each row to know which entry was clicked.
 */
using UnityEngine;

public class UIData : MonoBehaviour
{
    public int index = 0;
    public int sub_index = 0;
    bool _isSelected = false;
    public bool selected
    {
        get { return _isSelected; }
        // The setter also shows or hides sel_highlight when one is assigned.
        set
        {
            _isSelected = value;
            if (sel_highlight != null)
                sel_highlight.SetActive(value);
        }
    }
    public int int_data = 0;
    public string text_data = null;
    public GameObject go_data = null;
    public Component com_data = null;
    public object data = null;

    [SerializeField]
    public GameObject sel_highlight = null;
}
