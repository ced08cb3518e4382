namespace Resources.PersianTools
{
    /// <summary>
    /// انواع تقویم
    /// </summary>
    public enum DateTypes { Gregorian, Persian, Germany, Turkey, Russian }
}
