namespace Jam.Utils
{
    using System;
    using System.DirectoryServices.AccountManagement;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Facts about the environment the application runs in.
    /// </summary>
    public static class EnvironmentUtils
    {
        /// <summary>
        /// Gets the e-mail address of the current user as the directory knows it, or an empty
        /// string when the user has none or the directory cannot be asked.
        /// </summary>
        public static string UserSenderAddress
        {
            get
            {
                // Any failure of the directory lookup ends here as an empty string, so reading
                // this property never throws. This includes a missing assembly, which only
                // surfaces inside the non-inlined helper.
                try
                {
                    // A user without an address in the directory gives null, which becomes the
                    // empty string as well.
                    return GetCurrentUserMailAddress() ?? string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Kept in a method of its own, so that a missing directory assembly fails inside the
        /// try of <see cref="UserSenderAddress"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCurrentUserMailAddress()
        {
            // The principal is disposed on leaving the block, so the address is read inside it.
            using (var lUser = UserPrincipal.Current)
            {
                return lUser.EmailAddress;
            }
        }
    }
}
