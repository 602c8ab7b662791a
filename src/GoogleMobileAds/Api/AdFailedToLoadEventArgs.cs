/*
 * Event data for a failed ad load, carrying only a message string.
 */
using System;

using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
