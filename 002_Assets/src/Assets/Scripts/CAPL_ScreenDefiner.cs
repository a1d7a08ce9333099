/*
 * Sets a fixed 60 FPS target and a 1024 by 576 reference resolution, with float and half-size
 * copies.
 */
namespace CA
{
    public class CAScreen
    {
        public const int FPS = 60;
        public const int W = 1024;
        public const int H = 576;
        public const float W_F = 1024f;
        public const float H_F = 576f;
        public const float W_HALF_F = 512f;
        public const float H_HALF_F = 288f;
    }

}
