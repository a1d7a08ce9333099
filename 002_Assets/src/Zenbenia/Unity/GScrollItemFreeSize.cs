namespace Zenbenia.Unity
{
    /// <summary>
    /// セルの大きさに縛られない行。1 行を占め、縦の大きさは size で決まる。
    /// 位置は行の左上から (paddingX, paddingY) ずらす。
    /// </summary>
    public class GScrollItemFreeSize : GScrollItem
    {
        /// <summary>
        /// 行の縦の大きさ
        /// </summary>
        public float size;

        /// <summary>
        /// 行の左端からのずれ
        /// </summary>
        public float paddingX;

        /// <summary>
        /// 行の上端からのずれ (下が負)
        /// </summary>
        public float paddingY;
    }
}
