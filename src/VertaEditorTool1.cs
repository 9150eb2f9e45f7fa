/*
 * A component that only holds a group parent transform and a mesh data path.
 */
using UnityEngine;

public class VertaEditorTool1 : MonoBehaviour
{
    public Transform generatorGroup = null; //用于存放多个顶点动画形成组的父类对象

    public string meshDataPath;
}
