/*
 * Renders a block's body only when its condition holds. The condition is either a lone expression
 * or two sides joined by == or !=. A lone expression is true when it renders to non-empty text
 * that differs from itself; two sides are each rendered and compared ignoring case.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace Privobex.BuildMaster.Templating
{
    public class ConditionalFragment : BlockTemplateFragment
    {
        private static readonly Regex CondExpr = new Regex(@"^(?<lft>.+?)(?<op>==|!=)(?<rgt>.*?)$", RegexOptions.Compiled);

        public ConditionalFragment(string text, int startIndex, int length, string conditionalExpression)
            : base(text, startIndex, length, conditionalExpression) { }

        protected override void ExtractContents(DataContext context, TextWriter writer)
        {
            var match = CondExpr.Match(this.BlockExpression);

            if (!match.Success)
            {
                var resultWriter = new StringWriter();
                new Template(this.BlockExpression).Process(context, resultWriter);
                string result = resultWriter.ToString();

                // For example, when replacement leaves %FLAG% as it was because there is no FLAG
                // column, the block is skipped; a rendered value of 0 still counts as true.
                if (string.IsNullOrEmpty(result) || result == this.BlockExpression)
                    return;
            }
            else
            {
                var lftWriter = new StringWriter();
                new Template(match.Groups["lft"].Value).Process(context, lftWriter);
                string lft = lftWriter.ToString();

                var rgtWriter = new StringWriter();
                new Template(match.Groups["rgt"].Value).Process(context, rgtWriter);
                string rgt = rgtWriter.ToString();

                var expectEqual = match.Groups["op"].Value == "==";

                // E.g. %ENV%!=prod with ENV set to Prod: the sides match ignoring case, so the
                // block is skipped.
                if (string.Equals(lft, rgt, StringComparison.OrdinalIgnoreCase) != expectEqual)
                    return;
            }

            base.ExtractContents(context, writer);
        }
    }
}
