using System;
using System.Data;
using Privobex.BuildMaster.Templating;

namespace TemplatingExample
{
    /// <summary>
    /// Processes a release-notes template over a small data set.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var dataSet = new DataSet("BUILD");
            var release = dataSet.Tables.Add("RELEASE");
            release.Columns.Add("APPNAME");
            release.Columns.Add("RELNO");
            release.Columns.Add("BLDNO", typeof(int));
            release.Rows.Add("Web & API", "3.1", 42);
            var changes = dataSet.Tables.Add("CHANGES");
            changes.Columns.Add("TEXT");
            changes.Rows.Add("Faster start");
            changes.Rows.Add("New <b>icons</b>");

            new Template(
                "&{H}%RELEASE.APPNAME%## %RELNO%.%BLDNO:000% (next build: +{}%BLDNO%+1##)\n" +
                "@{CHANGES} - &{H}%TEXT%##\n##" +
                "?{%BLDNO%!=0}Built, not yet released.##\n")
                .Process(new DataContext(dataSet), Console.Out);
        }
    }
}
