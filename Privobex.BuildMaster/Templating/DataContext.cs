/*
 * Selects where template lookups read from: a list of data sets plus a data set name, a table name
 * and a row index. The Current properties resolve those selections on each read, so fragments can
 * retarget a copy of the context and see the change at once.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Privobex.BuildMaster.Templating
{
    using Util = Privobex.Util;

    public sealed class DataContext
    {
        public DataContext(params DataSet[] dataSets)
        {
            this.DataSets = new DataSetCollection(dataSets);
            // -1 means no row is chosen; CurrentDataRow then yields the first row.
            this.DataRowIndex = -1;
        }
        /// <summary>
        /// Copies the list but not the data sets in it, so a copy can change names and row index
        /// without affecting the original while reading the same data.
        /// </summary>
        public DataContext(DataContext fromContext)
        {
            this.DataSets = new DataSetCollection(fromContext.DataSets);
            this.DataSetName = fromContext.DataSetName;
            this.TableName = fromContext.TableName;
            this.DataRowIndex = fromContext.DataRowIndex;
        }

        public DataSetCollection DataSets { get; private set; }
        public string DataSetName { get; set; }
        public string TableName { get; set; }
        public int DataRowIndex { get; set; }

        public DataSet CurrentDataSet
        {
            get
            {
                if (this.DataSets.Count == 0)
                    return null;

                return (DataSet)Util.Coalesce(this.DataSets[this.DataSetName], this.DataSets[0]);
            }
        }
        public DataTable CurrentDataTable
        {
            get
            {
                var ds = this.CurrentDataSet;
                if (ds == null || ds.Tables.Count == 0)
                    return null;

                return (DataTable)Util.Coalesce(ds.Tables[this.TableName], ds.Tables[0]);
            }
        }
        public DataRow CurrentDataRow
        {
            get
            {
                var dt = this.CurrentDataTable;
                if (dt == null || dt.Rows.Count == 0)
                    return null;

                // An index outside 0..Count-1 falls back to the first row: with 3 rows, index 5 or
                // -1 both give row 0.
                if (dt.Rows.Count > this.DataRowIndex && this.DataRowIndex > -1)
                    return dt.Rows[this.DataRowIndex];
                else
                    return dt.Rows[0];
            }
        }

        public class DataSetCollection : List<DataSet>
        {
            public DataSetCollection() { }
            public DataSetCollection(IEnumerable<DataSet> collection) : base(collection) { }

            /// <summary>
            /// Exact, case-sensitive name match; the first data set with that name wins, and null
            /// is returned when none matches.
            /// </summary>
            public DataSet this[string dataSetName] 
            {
                get
                {
                    for (int i = 0; i < this.Count; i++)
                    {
                        if (this[i].DataSetName.Equals(dataSetName))
                            return this[i];
                    }
                    return null;
               }
            }
        }
    }
}
