/*
 * Repeats a block's body once per row of a selected table, rendering each pass against a copied
 * context pointed at that row.
 */
using System;
using System.IO;

namespace Privobex.BuildMaster.Templating
{
    public sealed class EnumeratingFragment : BlockTemplateFragment
    {
        public EnumeratingFragment(string text, int startIndex, int length, string enumerationExpression)
            : base(text, startIndex, length, enumerationExpression) { }

        protected override void ExtractContents(DataContext context, TextWriter writer)
        {
            // The expression is either table or dataset.table; with limit 2, A.B.C gives data set
            // A and table B.C.
            string[] temp = this.BlockExpression.Split(new char[] { '.' }, 2);
            string tableName = temp.Length == 2 ? temp[1] : temp[0];
            string dsName = temp.Length == 2 ? temp[0] : string.Empty;

            // Working on a copy keeps the row index and names from leaking into sibling and outer
            // fragments.
            var dc = new DataContext(context);
            if (!string.IsNullOrEmpty(tableName))
                dc.TableName = tableName;
            if (!string.IsNullOrEmpty(dsName))
                dc.DataSetName = dsName;

            var dt = dc.CurrentDataTable;

            // A table with no rows renders nothing; only a missing table renders the body once.
            if (dt != null)
            {
                // enumerate dt
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dc.DataRowIndex = i;
                    base.ExtractContents(dc, writer);
                }
            }
            else // no dt, just extract as normal
                base.ExtractContents(dc, writer);
        }
    }
}
