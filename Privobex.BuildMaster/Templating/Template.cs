/*
 * Root of a template: parses the whole string into fragments once at construction, then Process
 * checks its arguments and renders into the writer, so one Template can be rendered against many
 * contexts.
 */
using System;
using System.IO;

namespace Privobex.BuildMaster.Templating
{
    public sealed class Template : TemplateFragment
    {
        public Template(string text)
            : base(text, 0, text.Length) { }

        public void Process(DataContext context, TextWriter writer)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (writer == null)
                throw new ArgumentNullException("writer");

            this.ExtractContents(context, writer);
        }
    }
}
