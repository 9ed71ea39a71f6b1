/*
 * Lists the tables found on one page, by page number.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class PageResultsItem
{
    public int Page { get; set; }
    public List<TablesItem>? Tables { get; set; }
}
