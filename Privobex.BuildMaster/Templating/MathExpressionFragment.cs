/*
 * Evaluates a block body of decimal arithmetic such as 2+%COUNT%*3 and writes the result,
 * formatted with the block expression as a number format. A regex splits the body into operands
 * and the operators + - * /, which are put into postfix order with an operator stack. The postfix
 * list is then evaluated with a value stack, and %name% operands are read from the current data
 * row. Malformed input writes INVALID_EXPRESSION instead of a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace Privobex.BuildMaster.Templating
{
    using Util = Privobex.Util;

    public class MathExpressionFragment : BlockTemplateFragment
    {
        /// <summary>
        /// Operands are runs of characters other than + - * /, so a body starting with a minus,
        /// such as a negative literal, cannot match and is rejected.
        /// </summary>
        private static readonly Regex MathRegex = new Regex(@"^((?<sym>[^\+\-\*\/]+)(?<op>[\+\-\*\/])?)+$", RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly string[] Precedence = new string[] { "^", "*", "/", "+", "-"};

        public MathExpressionFragment(string text, int startIndex, int length, string numberFormat)
            : base(text, startIndex, length, numberFormat) { }

        protected override void ExtractContents(DataContext context, TextWriter writer)
        {
            // Matches the body range of the template text, not the block expression; the children
            // parsed by the base class are never rendered.
            Match m = MathRegex.Match(this.Text, this.StartIndex, this.Length);
            if (!m.Success)
            {
                writer.Write("INVALID_EXPRESSION");
                return;
            }

            // Trace of 2+3*4: 2 goes out, + is pushed, 3 goes out, * outranks + and is pushed on
            // top, and 4 goes out. The stack then drains * and then +, giving 2 3 4 * +, which
            // evaluates to 14.
            var postfix = new List<ExpressionElement>();
            var opstack = new Stack<string>();

            int opCount = 0;
            foreach (Capture symCapture in m.Groups["sym"].Captures)
            {
                postfix.Add(new ExpressionElement() { Value = symCapture.Value, IsOperator = false });

                if (opCount < m.Groups["op"].Captures.Count)
                {
                    Capture opCapture = m.Groups["op"].Captures[opCount++];
                    // rank from the list: ^ alone, then * and / together, then + and -; one rank is applied left to right
                    while (opstack.Count > 0 && (Array.IndexOf(Precedence, opCapture.Value) + 1) / 2 >= (Array.IndexOf(Precedence, opstack.Peek()) + 1) / 2)
                        postfix.Add(new ExpressionElement() { Value = opstack.Pop(), IsOperator = true });
                    opstack.Push(opCapture.Value);
                }
            }

            while (opstack.Count > 0)
                postfix.Add(new ExpressionElement() { Value = opstack.Pop(), IsOperator = true });

            // format/NumberFormat
            string format = null;
            // An empty block expression leaves format null, which gives decimal's default
            // formatting.
            if (!string.IsNullOrEmpty(this.BlockExpression))
                format = this.BlockExpression;

            writer.Write(this.Evaluate(postfix, context, format));
        }

        private string Evaluate(List<ExpressionElement> postfix, DataContext context, string format)
        {
            var valueStack = new Stack<decimal>();

            foreach (var t in postfix)
            {
                if (!(t.IsOperator))
                    // we need a value
                    valueStack.Push(this.ParseSymbol(t.Value, context));
                else
                {
                    // An operator needs two operands below it; fewer means the postfix order is
                    // malformed.
                    if (valueStack.Count < 2)
                        return "INVALID_EXPRESSION";

                    // order matters, - and / are non-communative
                    decimal b = valueStack.Pop();
                    decimal a = valueStack.Pop();

                    // calc result
                    decimal newVal;
                    switch (t.Value)
                    {
                        case "+":
                            newVal = a + b;
                            break;
                        case "-":
                            newVal = a - b;
                            break;
                        case "*":
                            newVal = a * b;
                            break;
                        case "/":
                            // Dividing by zero writes INVALID_EXPRESSION rather than throwing.
                            if (b == 0)
                                return "INVALID_EXPRESSION";
                            newVal = a / b;
                            break;
                        default:
                            return "INVALID_EXPRESSION";
                    }
                    // push result back
                    valueStack.Push(newVal);
                }
            }

            // Exactly one value must remain once all elements are consumed.
            if (valueStack.Count != 1)
                return "INVALID_EXPRESSION";

            return valueStack.Pop().ToString(format);
        }

        /// <summary>
        /// A symbol wrapped in % names a column of the current row, and a missing row or column
        /// counts as 0. Empty or unparsable text also counts as 0, since TryParse leaves 0 on
        /// failure.
        /// </summary>
        private decimal ParseSymbol(string s, DataContext context)
        {
            if (s.Length > 2 && s.StartsWith(@"%") && s.EndsWith(@"%") )
            {
                // symbol is data replacement
                string column = s.Substring(1, s.Length - 2);

                var row = context.CurrentDataRow;
                if (row == null || !row.Table.Columns.Contains(column))
                    return 0;

                s = Util.CoalesceStr(row[column], "");
            }
            if (string.IsNullOrEmpty(s))
                return 0;

            decimal ret;
            decimal.TryParse(s, out ret);
            return ret;
        }

        private struct ExpressionElement
        {
            public string Value;
            public bool IsOperator;
        }
    }
}
