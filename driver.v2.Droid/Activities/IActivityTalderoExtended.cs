namespace driver.v2.Droid.Activities
{
    /// <summary>
    /// Screens that subscribe to notifications while shown. TalderoActivityHandler calls
    /// PrepareForDisappear on the screen left and PrepareForAppear on the screen resumed.
    /// </summary>
    public interface IActivityTalderoExtended
    {
        void PrepareForAppear();
        void PrepareForDisappear();
    }
}
