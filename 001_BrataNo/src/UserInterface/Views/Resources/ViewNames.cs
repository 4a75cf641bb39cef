/*
 * Element names that the containers and the splash screen use to look up their views inside pages;
 * they must match the names in the XAML.
 */
namespace BrataNo.UserInterface.Views.Resources
{
    public static class ViewNames
    {
        public static string SplashScreenViewName
        {
            get { return "SplashScreenView"; }
        }

        public static string ValidationViewName
        {
            get {return "ValidationView"; }
        }

        public static string LauncherViewName
        {
            get {return "LauncherView"; }
        }
    }
}
