namespace MiscLib
{
    public static class Misc
    {
        /// <summary>
        /// The whole number at the start of the text, for example 2048 for "2048] bytes"; 0 when
        /// the text does not start with a digit.
        /// </summary>
        public static int intVal(string text)
        {
            if (text == null)
                return 0;
            int digits = 0;
            while (digits < text.Length && text[digits] >= '0' && text[digits] <= '9')
                digits++;
            int value;
            return int.TryParse(text.Substring(0, digits), out value) ? value : 0;
        }
    }
}
