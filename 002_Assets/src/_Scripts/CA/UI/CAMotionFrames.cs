namespace CA
{
	/// <summary>
	/// 창이 열릴 때 쓰는 GMotion 의 프레임 수 (GMotion.New(obj, frameCount))
	/// </summary>
	public static class MOTION_EASE_TYPE
	{
		public const int QuartEaseOut = 8;
	}

	/// <summary>
	/// 위젯 하나하나가 튀어나오는 GMotion 의 프레임 수
	/// </summary>
	public static class MOTION_TYPE
	{
		public const int POP = 8;
	}

	/// <summary>
	/// CACFG_Building.GetBuildValue 의 값 번호 (Value1 ~ Value4)
	/// </summary>
	public static class BD_VALUE_TYPE
	{
		public const int REFINE = 1;
	}
}
