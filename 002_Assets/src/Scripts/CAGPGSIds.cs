/// <summary>
/// Holds two achievement identifier strings as compile-time constants.
/// </summary>
public static class CAGPGSIds {
	public const string achievement___ = "YOUR_ACHIEVEMENT_ID_1";
	public const string achievement__ = "YOUR_ACHIEVEMENT_ID_2";
}
