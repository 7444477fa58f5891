/*
 * Builds a light command string from a pattern, color, speed and brightness and writes it to the
 * Unity log instead of sending it anywhere. Pattern stores the values as the current command data
 * and passes them to SendCommand. SendCommand concatenates them between a "#A" prefix and a
 * closing "!".
 */
namespace _Core.CabinetSimulator._Scripts.Simulator.Goldfinger.Tests
{
    public class Mock_GoldfingerLight
    {
        private struct CurrentData
        {
            public string pattern;
            public int brightness;
            public int speed;
            public int color;
        }

        private CurrentData currentData;

        public void Pattern(IPatternLight.LightPattern pattern, IPatternLight.LightColor color, IPatternLight.LightSpeed speed, IPatternLight.LightBrightness brightness)
        {
            currentData = new CurrentData
            {
                pattern = GetParsedPattern(pattern),
                brightness = (int)brightness,
                speed = (int)speed,
                color = (int)color
            };

            SendCommand(currentData);
        }

        private void SendCommand(CurrentData data)
        {
            // #Axxxxxxxxxxyyyyyyyyyy! command example
            string patternStr = (data.pattern);
            string brightnessStr = (data.brightness).ToString();
            string speedStr = (data.speed).ToString();
            // The color number is appended after nine fixed zeros, so color 5 gives "0000000005";
            // larger numbers make the field longer.
            string colorStr = "000000000" + (data.color).ToString();
            string command = "#A" + patternStr + brightnessStr + speedStr + colorStr + "!";

            UnityEngine.Debug.Log("[TEST] " + command);
        }

        private string GetParsedPattern(IPatternLight.LightPattern pattern)
        {
            // Only the first character of the enum member's name is kept, since Substring(0, 1)
            // takes one character from index 0.
            string patternStr = pattern.ToString();
            int startLength = 0;
            int endLength = 1 - startLength;

            return patternStr.Substring(startLength, endLength);
        }
    }
}
