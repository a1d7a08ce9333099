namespace CA.Act
{
    /// <summary>
    /// 동작 파일(act data)에서 읽히는 사운드. file 은 Snd 폴더 안의 파일 이름.
    /// </summary>
    public class SOUND_EVENT
    {
        public string file;

        public float volume = 1f;

        public void Play()
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            CAPlay.snd.SFXPlay(string.Format("Snd/{0}", file), volume);
        }
    }
}
