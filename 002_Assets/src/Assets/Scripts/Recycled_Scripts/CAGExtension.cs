namespace CA
{
    /// <summary> CAG 의 확장 메서드 형태 (ex. agent.TotalScore.FormatNum() == CAG.FormatNum(agent.TotalScore)) </summary>
    public static class CAGExtension
    {
        public static string FormatNum(this int a)
        {
            return CAG.FormatNum(a);
        }

        public static string FormatNum(this long a)
        {
            return CAG.FormatNum(a);
        }
    }
}
