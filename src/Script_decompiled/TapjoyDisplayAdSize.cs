/*
 * Banner ad sizes, each tagged with its pixel dimensions as a Description.
 */
using System.ComponentModel;

public enum TapjoyDisplayAdSize
{
	[Description("320x50")]
	SIZE_320X50,
	[Description("640x100")]
	SIZE_640X100,
	[Description("768x90")]
	SIZE_768X90
}
