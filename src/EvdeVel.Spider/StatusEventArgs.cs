/*
 * Event payloads that Component raises: a status text and a download percentage.
 */
using System;

namespace EvdeVel.Spider
{
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string status)
        {
            this.Status = status;
        }
        public string Status { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progress)
        {
            // Values outside 0–100 are clamped, so -5 becomes 0 and 130 becomes 100.
            if (progress < 0)
            {
                progress = 0;
            }

            if (progress > 100)
            {
                progress = 100;
            }
            Progress = progress;
        }

        public int Progress { get; set; }
    }
}
