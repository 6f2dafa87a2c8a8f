/*
 * Writes its slice of the template verbatim, with no %name% replacement and no child fragments;
 * used for !{} block bodies and unmatched opening tags.
 */
using System.Collections.Generic;
using System.IO;

namespace Privobex.BuildMaster.Templating
{
    public sealed class LiteralFragment : TemplateFragment
    {
        public LiteralFragment(string text, int startIndex, int length)
            : base(text, startIndex, length) { }

        protected override IEnumerable<TemplateFragment> ParseChildren() { return null; }

        protected override void ExtractContents(DataContext context, TextWriter writer)
        { writer.Write(this.Text.Substring(this.StartIndex, this.Length)); }
    }
}
