/*
 * Holds one content match, split into the matched text and its surrounding context.
 */
namespace Namespace1
{
    public class ContentSearchResult
    {
        public string Before { get; set; } = "";

        public string Gaitou { get; set; } = "";

        public string After { get; set; } = "";
    }
}
