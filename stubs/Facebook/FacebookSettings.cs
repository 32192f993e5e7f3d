// Stand-in for the Facebook SDK's FacebookSettings: the game's Facebook apps. None is set up here.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FacebookSettings
    {
        public static List<string> AppLabels = new List<string> { "" };

        public static int SelectedAppIndex = 0;
    }
}
