/*
 * Direction values run -1, 0, 1: Reverse is set to -1 and the rest count up.
 */
using UnityEngine;

namespace AnimationOrTween
{
public enum Direction
{
	Reverse = -1,
	Toggle,
	Forward,
}

}
