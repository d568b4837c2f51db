/*
 * Values run -1, 0, 1: DisableAfterReverse is -1, DoNotDisable 0, DisableAfterForward 1.
 */
using UnityEngine;

namespace AnimationOrTween
{
public enum DisableCondition
{
	DisableAfterReverse = -1,
	DoNotDisable,
	DisableAfterForward,
}

}
