namespace Brinetor
{
    /// <summary>
    /// English text: the key is the English string, with any arguments put in its {0}, {1}...
    /// </summary>
    public static class Localize
    {
        public static string Translate(string key, params object[] args)
        {
            if (key == null || args == null || args.Length == 0)
            {
                return key;
            }
            return string.Format(key, args);
        }
    }
}
