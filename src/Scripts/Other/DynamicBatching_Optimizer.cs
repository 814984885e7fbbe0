/*
 * Shrinks the object's local Z scale by 0.01, once, when Awake runs.
 */
using UnityEngine;




public class DynamicBatching_Optimizer : MonoBehaviour

{

	public DynamicBatching_Optimizer()

	{

		

	}

			

	void Awake ()
	{

		transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z - 0.01f);

	}

}
