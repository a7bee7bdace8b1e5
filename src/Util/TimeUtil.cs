/*
 * Returns whole seconds since the 1970 epoch on the local clock, minus 28,800 (eight hours).
 */
using System;

namespace Assets.Plugins.Scripts.Util
{
    public class TimeUtil
    {
        public static string TimeStamp()
        {
            DateTime dateTime = new DateTime(1970, 1, 1);//GMT:格林尼治
            long timestamp = (DateTime.Now.Ticks - dateTime.Ticks) / 10000000 - 60*60*8;
            return timestamp.ToString();
        }
    }
}
