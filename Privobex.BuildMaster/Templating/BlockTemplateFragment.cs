/*
 * Base for block fragments: keeps the expression from the opening tag and always parses the body
 * as one nested plain fragment, so a subclass calls base ExtractContents to render it.
 */
using System;
using System.Collections.Generic;

namespace Privobex.BuildMaster.Templating
{
    public abstract class BlockTemplateFragment : TemplateFragment
    {
        protected string BlockExpression { get; private set; }

        public BlockTemplateFragment(string text, int startIndex, int length, string blockExpression)
            : base(text, startIndex, length)
        {
            if (blockExpression == null)
                throw new ArgumentNullException("blockExpression");

            this.BlockExpression = blockExpression;
        }

        protected sealed override IEnumerable<TemplateFragment> ParseChildren()
        {
            return new TemplateFragment[] { new TemplateFragment(this.Text, this.StartIndex, this.Length) };
        }
    }
}
