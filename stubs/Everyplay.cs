// Stand-in for the Everyplay gameplay-recording SDK: no video is made; IsRecording and IsPaused
// only reflect the calls made so far.
public static class Everyplay
{
    internal static bool recording, paused;

    public static void StartRecording()
    {
        recording = true;
        paused = false;
    }

    public static void PauseRecording()
    {
        paused = true;
    }

    public static void ResumeRecording()
    {
        paused = false;
    }

    public static void StopRecording()
    {
        recording = false;
        paused = false;
    }

    public static bool IsRecording() => recording;

    public static bool IsPaused() => paused;

    public static void TakeThumbnail()
    {
    }
}
