/*
 * Holds a Markdown document for a viewer to bind to, raising a change notification through
 * ReactiveUI whenever MarkdownContent is replaced with a different string.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI
{
    public class MarkdownViewerViewModel : ReactiveObject
    {
        public string MarkdownContent
        {
            get => _markdownContent;
            set => this.RaiseAndSetIfChanged(ref _markdownContent, value);
        }

        /// <summary>
        /// The initial value is a built-in patch-notes document with CRLF line breaks, headings,
        /// bold and italic text, indented lists and a link. This gives the viewer something to
        /// render before any caller assigns MarkdownContent.
        /// </summary>
        private string _markdownContent =
            "# GREAT UPDATE\r\n\r\nThe all-new **version 2.5** of *Adventures of Dragonica* has dropped! Here�s what you can look forward to:\r\n\r\n## **New Features**:\r\n  - " +
            "Explore the **Crystal Caverns**, filled with treasures and challenges!\r\n  - Unlock new abilities for each character class.\r\n\r\n## **Bug Fixes**:\r\n  - Resolved an issue where players would get stuck in the **Elven Forest**.\r\n  - " +
            "Fixed a bug causing system crashes during raid events.\r\n\r\n## **Balance Changes**:\r\n  - Adjustments to the **Warrior class** damage output.\r\n  - Buffed the **Mage class** healing spells to improve gameplay.\r\n\r\nJoin your friends today and experience the updated world of Dragonica!\r\n\r\n" +
            "[Download the update now](https://example.com/download)";
    }
}
