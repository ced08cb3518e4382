namespace Resources
{
    /// <summary>
    /// ساعت و دقیقه
    /// </summary>
    public class TimeManager
    {
        public int Hour { get; private set; }
        public int Minute { get; private set; }

        public TimeManager(int hour, int minute)
        {
            Hour = hour;
            Minute = minute;
        }

        /// <summary>
        /// HH:mm, five characters as the time box mask.
        /// </summary>
        public override string ToString()
        {
            return Hour.ToString("00") + ":" + Minute.ToString("00");
        }
    }
}
