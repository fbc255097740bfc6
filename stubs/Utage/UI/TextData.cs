// Stand-in for Utage's TextData: a text with Utage/rich-text tags, and its tag-free form.
using System.Text;
using System.Text.RegularExpressions;

namespace Utage
{
    public class TextData
    {
        static readonly Regex Emoji = new Regex(@"<emoji=([^>]*)>", RegexOptions.Compiled);
        static readonly Regex Tag = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        public TextData(string text)
        {
            OriginalText = text ?? "";
        }

        public string OriginalText { get; }

        // The text with every tag removed.
        public string NoneMetaString => Tag.Replace(OriginalText, "");

        // The text with every tag removed except emoji, written as TextMesh Pro sprites.
        public string MakeNoneMetaStringWithEmojiTMP()
        {
            var builder = new StringBuilder();
            int last = 0;
            foreach (Match match in Emoji.Matches(OriginalText))
            {
                builder.Append(Tag.Replace(OriginalText.Substring(last, match.Index - last), ""));
                builder.Append("<sprite name=").Append(match.Groups[1].Value).Append('>');
                last = match.Index + match.Length;
            }
            builder.Append(Tag.Replace(OriginalText.Substring(last), ""));
            return builder.ToString();
        }

        public override string ToString()
        {
            return OriginalText;
        }
    }
}
