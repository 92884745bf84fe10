/*
 * Lists target screen aspect ratios and maps each one to a width-over-height float and a display
 * label. Members ending in (H) are the portrait forms, whose ratio is below 1.
 */
namespace DView.View
{
    public enum TargetMonitorFormat
    {
        /// <summary>
        /// Maps to ratio 0, which AdjustScreen takes to mean no format is applied.
        /// </summary>
        None = 0,
        Ratio4_3,
        Ratio16_9,
        Ratio16_10,
        Ratio21_9,
        Ratio3_4,
        Ratio9_16,
        Ratio10_16,
        Ratio9_21
    }

    public static class TargetMonitorFormatHelper
    {
        /// <summary>
        /// Width divided by height, for example Ratio16_9 gives about 1.778 and Ratio9_16 about
        /// 0.5625. None and any value outside the switch give 0.
        /// </summary>
        public static float GetAspectRatio(TargetMonitorFormat format)
        {
            return format switch
            {
                TargetMonitorFormat.Ratio4_3 => 4f / 3f,
                TargetMonitorFormat.Ratio16_9 => 16f / 9f,
                TargetMonitorFormat.Ratio16_10 => 16f / 10f,
                TargetMonitorFormat.Ratio21_9 => 21f / 9f,
                TargetMonitorFormat.Ratio3_4 => 3f / 4f,
                TargetMonitorFormat.Ratio9_16 => 9f / 16f,
                TargetMonitorFormat.Ratio10_16 => 10f / 16f,
                TargetMonitorFormat.Ratio9_21 => 9f / 21f,
                _ => 0f
            };
        }

        /// <summary>
        /// A value outside the switch falls back to its ToString text, so a cast number such as 42
        /// shows as "42".
        /// </summary>
        public static string GetDisplayName(TargetMonitorFormat format)
        {
            return format switch
            {
                TargetMonitorFormat.None => "Keins",
                TargetMonitorFormat.Ratio4_3 => "4:3",
                TargetMonitorFormat.Ratio16_9 => "16:9",
                TargetMonitorFormat.Ratio16_10 => "16:10",
                TargetMonitorFormat.Ratio21_9 => "21:9",
                TargetMonitorFormat.Ratio3_4 => "3:4 (H)",
                TargetMonitorFormat.Ratio9_16 => "9:16 (H)",
                TargetMonitorFormat.Ratio10_16 => "10:16 (H)",
                TargetMonitorFormat.Ratio9_21 => "9:21 (H)",
                _ => format.ToString()
            };
        }
    }
}
