namespace CA
{
    /// <summary>
    /// 프로그램 내부 UI 요소 간 통신에 사용하는 이벤트를 정의하는 클래스.
    /// </summary>
    public class CAUIEvent
    {
        /// <summary>
        /// 건설 장소 찾기 이벤트.
        /// </summary>
        public const string BUILD_LOCATE_PREPARE = "OnUIBuildLocatePrepare";

        /// <summary>
        /// 건설 장소 찾기 종료 이벤트.
        /// </summary>
        public const string BUILD_LOCATE_END = "OnUIBuildLocate"; // 건설 장소 찾기 종료 이벤트.

        /// <summary>
        /// 보고서 보기 이벤트.
        /// </summary>
        public const string VIEW_HAVEN_REPORT = "OnViewHavenReport"; // 보고서 보기 이벤트.

        /// <summary>
        /// 약탈 보너스, 페널티 보기 이벤트.
        /// </summary>
        public const string VIEW_HAVEN_INVASION_PENALTY = "OnViewInvasionPenalty"; // 약탈 보너스, 페널티 보기 이벤트.

        /// <summary>
        /// 안식처 정보 보기 이벤트.
        /// </summary>
        public const string VIEW_HAVEN_INFO = "OnViewHavenInfo"; // 안식처 정보 보기 이벤트.
    }
}
