/*
 * Names of the built-in template variables. Each constant's value equals its name, so it can be
 * used directly as a variable key, which becomes a column name in the VARS table.
 */
namespace Privobex.BuildMaster.Templating
{
    public static class VariableNames
    {
        public const string RELNO = "RELNO";
        public const string BLDNO = "BLDNO";
        public const string PREVRELNO = "PREVRELNO";
        public const string PREVBLDNO = "PREVBLDNO";
        public const string LASTBLDNO = "LASTBLDNO";
        public const string DATE1 = "DATE1";
        public const string DATE2 = "DATE2";
        /// <summary>
        /// ActionPropertiesVariableReplacer gives only this name, compared ignoring case, a
        /// DateTime column; every other name here is stored as text.
        /// </summary>
        public const string DATE = "DATE";
        public const string REFRELNO = "REFRELNO";
        public const string REFBLDNO = "REFBLDNO";
        public const string REFAPPNAME = "REFAPPNAME";
        public const string REFAPPID = "REFAPPID";
        public const string APPID = "APPID";
        public const string APPNAME = "APPNAME";
        public const string APPDESC = "APPDESC";
        public const string RELNAME = "RELNAME";
        public const string ENVID = "ENVID";
        public const string ENVNAME = "ENVNAME";
        public const string DEPID = "DEPID";
        public const string DEPNAME = "DEPNAME";
        public const string SRCDIR = "SRCDIR";
        public const string TRGTDIR = "TRGTDIR";
        public const string WRKDIR = "WRKDIR";
        public const string APPDIR = "APPDIR";
        public const string ROOTDIR = "ROOTDIR";
        
    }
}
