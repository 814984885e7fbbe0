/*
 * Component with an empty Start that carries no data of its own.
 */
using UnityEngine;

public class HeroMarker : MonoBehaviour
{

    void Start()
    {
    }
   
}
