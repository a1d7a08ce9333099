namespace CA.Act
{
	/// <summary>
	/// 수동 조작(디버그 버튼)의 동작 종류. 값은 ACTION 의 동작 번호.
	/// </summary>
	public enum ACTYPE
	{
		ACT_G_WEAK = ACTION.ATK1,		// 지상 약공격
		ACT_G_HI = ACTION.ATK2,			// 지상 상단 공격
		ACT_G_STRONG = ACTION.ATK3,		// 지상 강공격
		ACT_A_WEAK = ACTION.ATK4,		// 공중 약공격
		ACT_A_HI = ACTION.ATK5,			// 공중 상단 공격
		ACT_A_STRONG = ACTION.ATK6,		// 공중 강공격
		ACT_G_JUMP = ACTION.AERIAL_UP,	// 점프
		ACT_DASH_ACTION = ACTION.RUN,		// 대시 동작
		ACT_DFENCE = ACTION.GUARD,		// 방어
		ACT_AVOID = ACTION.BDASH,		// 회피(백대시)
	}
}
