/// <summary>
/// Only used as a multiplier of 0 for the starting soft coins.
/// </summary>
public static class UnbuildableInfo
{
	public const int costScale = 1;
}
