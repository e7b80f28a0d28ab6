/*
 * A System.Timers.Timer that carries one caller-defined object in Data.
 */
using System;

namespace Client
{
    public class RecorderTimer : System.Timers.Timer
    {
        public Object Data { get; set; }
        public RecorderTimer()
        {

        }
    }
}
