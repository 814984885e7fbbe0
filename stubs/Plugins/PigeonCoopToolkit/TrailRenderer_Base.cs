// Stand-in for PigeonCoop's TrailRenderer_Base (PigeonCoopToolkit.Effects.Trails): keeps whether it emits; draws nothing.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
	public class TrailRenderer_Base : MonoBehaviour
	{
		public bool Emit = true;
	}
}
