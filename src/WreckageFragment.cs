using UnityEngine;

public class WreckageFragment : MonoBehaviour
{
}
