using System.IO;

namespace RalvoRix.Util
{
    public static class Util
    {
        /// <summary>Appends the directory separator to a folder path that lacks it.</summary>
        public static string PutSlash(string caminho)
        {
            if (string.IsNullOrEmpty(caminho) || caminho.EndsWith(Path.DirectorySeparatorChar.ToString()) || caminho.EndsWith("\\"))
                return caminho;
            return caminho + Path.DirectorySeparatorChar;
        }
    }
}
