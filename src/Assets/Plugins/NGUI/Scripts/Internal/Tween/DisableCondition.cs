using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// What to do with the game object once it's done playing.
	/// </summary>

	[DoNotObfuscateNGUI]
	public enum DisableCondition
	{
		/// <summary>
		/// Disable the tweened game object.
		/// </summary>

		DisableAfterReverse = -1,

		/// <summary>
		/// Do not disable the tweened game object ever.
		/// </summary>

		DoNotDisable = 0,

		/// <summary>
		/// Disable the tweened game object after you play it in the forward direction.
		/// </summary>

		DisableAfterForward = 1,
	}
}
