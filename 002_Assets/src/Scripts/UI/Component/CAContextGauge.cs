namespace CA.UI
{
    using UnityEngine;
    /// <summary>
    /// 범용 게이지 컴포넌트
    /// </summary>
    class CAContextGauge : CA.UI.Haviour.CAGauge
    {
        public const string PREFAB = "UICommon/Component/CAContextGauge";

        public const float HEIGHT = 25f;
    }
}
