/*
 * Data shapes for one ticker message: its scrolling text, a link, and whether tapping shows a page
 * of text paragraphs instead.
 */
using System.Collections.Generic;

namespace TickerFeed
{
    public class Motd
    {
        public string ticker { get; set; }
        public string url { get; set; }
        public bool showPage { get; set; }
        public string pageHeader { get; set; }
        public List<PageText> pageText { get; set; }
    }

    public class PageText
    {
        public string text { get; set; }
    }
}
