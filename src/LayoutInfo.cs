/*
 * Chooses the UI flow direction from the current culture: Arabic and Hebrew give right-to-left,
 * and every other language gives left-to-right.
 */
using System;
using System.Windows;

namespace BaseFilterEngineFix
{
    public static class LayoutInfo
    {
        const string arabic = "ar";
        const string hebrew = "he";

        public static FlowDirection GetFlowDirection()
        {
            if (IsRightToLeft())
                return FlowDirection.RightToLeft;
            return FlowDirection.LeftToRight;
        }

        private static bool IsRightToLeft()
        {
            // Only the two-letter language code is checked, so every regional variant of these
            // languages matches.
            return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals(arabic) || System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals(hebrew);
        }
    }
}
