using System.Linq;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Rates a password for the GDPR minimum score: one point for each of length 8 or more, length 12
    /// or more, both lower and upper case letters, a digit and a symbol.
    /// </summary>
    public static class PasswordAdvisor
    {
        public static PasswordScore CheckStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
                return PasswordScore.Blank;
            if (password.Length < 4)
                return PasswordScore.VeryWeak;

            int score = 0;
            if (password.Length >= 8) score++;
            if (password.Length >= 12) score++;
            if (password.Any(char.IsLower) && password.Any(char.IsUpper)) score++;
            if (password.Any(char.IsDigit)) score++;
            if (password.Any(c => !char.IsLetterOrDigit(c))) score++;

            return (PasswordScore)System.Math.Min(score + 1, (int)PasswordScore.VeryStrong);
        }
    }
}
