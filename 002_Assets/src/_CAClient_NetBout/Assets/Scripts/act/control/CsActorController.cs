namespace CA.Act
{
	/// <summary>
	/// 대전(Bout) 캐릭터 조작의 AI 패턴 이름.
	/// </summary>
	public static class CsActorController
	{
		public static class PATTERN
		{
			/// <summary> 물러서서 버티기 : 거리를 두는 패턴 </summary>
			public const AI_PATTERN HOLD_BACK = AI_PATTERN.KEEP_DISTANCE;
		}
	}
}
