/*
 * Holds a texture on a shadow-tagged collider, which ShadowAreaCollector reads when one of its
 * rays hits that collider.
 */
using UnityEngine;

public class ShadowTex : MonoBehaviour 
{
	public Texture ShadowStructure;

	void Start () 
	{

	}
	

	void Update () 
	{
	
	}
}
