namespace CA
{
	/// <summary>
	/// 내 사용자 (CAPlay.user) 가 보내는 이벤트 이름
	/// </summary>
	public static class CAUserMine
	{
		public static class EVENT
		{
			public const string OnHavenUpdateStorage = CAEvent.HAVEN_UPDATE_STORAGE;
			public const string OnItemChangeList = CAEvent.ITEM_CHANGE_LIST;
		}
	}
}
