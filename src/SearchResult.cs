/*
 * Describes one hit for the grid. The relative path is split around the path match and the content
 * around the content match, with each part exposed as its own property.
 */
namespace Namespace1
{
    public class SearchResult
    {
        public string SearchLocation { get; set; } = "";

        public string SearchWord { get; set; } = "";

        public string RelativePathGaitouBefore
        {
            get
            {
                // With no path match, the whole relative path goes in the first part and the other
                // two parts are empty.
                if (PathGaitouStart == -1)
                {
                    return FullPath.Substring(SearchLocation.Length);
                }

                // Example: for location C:\docs\ (8 characters), path C:\docs\a\report.txt and
                // word port matched at 12, the three parts are "a\re", "port" and ".txt".
                return FullPath.Substring(SearchLocation.Length, PathGaitouStart - SearchLocation.Length);
            }
        }

        public string RelativePathGaitou
        {
            get
            {
                if (PathGaitouStart == -1)
                {
                    return "";
                }

                return FullPath.Substring(PathGaitouStart, SearchWord.Length);
            }
        }

        public string RelativePathGaitouAfter
        {
            get
            {
                if (PathGaitouStart == -1)
                {
                    return "";
                }

                return FullPath.Substring(PathGaitouStart + SearchWord.Length);
            }
        }

        public ContentSearchResult? ContentSearchResult { get; set; }

        public string ContentGaitouBefore
        {
            get
            {
                if (ContentSearchResult == null)
                {
                    return "";
                }

                // Line breaks in the context become spaces so the snippet stays on one line. The
                // matched text is returned unchanged.
                return StringUtility.CleanString(ContentSearchResult.Before);
            }
        }

        public string ContentGaitou
        {
            get
            {
                if (ContentSearchResult == null)
                {
                    return "";
                }

                return ContentSearchResult.Gaitou;
            }
        }

        public string ContentGaitouAfter
        {
            get
            {
                if (ContentSearchResult == null)
                {
                    return "";
                }

                return StringUtility.CleanString(ContentSearchResult.After);
            }
        }

        public string FullPath { get; set; } = "";

        public string ErrorMessage { get; set; } = "";

        /// <summary>
        /// Index in FullPath where the path match starts, or -1 when the hit is only in content or
        /// only an error. It never falls inside the SearchLocation prefix, because the search
        /// starts after that prefix.
        /// </summary>
        public int PathGaitouStart { get; set; } = -1;
    }
}
