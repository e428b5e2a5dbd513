namespace XRest
{
    /// <summary>
    /// Static methods to ease common color operations
    /// </summary>
    public static class ColorUtils
    {
        /// <summary>
        /// Gets the values for signal light, based on the current level
        /// </summary>
        public static double[] GetColorFromLevel(int currentLevel, int maxLevels, bool byteBased = false)
        {
            // Decrement to be calculated
            currentLevel--;
            // Levels are 1-based and mapped onto 0..maxLevels-1. A maxLevels of 1 is kept, so the
            // divisor is never reduced to zero; a maxLevels of 0 still throws
            // DivideByZeroException.
            if (maxLevels > 1)
                maxLevels--;

            // Create an array with the values to the specified color
            double[] colorValues = new double[3];

            // 1) Compute the percent of level
            double percentOfStars = 100 - (currentLevel * 100 / maxLevels);

            // 2) Calculate the Red value
            double redValue = percentOfStars > 50 ? 1 - 2 * (percentOfStars - 50) / 100.0 : 1;

            // 3) Calculate the Green value
            double greenValue = percentOfStars > 50 ? 1.0 : 2 * percentOfStars / 100.0;

            // 4) Calculate the Blue value
            double blueValue = 0;

            // Return the computed values
            if (byteBased)
            {
                // With byteBased set, channels are scaled to 0..255 and are still doubles.
                // Otherwise they stay in 0..1.
                colorValues[0] = redValue * 255;
                colorValues[1] = greenValue * 255;
                colorValues[2] = blueValue * 255;
            }
            else
            {
                colorValues[0] = redValue;
                colorValues[1] = greenValue;
                colorValues[2] = blueValue;
            }

            return colorValues;
        }
    }
}
