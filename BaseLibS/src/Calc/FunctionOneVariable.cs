namespace BaseLibS.Calc
{
    public partial class Function
    {
        /// <summary>
        /// Parses an expression in the one variable <paramref name="variable"/>. On success
        /// <paramref name="errorMessage"/> is null; on a syntax error it holds the message and the
        /// result is null.
        /// </summary>
        public static Function CreateFromString(string expression, string variable, out string errorMessage)
        {
            errorMessage = null;
            return CreateFromString(expression, new[] {variable}, new string[0], ref errorMessage);
        }
    }
}
