// Stand-in for Unity's engine API: UnityEngine.Animation, the legacy animation component. Its
// clips are made in the editor and there are none here, so it is never playing.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public bool isPlaying { get { return false; } }
    }
}
