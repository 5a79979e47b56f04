using System.Linq;

internal static class PasswordValidator
{
    /// <summary>
    /// Requires at least 8 characters, a digit, an upper-case and a lower-case letter, and one
    /// non-alphanumeric character. A null value throws.
    /// </summary>
    internal static bool IsStrongPassword(string value)
    {
        if (value.Length < 8)
        {
            return false;
        }

        if (!value.Any(char.IsDigit))  // has a digit
        {
            return false;
        }

        if (!value.Any(char.IsUpper)) // has a upper
        {
            return false;
        }

        if (!value.Any(char.IsLower)) // has a lower
        {
            return false;
        }

        if (!value.Any(ch => !char.IsLetterOrDigit(ch))) // has a special
        {
            return false;
        }
        return true;
    }
}
