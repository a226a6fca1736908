namespace SubdivisionMetronome.Constants
{
    public class Constants
    {
        /// <summary>
        /// The settings database is held in isolated storage.
        /// </summary>
        public static readonly string ConnectionString = "Data Source=isostore:/UserMetronomeSettings.sdf";
        /// <summary>
        /// In-app purchase product id for the recording feature.
        /// </summary>
        public static readonly string IAPAudioRecording = "SMEnableAudioRecording";

        /// <summary>
        /// Workaround for inability of applying conditional compilition constants to design time preview. Before sending a build to server, this constant must have a value true!
        /// </summary>
        public static bool IsBralatroCompilation = false;
    }
}
