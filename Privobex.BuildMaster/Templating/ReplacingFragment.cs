/*
 * Writes plain template text while substituting each %expression% with a value from the data
 * context. An expression has the form [dataset.][table.]column[:format][&options], where option H
 * or U applies HTML or URL encoding. When a value cannot be found or formatted the original %...%
 * text is written, and %% becomes a single %.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace Privobex.BuildMaster.Templating
{
    using Util = Privobex.Util;

    public sealed class ReplacingFragment : TemplateFragment
    {
        private static readonly Regex ValueReplacement = new Regex("%(?<dexp>[^%]*?)%", RegexOptions.Compiled | RegexOptions.Multiline);

        public ReplacingFragment(string text, int startIndex, int length)
            : base(text, startIndex, length) { }

        protected override IEnumerable<TemplateFragment> ParseChildren() { return null;}

        protected override void ExtractContents(DataContext context, TextWriter writer)
        {
            int curIdx = this.StartIndex;
            int stopIdx = this.StartIndex + Length;

            Match replaceMatch = null;
            // Each pass copies the text before the match, writes the replacement and moves past
            // the closing %, so the next search starts after it.
            while (curIdx < stopIdx && (replaceMatch = ValueReplacement.Match(this.Text, curIdx, stopIdx - curIdx)).Success)
            {
                writer.Write(this.Text.Substring(curIdx, replaceMatch.Index - curIdx));

                writer.Write(
                    Util.Coalesce(
                        this.ExtractValue(context, replaceMatch.Groups["dexp"].Value),
                        (replaceMatch.Value == "%%" ? "%" : replaceMatch.Value)));
                curIdx = replaceMatch.Index + replaceMatch.Length;
            }

            if (curIdx < stopIdx)
                writer.Write(this.Text.Substring(curIdx, stopIdx - curIdx));
        }

        private string ExtractValue(DataContext context, string expr)
        {
            var temp = expr.Split('&');
            var colAndFormat = temp[0].Split(':');

            string format = colAndFormat.Length > 1 ? colAndFormat[1] : string.Empty;
            string customEncodingOptions = temp.Length > 1 ? temp[1] : string.Empty;

            // Splitting into at most three parts and popping from a stack reads the names right to
            // left: SYSTEM.VARS.RELNO gives column RELNO, table VARS and data set SYSTEM.
            var stack = new Stack<string>(colAndFormat[0].Split(new char[] { '.' }, 3));

            string column = stack.Pop();
            string tableName = stack.Count > 0 ? stack.Pop() : null;
            string dsName = stack.Count > 0 ? stack.Pop() : null;

            string finalFormat = "0" + Util.ConcatNE(":", format);
            // Names are applied to a copy so the outer context keeps its own selection.
            var localDataContext = new DataContext(context);
            if (!string.IsNullOrEmpty(dsName))
                localDataContext.DataSetName = dsName;
            if (!string.IsNullOrEmpty(tableName))
                localDataContext.TableName = tableName;

            var dr = localDataContext.CurrentDataRow;
            if (dr == null || !dr.Table.Columns.Contains(column))
                return null;

            string ret;
            try
            {
                // Any exception while formatting or encoding is swallowed and yields null, which
                // leaves the raw %...% text in the output.
                ret = string.Format( "{"+finalFormat+"}", dr[column]);
                if (customEncodingOptions.Contains("H"))
                    ret = System.Web.HttpUtility.HtmlEncode(ret);
                else if (customEncodingOptions.Contains("U"))
                    ret = System.Web.HttpUtility.UrlEncode(ret);
            }
            catch { ret = null; }

            return ret;

        }
    }
}
