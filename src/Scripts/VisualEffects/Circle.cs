/*
 * Shows or hides the circle's fill object.
 */
using UnityEngine;

public class Circle : MonoBehaviour {

    [SerializeField]
    GameObject m_fill;

    public void	Active ( bool isActive )
    {
        m_fill.SetActive( isActive );
    }
}
