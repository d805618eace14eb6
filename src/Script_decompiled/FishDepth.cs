public enum FishDepth
{
	Undefined,
	High,
	Medium,
	Low
}
