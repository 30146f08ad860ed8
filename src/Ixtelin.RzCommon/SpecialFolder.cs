using System;
using System.Text.RegularExpressions;

namespace Ixtelin.RzCommon
{
    public static class SpecialFolder
    {
        /// <summary>
        /// Replaces each %Name% whose Name is an Environment.SpecialFolder member, in any case, with
        /// that folder's path, then expands the environment variables.
        /// </summary>
        public static string ExpandVariables(string path)
        {
            string expanded = Regex.Replace(path, @"%([A-Za-z]\w*)%", match =>
            {
                Environment.SpecialFolder folder;
                if (Enum.TryParse(match.Groups[1].Value, true, out folder))
                {
                    return Environment.GetFolderPath(folder);
                }
                return match.Value;
            });
            return Environment.ExpandEnvironmentVariables(expanded);
        }
    }
}
