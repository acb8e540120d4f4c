// Stand-in for the iOS haptic feedback plugin: there is no device to vibrate, so Trigger does nothing.
public class iOSHapticFeedback
{
    public enum iOSFeedbackType { ImpactLight, ImpactHeavy, Failure }

    public static iOSHapticFeedback Instance { get; } = new iOSHapticFeedback();

    public void Trigger(iOSFeedbackType feedback)
    {
    }
}
