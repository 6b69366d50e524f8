using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// What to do if the target game object is currently disabled.
	/// </summary>

	[DoNotObfuscateNGUI]
	public enum EnableCondition
	{
		/// <summary>
		/// Do nothing.
		/// </summary>

		DoNothing = 0,

		/// <summary>
		/// Enable the game object, then play the tween animation.
		/// </summary>

		EnableThenPlay = 1,

		/// <summary>
		/// Play the tween animation without enabling the game object.
		/// </summary>

		IgnoreDisabledState = 2,
	}
}
