/*
 * Defines the install status strings for an application and two event-argument types that carry
 * install data. One type pairs launch parameters with a status string, and the other carries a
 * list of available application names. The status properties return fixed literals, so callers
 * compare them by string equality.
 */
using System;
using System.Collections.Generic;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace BrataNo.Core.CommonTypes.Com
{
    public class SccmAppInstallStatus
    {
        public static String Installed
        {
            get
            {
                return "Installed";
            }
        }

        public static String NotInstalled
        {
            get
            {
                return "NotInstalled";
            }
        }

        public static String InitialNotInstalled
        {
            get
            {
                return "InitialNotInstalled";
            }
        }
    }

    public class SccmAppInstallStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are stored as given, and the private setters keep them from being replaced
        /// after construction.
        /// </summary>
        public SccmAppInstallStatusEventArgs(JsonSccmLaunchParameters launchParameters, string applicationStatus)
        {
            LaunchParameters = launchParameters;
            ApplicationStatus = applicationStatus;
        }

        public JsonSccmLaunchParameters LaunchParameters { get; private set; }

        public string ApplicationStatus { get; private set; }
    }

    public class SccmAvailableAppsEventArgs : EventArgs
    {
        public SccmAvailableAppsEventArgs(List<string> availableApplications)
        {
            // The list reference is kept as passed, so later changes the caller makes to that list
            // show through AvailableApplications.
            AvailableApplications = availableApplications;
        }
        public List<string> AvailableApplications { get; private set; }
    }

}
