using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Templating;
using Xunit;

namespace Privobex.Tests
{
    public class TemplatingTests
    {
        /// <summary>
        /// Fixture: the one APP row has "&lt;" and a space in NAME, so the &amp;H and &amp;U forms
        /// differ from the raw value. ITEMS has two rows, so a plain %ITEMS.ITEM% takes the first
        /// ("x") while @{ITEMS} repeats once per row.
        /// </summary>
        private static string Process(string text)
        {
            var dataSet = new DataSet("DS");
            var app = dataSet.Tables.Add("APP");
            app.Columns.Add("NAME");
            app.Columns.Add("NUM", typeof(int));
            app.Rows.Add("a<b c", 7);
            var items = dataSet.Tables.Add("ITEMS");
            items.Columns.Add("ITEM");
            items.Rows.Add("x");
            items.Rows.Add("y");

            var writer = new StringWriter();
            new Template(text).Process(new DataContext(dataSet), writer);
            return writer.ToString();
        }

        /// <summary>
        /// Unknown names stay as written, and %% gives one %. In +{} blocks * binds before +, and
        /// equal operators run left to right: 10-2-3 is 5 and 8/4*2 is 4. A dangling operator or a
        /// division by zero prints INVALID_EXPRESSION. !{} emits its body unprocessed, and @{ITEMS}
        /// without a closing ## stays literal text.
        /// </summary>
        [Theory]
        [InlineData("%NAME%|%APP.NUM%|%DS.APP.NUM%|%ITEMS.ITEM%", "a<b c|7|7|x")]
        [InlineData("%NUM:000%|%NAME&H%|%NAME&U%|&{H}<%NAME%>##|&{U}%NAME%##", "007|a&lt;b c|a%3cb+c|&lt;a&lt;b c&gt;|a%3cb+c")]
        [InlineData("100%% %UNKNOWN% %APP.UNKNOWN%", "100% %UNKNOWN% %APP.UNKNOWN%")]
        [InlineData("?{%NUM%==7}yes##?{%NUM%==8}no##?{%NUM%!=8}ne##?{%NAME%}set##?{%MISSING%}unset##", "yesneset")]
        [InlineData("@{ITEMS}[%ITEM%]##", "[x][y]")]
        [InlineData("+{}1+2*3##|+{}10-2-3##|+{0.00}%NUM%/2##|+{}1+##|+{}10-2+3##|+{}8/4*2##|+{}%NUM%/0##", "7|5|3.50|INVALID_EXPRESSION|11|4|INVALID_EXPRESSION")]
        [InlineData("!{}%NAME%##|@{ITEMS}%NUM%", "%NAME%|@{ITEMS}7")]
        public void TemplatesReplaceValuesAndProcessBlocks(string template, string expected)
        {
            Assert.Equal(expected, Process(template));
        }

        [Fact]
        public void MathExpressionsWithoutDataTakeColumnsAsZero()
        {
            var writer = new StringWriter();
            // With an empty DataContext %NUM% counts as 0 inside +{}, so 0+1 gives "1".
            new Template("+{}%NUM%+1##").Process(new DataContext(), writer);
            Assert.Equal("1", writer.ToString());
        }

        /// <summary>
        /// Only [Persistent] properties are rewritten; NotPersistent checks that other properties
        /// keep their text.
        /// </summary>
        private sealed class DeployAction : ActionBase
        {
            [Persistent] public string Target { get; set; }
            [Persistent] public string[] Files { get; set; }
            public string NotPersistent { get; set; }
            protected override void Execute() { }
        }

        [Fact]
        public void ActionPropertyVariablesAreReplaced()
        {
            // CreateVariable does not overwrite a value that already exists, so APPNAME stays
            // "app". ReplaceVariable does overwrite, so DIR becomes "/srv".
            var replacer = new ActionPropertiesVariableReplacer(new Dictionary<string, string> { { "APPNAME", "app" } });
            replacer.CreateVariable("APPNAME", "ignored");
            replacer.CreateVariable("DIR", "old");
            replacer.ReplaceVariable("DIR", "/srv");
            replacer.CreateVariable("DATE", "2026-12-11");
            Assert.Equal("app", replacer.GetVariableValue("APPNAME"));
            Assert.Null(replacer.GetVariableValue("NONE"));

            // "%DATE:yyyyMMdd%" reformats the stored date text. The empty array entry must come
            // through unchanged.
            var action = new DeployAction { Target = "%DIR%/%APPNAME%", Files = new[] { "%DATE:yyyyMMdd%.zip", "" }, NotPersistent = "%DIR%" };
            replacer.ApplyVariableReplacementsToActionProperties(action);

            Assert.Equal("/srv/app", action.Target);
            Assert.Equal(new[] { "20261211.zip", "" }, action.Files);
            Assert.Equal("%DIR%", action.NotPersistent);
        }
    }
}
