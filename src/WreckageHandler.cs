using UnityEngine;

public class WreckageHandler : MonoBehaviour
{
}
