/*
 * Sends an analytics event named after the page type followed by " | Usage".
 */
using System;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;

namespace Evdevio
{
    public static class Report
    {
        public static void ReportUsuage(Type pageType, DelegateCommand command)
        {
            Analytics.TrackEvent(pageType.Name + " | Usage");
        }
    }
}
