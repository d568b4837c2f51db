/*
 * There are two options, and DoNothing is 0, so a default-initialized value means DoNothing.
 */
using UnityEngine;

namespace AnimationOrTween
{
	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
	}
}
