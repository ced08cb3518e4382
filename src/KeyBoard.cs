namespace Resources
{
    /// <summary>
    /// زبان صفحه کلید و حالت نمایش حروف در جعبه متن
    /// </summary>
    public static class KeyBoard
    {
        public enum Languages { Default, English, Farsi }

        /// <summary>
        /// Every name but Default, lower-cased, is a CSS text-transform value.
        /// </summary>
        public enum Transforms { Default, None, Capitalize, Uppercase, Lowercase }
    }
}
