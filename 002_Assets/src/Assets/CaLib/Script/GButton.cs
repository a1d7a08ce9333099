namespace Zenbenia.Unity
{
    /// <summary>
    /// ボタンのイベント名 (GSimpleButton が dispatch するもの)
    /// </summary>
    public static class GButton
    {
        public const string EVENT_CLICK = GMonoBehaviour.EVENT_CLICK;
    }
}
