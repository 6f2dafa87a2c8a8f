/*
 * Parses template text into a tree of fragments and renders it. In the constructor, ParseChildren
 * scans the range for opening tags of the form X{expression}, finds each matching ## with
 * getBlockEnd and creates a fragment type per tag symbol; text between blocks becomes a
 * ReplacingFragment. Each child parses its own range in its constructor, so the whole tree exists
 * before rendering. ExtractContents then renders children in order into one writer, and subclasses
 * override it for their own behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace Privobex.BuildMaster.Templating
{
    public class TemplateFragment
    {
        /// <summary>
        /// Tag symbols: ? conditional, @ enumerating, &amp; encoding, + math, ! literal. The
        /// expression cannot contain a closing brace.
        /// </summary>
        private static readonly Regex BlockStart = new Regex(@"(?<btyp>@|&|\?|\+|!)\{(?<bexp>[^}]*?)\}", RegexOptions.Compiled | RegexOptions.Multiline);
        private static readonly Regex BlockEnd = new Regex("##", RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Null for fragments without children, such as literal and replacing fragments.
        /// </summary>
        private IEnumerable<TemplateFragment> _children = null;
        protected string Text { get; private set; }
        protected int StartIndex { get; private set; }
        protected int Length { get; private set; }

        public TemplateFragment(string text, int startIndex, int length)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            if (startIndex < 0)
                throw new ArgumentOutOfRangeException("startIndex");
            if (length < 0 || length + startIndex > text.Length)
                throw new ArgumentOutOfRangeException("length");

            this.Text = text;
            this.StartIndex = startIndex;
            this.Length = length;
            // ParseChildren is virtual and runs here, before a derived constructor's body, so
            // overrides must not depend on state that derived constructors assign.
            this._children = this.ParseChildren();
        }

        /// <summary>
        /// Starts at nesting 1 just after an opening tag; each further opening tag raises the count
        /// and each ## lowers it, whichever comes first. The scan stops at zero or at the end of
        /// the range and returns the ## match seen on the last pass, which is unsuccessful when
        /// none was found then.
        /// </summary>
        private Match getBlockEnd(int curIdx, int stopIdx)
        {
            int blockNesting = 1;
            Match ret = Match.Empty;

            do
            {
                ret = BlockEnd.Match(Text, curIdx, stopIdx - curIdx);
                Match start = BlockStart.Match(Text, curIdx, stopIdx - curIdx);

                if (!ret.Success && !start.Success)
                    break;
                else if (ret.Success && !start.Success)
                {
                    blockNesting--;
                    curIdx = ret.Index + ret.Length;
                }
                else if (!ret.Success && start.Success)
                {
                    blockNesting++;
                    curIdx = start.Index + start.Length;
                }
                else if (ret.Index < start.Index)
                {
                    blockNesting--;
                    curIdx = ret.Index + ret.Length;
                }
                else if (ret.Index > start.Index)
                {
                    blockNesting++;
                    curIdx = start.Index + start.Length;
                }
            }
            while (curIdx < stopIdx && blockNesting > 0);

            return ret;
        }

        protected virtual IEnumerable<TemplateFragment> ParseChildren()
        {
            string templateText = this.Text;
            List<TemplateFragment> children = new List<TemplateFragment>();
            int curIdx = this.StartIndex;

            Match start = null;
            int stopIdx = this.StartIndex + this.Length;

            // For A?{%X%==1}B##C this yields a replacing fragment for A, a conditional over B with
            // expression %X%==1, and a replacing fragment for C.
            while (curIdx < stopIdx && (start = BlockStart.Match(templateText, curIdx, stopIdx - curIdx)).Success)
            {
                // Text before the tag may be empty, which gives a zero-length fragment that writes
                // nothing.
                children.Add(new ReplacingFragment(templateText, curIdx, start.Index - curIdx));

                curIdx = start.Index + start.Length;

                Match end = this.getBlockEnd(curIdx, stopIdx);

                // An opening tag without a matching ## is written verbatim and scanning continues
                // right after the tag, so its would-be body is parsed as ordinary text.
                if (!end.Success)
                    children.Add(new LiteralFragment(templateText, start.Index, start.Length));
                else
                {
                    switch (start.Groups["btyp"].Value)
                    {
                        case "?":
                            children.Add(new ConditionalFragment(templateText, curIdx, end.Index - curIdx, start.Groups["bexp"].Value));
                            break;
                        case "@":
                            children.Add(new EnumeratingFragment(templateText, curIdx, end.Index - curIdx, start.Groups["bexp"].Value));
                            break;
                        case "&":
                            children.Add(new EncodingFragment(templateText, curIdx, end.Index - curIdx, start.Groups["bexp"].Value));
                            break;
                        case "+":
                            children.Add(new MathExpressionFragment(templateText, curIdx, end.Index - curIdx, start.Groups["bexp"].Value));
                            break;
                        case "!":
                            children.Add(new LiteralFragment(templateText, curIdx, end.Index - curIdx));
                            break;
                        default:
                            children.Add(new LiteralFragment(templateText, start.Index, start.Length));
                            break;
                    }

                    // continue after end
                    curIdx = end.Index + end.Length;
                }
            }
            if (curIdx < stopIdx)
                children.Add(new ReplacingFragment(templateText, curIdx, stopIdx - curIdx));

            return children;
        }

        protected virtual void ExtractContents(DataContext context, TextWriter writer)
        {
            if (this._children == null)
                return;

            foreach (TemplateFragment child in this._children)
                child.ExtractContents(context, writer);
        }
    }
}
