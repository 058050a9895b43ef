/*
 * Keeps a single PrivateFontCollection for the object's lifetime; AddEmbeddedFont loads each font
 * file into that same collection, which Fonts exposes.
 */
using System.Drawing.Text;

namespace SimplePacking.Model.Common.Services.Font
{
    public interface IFontService
    {
        void AddEmbeddedFont(string fontFilePath);

        /// <summary>
        /// The fonts added so far, for label rendering.
        /// </summary>
        PrivateFontCollection Fonts { get; }
    }

    internal class FontService : IFontService
    {
        public PrivateFontCollection Fonts { get; } = new PrivateFontCollection();

        public void AddEmbeddedFont(string fontFilePath) => Fonts.AddFontFile(fontFilePath);
    }
}
