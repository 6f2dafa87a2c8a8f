/*
 * Renders a block's body through an encoding writer chosen from the block expression. Every string
 * the body writes is HTML-encoded or URL-encoded with HttpUtility before it reaches the outer
 * writer, or passed through unchanged when neither option is given.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Privobex.BuildMaster.Templating
{
    public sealed class EncodingFragment : BlockTemplateFragment
    {
        public EncodingFragment(string text, int startIndex, int length, string encodingOptions)
            : base(text, startIndex, length, encodingOptions) { }

        private enum EncodeTypes { HtmlEncode, UrlEncode, None }

        protected override void ExtractContents(DataContext context, TextWriter writer)
        {
            // Checks are case-sensitive and H takes priority, so an expression containing both H
            // and U gives HTML encoding.
            if (this.BlockExpression.Contains("H"))
            {
                var encWriter = new EncodingFragmentWriter(
                    writer, EncodeTypes.HtmlEncode);

                base.ExtractContents(context, encWriter);
            }
            else if (this.BlockExpression.Contains("U"))
            {
                var encWriter = new EncodingFragmentWriter(
                    writer, EncodeTypes.UrlEncode);

                base.ExtractContents(context, encWriter);
            }
            else
                base.ExtractContents(context, writer);
        }

        /// <summary>
        /// Wraps the outer writer; each Write call is encoded on its own before being forwarded.
        /// </summary>
        private class EncodingFragmentWriter : TextWriter
        {
            private TextWriter _inner;
            private EncodeTypes _type;

            public EncodingFragmentWriter(TextWriter innerWriter, EncodeTypes encodeType)
            {
                this._inner = innerWriter;
                this._type = encodeType;
            }

            public override void Write(string value)
            {
                if (value == null)
                    return;

                switch (this._type)
                {
                    case EncodeTypes.HtmlEncode:
                        this._inner.Write(System.Web.HttpUtility.HtmlEncode(value));
                        break;
                    case EncodeTypes.UrlEncode:
                        this._inner.Write(System.Web.HttpUtility.UrlEncode(value));
                        break;
                    default:
                        break;
                }
            }
            /// <summary>
            /// Routes character-array writes through Write(string) so they are encoded too.
            /// </summary>
            public override void Write(char[] buffer, int index, int count)
            {
                this.Write(new string(buffer, index, count));
            }

            /// <summary>
            /// Reports the outer writer's encoding, so callers see the same one as without the
            /// wrapper.
            /// </summary>
            public override Encoding Encoding
            {
                get { return this._inner.Encoding; }
            }
        }
    }
}
