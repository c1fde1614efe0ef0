/*
 * Defines a two-value enum: LocalMachine or CurrentUser.
 */
namespace VideoClipServer
{
    public enum UserMainKey
    {
        /// <summary>
        /// Value zero, so default(UserMainKey) is LocalMachine.
        /// </summary>
        LocalMachine,
        CurrentUser,
    }
}
