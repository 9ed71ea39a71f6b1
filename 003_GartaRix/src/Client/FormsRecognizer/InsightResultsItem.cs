/*
 * One labelled insight, pairing the prompt that was used with its result text.
 */
namespace GartaRix.Client.FormsRecognizer
{
    public class InsightResultsItem
    {
        public string Label { get; set; }

        public string Prompt { get; set; }

        public string Result { get; set; }
    }
}
