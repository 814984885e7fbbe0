using UnityEngine;

public class OnScreenDebugLog : MonoBehaviour
{
}
