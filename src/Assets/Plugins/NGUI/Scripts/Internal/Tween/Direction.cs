using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Direction that the tweener should take.
	/// </summary>

	[DoNotObfuscateNGUI]
	public enum Direction
	{
		/// <summary>
		/// Play tween in reverse.
		/// </summary>

		Reverse = -1,

		/// <summary>
		/// Toggle back and forth.
		/// </summary>

		Toggle = 0,

		/// <summary>
		/// Play tween forward.
		/// </summary>

		Forward = 1,
	}
}
