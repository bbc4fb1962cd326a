/*
 * Checks nickname length: null or empty fails, and otherwise 3 to 20 characters inclusive pass.
 */
namespace PwLauncher.Validators
{
    public static class NickNameValidator
    {
        public static int MinLength { get; } = 3;
        public static int MaxLength { get; } = 20;

        public static bool IsValid(string nickName)
        {
            if (string.IsNullOrEmpty(nickName))
                return false;

            if (nickName.Length < MinLength)
                return false;

            // For example, 20 characters passes and 21 fails.
            return nickName.Length <= MaxLength;
        }
    }
}
