namespace Resources
{
    /// <summary>
    /// ساعت و دقیقه
    /// </summary>
    public class TimeManager
    {
        private readonly int hour;
        private readonly int minute;

        public TimeManager(int hour, int minute)
        {
            this.hour = hour;
            this.minute = minute;
        }

        /// <summary>
        /// HH:mm, five characters as the time box mask.
        /// </summary>
        public override string ToString()
        {
            return hour.ToString("00") + ":" + minute.ToString("00");
        }
    }
}
