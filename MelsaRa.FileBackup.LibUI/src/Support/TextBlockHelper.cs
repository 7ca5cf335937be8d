using System;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MelsaRa.FileBackup.LibUI.Support
{
    public static class TextBlockHelper
    {
        /// <summary>
        /// Shows text with "&lt;b&gt;...&lt;/b&gt;" as bold spans and "\n" as line breaks.
        /// </summary>
        public static void SetFormattedText(TextBlock textBlock, string text)
        {
            textBlock.Inlines.Clear();
            // Splitting on both tags puts the bold text at odd indexes: "a<b>b</b>c" gives
            // ["a","b","c"], and index 1 is bold. Tags are not matched as pairs. "\r\n" becomes
            // "\n" so a Windows line end gives one break.
            string[] parts = (text ?? "").Replace("\r\n", "\n").Split(new[] { "<b>", "</b>" }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                string[] lines = parts[i].Split('\n');
                for (int j = 0; j < lines.Length; j++)
                {
                    if (j > 0)
                    {
                        textBlock.Inlines.Add(new LineBreak());
                    }
                    // Empty pieces add no Run, but their breaks still count, so "x\n\ny" keeps an
                    // empty line.
                    if (lines[j].Length > 0)
                    {
                        textBlock.Inlines.Add(i % 2 == 1 ? (Inline)new Bold(new Run(lines[j])) : new Run(lines[j]));
                    }
                }
            }
        }
    }
}
