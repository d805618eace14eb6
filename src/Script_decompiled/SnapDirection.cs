/*
 * Serializable snap axis, horizontal or vertical, with Horizontal as zero.
 */
using System;

[Serializable]
public enum SnapDirection
{
	Horizontal,
	Vertical
}
