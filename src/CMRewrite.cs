/*
 * Six mode values, numbered 0 to 5 in declaration order.
 */
using UnityEngine;
using UnityEngine.UI;
public enum CMRewrite {
	PAD,
	TILT,
	LOOK,
	FPS = 3,
	LOCKED = 4,
	TOP = 5
}
