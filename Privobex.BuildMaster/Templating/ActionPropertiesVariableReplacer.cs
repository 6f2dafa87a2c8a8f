/*
 * Holds build variables as name/value pairs and uses them to expand templates inside an action's
 * persistent properties. ApplyVariableReplacementsToActionProperties copies the variables into a
 * one-row table named VARS in a data set named SYSTEM. It then renders every string and
 * string-array property through Template with that context and writes the results back onto the
 * action. Create or replace variables before that call, because each call builds its context from
 * the dictionary as it stands at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Privobex.BuildMaster.Extensibility.Actions;

namespace Privobex.BuildMaster.Templating
{
    public sealed class ActionPropertiesVariableReplacer
    {
        private Dictionary<string, string> variableReplacements;

        public ActionPropertiesVariableReplacer()
        {
            this.variableReplacements = new Dictionary<string, string>();
        }
        /// <summary>
        /// Copies the caller's dictionary, so later changes on either side do not affect the other;
        /// the copy uses the default, case-sensitive key comparer.
        /// </summary>
        public ActionPropertiesVariableReplacer(IDictionary<string, string> userDefinedVariables)
            : this()
        {
            this.variableReplacements = new Dictionary<string, string>(userDefinedVariables);
        }

        public string GetVariableValue(string name)
        {
            if (this.variableReplacements.ContainsKey(name))
                return this.variableReplacements[name];
            else
                return null;
        }

        /// <summary>
        /// The first value wins: an existing name is left as it is, whereas ReplaceVariable adds or
        /// overwrites.
        /// </summary>
        public void CreateVariable(string name, string value)
        {
            if (this.variableReplacements.ContainsKey(name))
                return;

            this.variableReplacements.Add(name, value);
        }

        public void ReplaceVariable(string name, string value)
        {
            this.variableReplacements[name] = value;
        }

        public void ApplyVariableReplacementsToActionProperties(ActionBase action)
        {
            var context = this.ToDataContext();

            // Null property values fail both type tests and are left untouched, as are properties
            // of any other type. For example, with RELNO set to 1.2, a value of v%RELNO% becomes
            // v1.2.
            foreach (var property in Util.Persistence.GetPersistentProperties(action.GetType(), true))
            {
                var val = property.GetValue(action, null);
                if (val is string)
                {
                    property.SetValue(action, ApplyTemplate(context, (string)val), null);
                }
                else if (val is string[])
                {
                    var currentValue = (string[])val;

                    for (int i = 0; i < currentValue.Length; i++)
                    {
                        // Elements are rewritten in the same array; a null element makes
                        // ApplyTemplate throw ArgumentNullException.
                        currentValue[i] = ApplyTemplate(context, currentValue[i]);
                    }

                    property.SetValue(action, currentValue, null);
                }
            }
        }

        public void ApplyToExistingReplacementDictionary(Dictionary<string, string> existingReplacements)
        {
            foreach (var replacement in this.variableReplacements)
                existingReplacements[replacement.Key] = replacement.Value;
        }

        private DataContext ToDataContext()
        {
            var dataSet = new DataSet("SYSTEM");
            var dataTable = new DataTable("VARS");
            var dataRow = dataTable.NewRow();

            dataTable.Rows.Add(dataRow);
            dataSet.Tables.Add(dataTable);

            // Columns are created on demand from the variable names; only a name equal to DATE,
            // ignoring case, gets a DateTime column, and all others hold strings.
            foreach (var replacement in this.variableReplacements)
            {
                if (!dataTable.Columns.Contains(replacement.Key))
                {
                    if (replacement.Key.Equals(VariableNames.DATE, StringComparison.OrdinalIgnoreCase))
                        dataTable.Columns.Add(replacement.Key, typeof(DateTime));
                    else
                        dataTable.Columns.Add(replacement.Key, typeof(string));
                }

                dataRow[replacement.Key] = replacement.Value;
            }

            return new DataContext(dataSet) { DataSetName = dataSet.DataSetName, TableName = dataTable.TableName, DataRowIndex = 0 };
        }

        /// <summary>
        /// Empty input returns at once without building a Template; any other text is parsed anew
        /// on each call.
        /// </summary>
        private static string ApplyTemplate(DataContext dc, string value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "value should not be null");
            if (value == string.Empty)
                return string.Empty;

            using (var sw = new System.IO.StringWriter())
            {
                var t = new Template(value);
                t.Process(dc, sw);
                return sw.ToString();
            }
        }
    }
}
