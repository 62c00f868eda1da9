/*
 * Pairs a font name with its file; the constructor sets both and both stay settable.
 */
using System.IO;

namespace Fit.Base.Utils
{
    public class Font
    {
        public Font(string name, FileInfo file)
        {
            this.Name = name;
            this.File = file;
        }

        public FileInfo File { get; set; }

        public string Name { get; set; }
    }
}
